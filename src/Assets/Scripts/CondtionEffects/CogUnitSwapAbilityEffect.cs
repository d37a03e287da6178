/*
 * On entry, removes from a unit the first ability whose card id matches abilityToRemove, then
 * applies the ability data stored under abilityToAdd. Nothing is undone when the condition leaves
 * play.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogUnitSwapAbilityEffect:CogUnitConditionEffect
{
	public string abilityToRemove;
	public string abilityToAdd;

	#region implemented abstract members of CogUnitConditionEffect

	public override void Setup ()
	{

	}

	public override void OnEffectComesIntoPlay (ICogUnitConditionAffectable unit)
	{
		// Targets that are not units are skipped.
		if (!(unit as CogUnitController))
		{
			return;
		}

		CogUnitController unitController = (CogUnitController)unit;
		if (!string.IsNullOrEmpty (abilityToRemove)) {
			GameObject abilityToRemoveObj = null;
			foreach (GameObject ability in unitController.CurrentAbilities) {
				CogAbility currentAbility = ability.GetComponent<CogAbility>();
				if (currentAbility != null && currentAbility.AbilityData != null && currentAbility.AbilityData.CardID == abilityToRemove) {
					abilityToRemoveObj = ability;
					break;
				}
			}
		
			// If no ability matched, null is passed, and List.Remove leaves the list unchanged.
			unitController.CurrentAbilities.Remove(abilityToRemoveObj);
		}

		// Unlike abilityToRemove, abilityToAdd is not null-checked; an empty id adds nothing, and
		// an id with no data is skipped.
		if (abilityToAdd.Length > 0) {
			CogAbilityData data = CogDataManager.GetAbilityData(abilityToAdd);
			if(data != null)
			{
				unitController.ApplyAbility(data, unitController);
			}
		}



	}

	public override void DoEffect ()
	{

	}

	public override void OnEffectLeavesPlay (ICogUnitConditionAffectable unit)
	{

	}

	public override CogConstants.ConditionEffectType GetConditionEffectType ()
	{
		return CogConstants.ConditionEffectType.AbilitySwap;
	}

	public override long GetIntData ()
	{
		return 0;
	}

	public override void SetIntData (long intData)
	{
		
	}
	#endregion
}
