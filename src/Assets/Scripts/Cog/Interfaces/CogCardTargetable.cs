using UnityEngine;

// Method to target a card.
public class CogCardTargetable : CogTargetable
{
	private CogCardInstance _card;
	private CogCombatCardBehavior _cardBehavior;

	public CogCardTargetable(CogCardInstance card)
	{
		_card = card;
	}
	
	public CogCardTargetable(CogCombatCardBehavior cardBehavior)
	{
		_cardBehavior = cardBehavior;
		_card = cardBehavior.CardInstance;
	}

	public CogCardInstance Card
	{
		set
		{
			_card = value;
		}
		
		get
		{
			return _card;
		}
	}
	
	public CogCombatCardBehavior CardBehavior
	{
		set
		{
			_cardBehavior = value;
		}
		
		get
		{
			return _cardBehavior;
		}
	}
	
	// Since cards don't have the concept of a xyz position, use the card ID as the compare value
	public override int GetCompareValue()
	{
		return (int)Card.CardInstanceID;
	}
}
