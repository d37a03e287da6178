/*
 * Starts a unit hovering when the condition comes into play and stops it when the condition
 * leaves, passing duration both times.
 */
using UnityEngine;

public class CogUnitHoverEffect: CogUnitConditionEffect
{
	/// <summary>
	/// Passed as the first Hover argument on both entry and exit.
	/// </summary>
	public float duration = .5f;

	#region implemented abstract members of CogUnitConditionEffect

	public override void Setup ()
	{

	}

	public override void OnEffectComesIntoPlay (ICogUnitConditionAffectable unit)
	{
		// Targets that are not units are skipped, both here and on exit.
		if (unit as CogUnitController) {
			((CogUnitController)unit).Hover (duration, true);
		}
	}

	public override void DoEffect ()
	{

	}

	public override void OnEffectLeavesPlay (ICogUnitConditionAffectable unit)
	{
		if (unit as CogUnitController) {
			((CogUnitController)unit).Hover (duration, false);	
		}
	}

	public override CogConstants.ConditionEffectType GetConditionEffectType ()
	{
		return CogConstants.ConditionEffectType.Hover;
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
