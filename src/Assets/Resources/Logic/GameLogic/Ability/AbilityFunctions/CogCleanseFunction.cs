/*
 * Strips effects from a unit target: it first removes an enhancement if removeEnhancements is set,
 * then cleanses the unit through the combat controller.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogCleanseFunction : CogAbilityFunction {
	public bool positiveEffects;
	public bool removeEnhancements = true;
	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
		if(!(target is CogUnitController)){
			return false;
		}

		if(removeEnhancements){
			// The player passed here is the opponent of whoever controls the ability's own unit,
			// not the opponent of the target.
			CogCombatController.Instance.RemoveEnhancement((CogUnitController)target, CogCombatUtil.GetOtherPlayer(unit.ControllingPlayer), true);
		}
		
		// positiveEffects is passed straight through to CleanseUnit unchanged.
		CogCombatController.Instance.CleanseUnit((CogUnitController)target, positiveEffects);
		
		return true;
	}
	
	public override string[] GetTextureAtlasPaths() {
		return null;
	}
	
	override protected bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
		return (target is CogUnitController);
	}
}
