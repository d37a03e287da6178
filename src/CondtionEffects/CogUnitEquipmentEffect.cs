/*
 * On entry, calls ShowHelmet with Trancend on a soldier unit; other units are skipped, and nothing
 * changes when the condition leaves play.
 */
using UnityEngine;

public class CogUnitEquipmentEffect: CogUnitConditionEffect
{
	public bool showHelmet;
	public bool Trancend;

	#region implemented abstract members of CogUnitConditionEffect

	public override void Setup ()
	{
		
	}

	public override void OnEffectComesIntoPlay (ICogUnitConditionAffectable unit)
	{
		// The Unity object test is false for units that are not CogSoldierController.
		if (unit as CogSoldierController) {
			((CogSoldierController)unit).ShowHelmet(Trancend);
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
		return CogConstants.ConditionEffectType.Visual;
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
