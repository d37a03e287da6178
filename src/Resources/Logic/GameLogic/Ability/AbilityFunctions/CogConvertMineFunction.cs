/*
 * Hands a mine target to the active player, setting it as both controller and owner. It then
 * switches the mine to resourceType, refreshes it and plays its upgrade effects.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogConvertMineFunction : CogAbilityFunction {
	public CogConstants.ResourceType resourceType = CogConstants.ResourceType.Gold;
	
	private CogMineController mine;
	
	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
		if(!(target is CogMineController)){
			return false;
		}

		// The new owner is the player whose turn it is, not the owner of the ability's unit.
		CogCombatPlayerController activePlayer = CogGamePhaseController.Instance.activePlayer;
		
		mine = (CogMineController)target;
		mine.ControllingPlayer = activePlayer;
		mine.OwningPlayer = activePlayer;
		mine.ResourceType = resourceType;
		mine.Refresh();
		mine.PlayUpgradeEffects();
		return true;
	}
	
	public override string[] GetTextureAtlasPaths() {
		return null;
	}
	
	override protected bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
		return (target is CogMineController);
	}
}
