/*
 * Sets the unit's DeflectingAttack flag while the condition is in play and clears it when the
 * condition leaves.
 */
using UnityEngine;

public class CogDeflectDamageEffect : CogUnitConditionEffect
{

	#region implemented abstract members of CogUnitConditionEffect

	public override void Setup ()
	{

	}

	/// <summary>
	/// The flag is a plain bool, not a count, so leaving play clears it outright. The unchecked
	/// cast requires a CogUnitController.
	/// </summary>
	public override void OnEffectComesIntoPlay (ICogUnitConditionAffectable unit)
	{
		((CogUnitController)unit).DeflectingAttack = true;
	}

	public override void DoEffect ()
	{

	}

	public override void OnEffectLeavesPlay (ICogUnitConditionAffectable unit)
	{
		((CogUnitController)unit).DeflectingAttack = false;
	}

	public override CogConstants.ConditionEffectType GetConditionEffectType ()
	{
		return CogConstants.ConditionEffectType.DeflectDamage;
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
