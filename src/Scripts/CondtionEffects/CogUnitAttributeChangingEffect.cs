/*
 * Applies one attribute modifier to a unit while the condition is in play. Setup builds the
 * modifier once from the public fields, entry adds it and exit removes that same object. When the
 * attribute is MaximumHitPoints, current hit points are clamped to the new maximum after each
 * change.
 */
using UnityEngine;

public class CogUnitAttributeChangingEffect: CogUnitConditionEffect
{
	public CogConstants.UnitAttribute attribute;
	public CogAttributeModifier.ModifierType modifierType;
	public float amount;
	public bool actAsBaseData;
	private CogAttributeModifier _attributeModifier;

	#region implemented abstract members of CogUnitConditionEffect

	public override void Setup ()
	{
		// Built only once, so later field changes do not reach it; Setup must run before entry or
		// a null modifier is added.
		if (_attributeModifier == null) {
			_attributeModifier = new CogAttributeModifier (attribute, modifierType, amount, actAsBaseData);
		}
	}

	public override void OnEffectComesIntoPlay (ICogUnitConditionAffectable unit)
	{
		if (unit as CogUnitController) {
			((CogUnitController)unit).AddUnitAttributeModifier (_attributeModifier);
			// Clamping example: 10 current hit points with the maximum lowered to 8 leaves 8,
			// while raising the maximum never raises current hit points.
			if (attribute == CogConstants.UnitAttribute.MaximumHitPoints) {
				((CogUnitController)unit).SetCurrentHitPoints (Mathf.Min (((CogUnitController)unit).GetCurrentHitPoints (), ((CogUnitController)unit).GetAttribute (CogConstants.UnitAttribute.MaximumHitPoints)));
			}
		} else {
			Debug.LogWarning ("UnitAttributeChangingEffect is on non-unit");
		}
	}

	public override void DoEffect ()
	{

	}

	public override void OnEffectLeavesPlay (ICogUnitConditionAffectable unit)
	{
		if (unit as CogUnitController) {
			((CogUnitController)unit).RemoveUnitAttributeModifier (_attributeModifier);
			if (attribute == CogConstants.UnitAttribute.MaximumHitPoints) {
				((CogUnitController)unit).SetCurrentHitPoints (Mathf.Min (((CogUnitController)unit).GetCurrentHitPoints (), ((CogUnitController)unit).GetAttribute (CogConstants.UnitAttribute.MaximumHitPoints)));
			}
		}
	}

	public override CogConstants.ConditionEffectType GetConditionEffectType ()
	{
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
