/*
 * Holds one change to either a unit attribute or a card attribute and applies it to an integer
 * value. The unit constructor also stores the base-data flag. The card constructor leaves that
 * flag false and the unit attribute at its enum default. Both chain to the private constructor for
 * the type and amount.
 */
using UnityEngine;

public class CogAttributeModifier
{
	public enum ModifierType
	{
		Additive,
		Subtractive,
		Multiplicative,
		Absolute
	}

	private CogConstants.UnitAttribute _unitAttribute;
	private CogConstants.CardAttribute _cardAttribute;

	private ModifierType _modifierType;
	private float _amount;
	private bool _actAsBaseData;
	
	public CogAttributeModifier(CogConstants.UnitAttribute attribute, ModifierType modifierType, float amount, bool actAsBaseData) : this(modifierType, amount)
	{
		_unitAttribute = attribute;
		_actAsBaseData = actAsBaseData;
	}

	public CogAttributeModifier(CogConstants.CardAttribute attribute, ModifierType modifierType, float amount) : this(modifierType, amount)
	{
		_cardAttribute = attribute;
	}
	
	private CogAttributeModifier(ModifierType modifierType, float amount)
	{
		_modifierType = modifierType;
		_amount = amount;
	}
	
	/// <summary>
	/// The amount is truncated before adding or subtracting, so Additive 2.7 on 5 gives 7.
	/// Multiplicative truncates the product instead: 5 × 1.5 = 7.5 gives 7. Absolute ignores the
	/// original value.
	/// </summary>
	public int GetModifiedAttribute(int originalValue)
	{
		int returnValue = originalValue;
		
		switch(_modifierType)
		{
			case ModifierType.Additive:
				returnValue += (int)_amount;
				break;
			case ModifierType.Subtractive:
				returnValue -= (int)_amount;
				break;
			case ModifierType.Multiplicative:
				returnValue = (int)(returnValue * _amount);
				break;
			case ModifierType.Absolute:
				returnValue = (int)_amount;
				break;
		}
		
		return returnValue;
	}
	
	public CogConstants.UnitAttribute UnitAttribute
	{
		get
		{
			return _unitAttribute;
		}
	}

	public CogConstants.CardAttribute CardAttribute
	{
		get
		{
			return _cardAttribute;
		}
	}
	
	public ModifierType AttributeModifierType
	{
		get
		{
			return _modifierType;
		}
	}
	
	public float ModifierAmount
	{
		get
		{
			return _amount;
		}
	}
	
	public bool ActAsBaseData
	{
		get
		{
			return _actAsBaseData;
		}
	}
}
