/*
 * Attaches a visual effect object to a unit while the condition is in play, then removes and
 * destroys it when the condition leaves. No effect is created for a stealthed unit. The path can
 * first be adjusted for the controlling player.
 */
using UnityEngine;

public class CogUnitVisualEffect: CogUnitConditionEffect
{
	public string EffectPath;
	public bool ParseForFactionAndAlt;


	/// <summary>
	/// Null when the unit was stealthed or nothing was found at the path; exit then does nothing.
	/// </summary>
	private GameObject _effectObject;
	/// <summary>
	/// Protected, so subclasses can reach the affected unit.
	/// </summary>
	protected CogUnitController _targetUnit;

	#region implemented abstract members of CogUnitConditionEffect

	public override void Setup ()
	{
		
	}

	public override void OnEffectComesIntoPlay (ICogUnitConditionAffectable unit)
	{
		string effectPath = EffectPath;
		if (unit as CogUnitController) {
			_targetUnit = (CogUnitController)unit;
			if(!_targetUnit.Stealthed())
			{
				if (ParseForFactionAndAlt) {
					// The parse uses the controlling player, not the owner.
					effectPath = CogUtil.ParseEffectPath (effectPath, _targetUnit.ControllingPlayer);
				}
				_effectObject = CogCombatUtil.ApplyEffect (_targetUnit, effectPath);
				if (_effectObject == null) {
					Debug.LogWarning ("[WARN] Could not find effect at path: " + effectPath);
				}
			}
		}
	}
	
	public override void DoEffect ()
	{
		
	}
	
	public override void OnEffectLeavesPlay (ICogUnitConditionAffectable unit)
	{
		if (unit as CogUnitController) {
			if (_effectObject != null) {
				if (_targetUnit != null) {
					_targetUnit.RemoveEffect (_effectObject);
				}
				CogUtil.DestroyWithNotification (_effectObject);
			}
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
