/*
 * Upgrades a mine that is already built, or builds an unbuilt mine for the active player. The
 * default resource type of that player's faction is used.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogUpgradeMineFunction : CogAbilityFunction
{
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
    	if(!(target is CogMineController))
    	{
    		Debug.LogError("[MG] Target is not a mine. Ignore Upgrade mine");
    		return false;
    	}
    	
    	CogMineController mine = (CogMineController) target;
    	
    	if(mine.Built)
    	{
    		Debug.LogError("[MG] Mine is built... upgrade it");
    		// The upgrade's own result becomes the effect's result.
    		return mine.UpgradeMine(true);
    	}
    	
    	Debug.LogError("[MG] Mine not build... build it");
    	//otherwise build the mine!
    	CogCombatPlayerController player = CogGamePhaseController.Instance.activePlayer;
    	mine.BuildMine(player, CogCombatUtil.GetDefaultResourceType(player.Faction), true);
		mine.PlayUpgradeEffects();
		return true;
	}
	
	public override string[] GetTextureAtlasPaths()
	{
		return null;
	}
	
    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
		return target is CogMineController;
	}
}
