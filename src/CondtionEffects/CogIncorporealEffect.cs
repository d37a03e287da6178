/*
 * Makes a unit unattackable and partly transparent while the condition is in play, then restores
 * attackability and full opacity on exit.
 */
using UnityEngine;

public class CogIncorporealEffect: CogUnitConditionEffect
{
	/// <summary>
	/// Opacity applied on entry; exit restores 1 whatever this value is.
	/// </summary>
	public float opacity = 0.75f;

	#region implemented abstract members of CogUnitConditionEffect

	public override void Setup ()
	{
		
	}

	public override void OnEffectComesIntoPlay (ICogUnitConditionAffectable unit)
	{
		((CogUnitController)unit).CanBeAttacked = false;
		((CogUnitController)unit).SetUnitOpacity(opacity);
	}

	public override void DoEffect ()
	{
		
	}

	public override void OnEffectLeavesPlay (ICogUnitConditionAffectable unit)
	{
		((CogUnitController)unit).CanBeAttacked = true;
		((CogUnitController)unit).SetUnitOpacity (1);
	}

	public override CogConstants.ConditionEffectType GetConditionEffectType ()
	{
		// Reports the same type as the attribute-changing effect.
		return CogConstants.ConditionEffectType.UnitAttributeChangingEffect;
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
