/*
 * A card condition effect that applies one attribute modifier, built from the serialized
 * attribute, modifier type and amount, for as long as its condition sits on a card.
 */
using UnityEngine;

public class CogCardAttributeChangingEffect : CogCardConditionEffect
{
	public CogConstants.CardAttribute attribute;
	public CogAttributeModifier.ModifierType modifierType;
	public int amount;
	private CogAttributeModifier _attributeModifier;

	public override void Setup()
	{
		// The same instance is added and later removed, so removal matches this exact object;
		// Setup must run before OnEffectComesIntoPlay.
		_attributeModifier = new CogAttributeModifier(attribute, modifierType, amount);
	}
	
	public override void OnEffectComesIntoPlay(CogCombatCardBehavior card)
	{
		card.AddAttributeModifier(_attributeModifier);
	}
	
	public override void DoEffect()
	{
		//No effect for this condition effect
	}
	
	public override void OnEffectLeavesPlay(CogCombatCardBehavior card)
	{
		card.RemoveAttributeModifier(_attributeModifier);	
	}
	
	public override CogConstants.ConditionEffectType GetConditionEffectType()
	{
		return CogConstants.ConditionEffectType.CardAttributeChangingEffect;
	}
}
