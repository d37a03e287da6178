/*
 * Represents one owned copy of a card: which item data it points to, its experience and level, any
 * running upgrade timer, and which decks hold it. The inventory and deck-service constructors both
 * store raw ids first and then call Initialize, which looks up card data through CogDataManager
 * and checks the level against the experience. The serialized-unit constructor looks up unit data
 * instead, and the serialized-card constructor loads no item data at all. ItemDBId and
 * ItemRevision return the loaded ItemData's values when there is one and fall back to the stored
 * fields otherwise. CompareTo sorts cards held in a deck first, then by descending instance id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Holds information for one instance of a card, after it's placed into a player's hand 
public class CogCardInstance : IComparable<CogCardInstance>
{
	private long _itemDBId;
	private int _itemRevision;
	private CogItemData _itemData;
	public CardState State;
	public int Position;
	public long CardInstanceID;
	public int CardLevel;
	public int TotalExp;
	public bool Upgrading;
	/// <summary>
	/// -1 means no upgrade is scheduled; otherwise this holds the end time in milliseconds since
	/// 1970-01-01 UTC.
	/// </summary>
	public long UpgradeEndTime = -1;
	public int UpgradeLevel = -1;

	public List<long> DeckIds = new List<long>();
	
	public enum CardState {
		InDeck,
		InHand,
		InGraveyard,
		InPlay
	};
	
	public CogCardInstance(long itemId, long cardInstanceId, CardState cardState, int exp=0, int level=1, int? revision=null)
	{
		Initialize(itemId, cardInstanceId, cardState, exp, level, revision);
	}
	
	public CogCardInstance(CogInventoryItem inventoryItem)
	{
		// Stored before Initialize so that, if the data lookup fails, the ItemDBId and
		// ItemRevision getters still return the inventory values.
		ItemDBId = inventoryItem.itemId;
		if (inventoryItem.revision != null)
		{
			ItemRevision = inventoryItem.revision.Value;
		}

		// An upgrade is only recorded when both the duration and the next level are present.
		if (inventoryItem.levelDuration != null && inventoryItem.levelNext != null)
		{
			Upgrading = true;
			UpgradeLevel = inventoryItem.levelNext.Value;
			SetLevelDateFromDuration(inventoryItem.levelDuration.Value);
		}

		// The InDeck property is based on this list, not on CardState, which is set to InDeck for
		// every inventory card.
		DeckIds = new List<long>(inventoryItem.deckIds);
		
		Initialize(inventoryItem.itemId, inventoryItem.inventoryId, CardState.InDeck, inventoryItem.experience, inventoryItem.level, inventoryItem.revision);
	}
	
	public CogCardInstance(CogNetwork.DeckService.DeckCardGame deckCard)
	{
		ItemDBId = deckCard.itemId;
		// A revision of 0 or less is not stored, and Initialize also treats it as a request with
		// no specific revision.
		if (deckCard.revision > 0)
		{
			ItemRevision = deckCard.revision;
		}
		Initialize(deckCard.itemId, deckCard.inventoryId, CardState.InDeck, deckCard.experience, deckCard.level, deckCard.revision);
	}
	
	public CogCardInstance(CogSerializableCard serializedCard)
	{
		// Enum.Parse throws if the string is not a CardState name. No item data is loaded here, so
		// CardID stays null and ItemDBId returns the default 0.
		State = (CardState)Enum.Parse(typeof(CardState), serializedCard.CardState);
		CardInstanceID = serializedCard.CardInstanceID;
		Position = serializedCard.CardPosition;
	}
	
	public CogCardInstance(CogSerializableUnit serializedUnit)
	{
		State = CardState.InPlay;
		CardInstanceID = serializedUnit.CardInstanceID;
		ItemData = CogDataManager.GetUnitData(serializedUnit.UnitID, serializedUnit.Revision > 0 ? serializedUnit.Revision : (int?)null);
		if (ItemData != null)
		{
			ItemRevision = ItemData.Revision;
		}
		CardLevel = serializedUnit.CardLevel;

		// A level below 1 from the serialized unit is raised to 1.
		if (CardLevel < 1)
		{
			CardLevel = 1;
		}
	}
	
	public long ItemDBId
	{
		get
		{
			if (ItemData != null)
			{
				return ItemData.id;
			}
			else
			{
				return _itemDBId;
			}
		}
		set
		{
			_itemDBId = value;
		}
	}
	
	public int ItemRevision
	{
		get
		{
			if (ItemData != null)
			{
				return ItemData.Revision;
			}
			else
			{
				return _itemRevision;
			}
		}
		set
		{
			_itemRevision = value;
		}
	}
	
	public string CardID
	{
		get;
		private set;
	}

	public CogItemData ItemData
	{
		get
		{
			return _itemData;
		}
		set
		{
			// Assigning data also copies its CardID and id. Assigning null clears CardID but
			// leaves the stored _itemDBId unchanged.
			_itemData = value;
			if (_itemData != null)
			{
				CardID = _itemData.CardID;
				ItemDBId = _itemData.id;
			}
			else
			{
				CardID = null;
			}
		}
	}
	
	public CogCardData CardData
	{
		get
		{
			// Null when ItemData is null or is not a CogCardData. ToDeckCard reads CardData.id, so
			// it needs this to be set.
			return ItemData as CogCardData;
		}
	}
	
	public bool InDeck
	{
		get
		{
			return DeckIds.Count > 0;
		}
	}
	
	public CogNetwork.DeckService.DeckCard ToDeckCard()
	{
		return new CogNetwork.DeckService.DeckCard()
		{
			inventoryId = CardInstanceID,
			itemId = CardData.id,
			experience = TotalExp,
			level = CardLevel
		};
	}
	
	private void Initialize(long itemId, long cardInstanceID, CardState cardState, int exp, int level, int? revision)
	{
		// A null or non-positive revision becomes null in the lookup. A failed lookup only logs a
		// warning, and the remaining fields are still set.
		ItemData = CogDataManager.GetCardData(itemId, (revision != null && revision.Value > 0) ? revision.Value : (int?)null);
		if (ItemData == null)
		{
			Debug.LogWarning("Failed to load item data for " + itemId + "#" + revision);
		}
		State = cardState; 
		CardInstanceID = cardInstanceID; 
		TotalExp = exp;
		CardLevel = level;
		
		int correctLevel = CogUtil.GetCardLevelForExp(exp);		
		// Level 11 is exempt from this check. A mismatch only logs a warning; CardLevel keeps the
		// level it was given.
		if (CardLevel != correctLevel && CardLevel != 11)
		{
			Debug.LogWarning("Card level does not match exp. Card has " + exp + " exp with a level of " + level + ". Card should be level " + correctLevel + ". " + itemId + " " + cardInstanceID);
		}
	}

	public void SetLevelDateFromDuration(long duration)
	{
		// For example, a duration of 3600 stores the current UTC time plus one hour, expressed in
		// Unix milliseconds.
		UpgradeEndTime = (long)(DateTime.UtcNow.AddSeconds(duration) - new DateTime(1970, 1, 1)).TotalMilliseconds;
	}

	public virtual int CompareTo(CogCardInstance instance)
	{
		// Equal state, just compare based on ID.
		if(InDeck == instance.InDeck)
		{
			if(CardInstanceID < instance.CardInstanceID) 
			{
				return 1;
			}
			else if(CardInstanceID > instance.CardInstanceID) 
			{
				return -1;
			}
			
		}
		else if (InDeck && !instance.InDeck)
		{
			return -1;
		}
		else
		{
			return 1;
		}
		
		return 0;
	}
	
	public override string ToString()
	{
		return base.ToString() + " CardInstanceID: " + CardInstanceID + " ItemDBId: " + ItemDBId + " ItemRevision: " + ItemRevision + " State: " + State + " CardData: " + ItemData;
	}
}
