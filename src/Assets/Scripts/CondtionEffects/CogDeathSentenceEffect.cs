/*
 * Does nothing while active; when the condition leaves play it plays the Effects/Sacrifice3D
 * effect on the unit and then kills it.
 */
using UnityEngine;

public class CogDeathSentenceEffect: CogUnitConditionEffect
{
	

	#region implemented abstract members of CogUnitConditionEffect

	public override void Setup ()
	{
		
	}

	public override void OnEffectComesIntoPlay (ICogUnitConditionAffectable unit)
	{
		
	}

	public override void DoEffect ()
	{
		
	}

	public override void OnEffectLeavesPlay (ICogUnitConditionAffectable unit)
	{
		// Casts without a check, so the affected object must be a CogUnitController.
		CogCombatUtil.ApplyEffect ((CogUnitController)unit, "Effects/Sacrifice3D");
		((CogUnitController)unit).Die (false, true,false,true);
	}

	public override CogConstants.ConditionEffectType GetConditionEffectType ()
	{
		return CogConstants.ConditionEffectType.None;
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
