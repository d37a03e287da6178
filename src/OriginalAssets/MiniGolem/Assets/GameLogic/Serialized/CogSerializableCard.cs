/*
 * Captures a card's state as a plain object. The parameterless constructor leaves every field at
 * its default, and the other two copy from a live card. A snapshot built from a combat card
 * behavior is always recorded as in hand at position -1, with its conditions copied. A snapshot
 * built from a card instance records that instance's state and position, and fills CardID and
 * CardRevision only for cards in the graveyard or in play.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogSerializableCard : CogSerializableObject
{
	//
	// Setup
	//
	private string _cardState;
	public string CardState {
		get { return _cardState; }
		set { _cardState = value; }
	}
	
	private long _cardInstanceID;
	public long CardInstanceID {
		get { return _cardInstanceID; }
		set { _cardInstanceID = value; }
	}
	
	private int _cardPosition = 0;
	public int CardPosition {
		get { return _cardPosition; }
		set { _cardPosition = value; }
	}
	
	private long? _cardID = null;
	public long? CardID {
		get { return _cardID; }
		set { _cardID = value; }
	}
	
	private int? _cardRevision = null;
	public int? CardRevision {
		get { return _cardRevision; }
		set { _cardRevision = value; }
	}
	
	//
	// Additional Logic
	//
	private List<CogCardCondition> _cardConditions = new List<CogCardCondition>();
	public List<CogCardCondition> CardConditions {
		get { return _cardConditions; }
		set { _cardConditions = value; }
	}
	
	public CogSerializableCard()
	{
	}
	
	public CogSerializableCard(CogCombatCardBehavior card)
	{
		_cardInstanceID = card.CardInstanceID;
		_cardState = CogCardInstance.CardState.InHand.ToString();
		// Position is fixed at -1 rather than read from the card.
		_cardPosition = -1;
		// Copies the elements into this object's own list, so later adds or removes on the card's
		// list don't change this snapshot.
		_cardConditions.AddRange(card.CardConditions);
	}
	
	public CogSerializableCard(CogCardInstance cardInstance)
	{
		_cardInstanceID = cardInstance.CardInstanceID;
		_cardState = cardInstance.State.ToString();
		_cardPosition = cardInstance.Position;
		
		// For any other state CardID and CardRevision stay null; they also stay null when CardData
		// fails Unity's boolean test, i.e. is null or destroyed.
		if(cardInstance.State == CogCardInstance.CardState.InGraveyard || cardInstance.State == CogCardInstance.CardState.InPlay)
		{
			if(cardInstance.CardData)
			{
				_cardID = cardInstance.CardData.id;
				_cardRevision = cardInstance.CardData.Revision;
			}
		}
	}
}
