/*
 * Base for player effects: entry and exit receive the player, and StateData defaults to an empty
 * list whose setter discards input.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CogPlayerConditionEffect : CogConditionEffect
{
	
	#region Event Handlers
	
	public abstract void OnEffectComesIntoPlay(CogCombatPlayerController player);
	
	public abstract void DoEffect();
	
	public abstract void OnEffectLeavesPlay(CogCombatPlayerController player);

	public virtual List<object> StateData {
		get {return new List<object>();}
		set {}
	}
	
	#endregion
}
