using System;
using System.Collections.Generic;

/// <summary>
/// Class for working with game resp.  This class is used for serializing decks out of the gameplay infrastructure.  This data is
/// sent to and from the server to store and validate deck data.  This is also used internally by the game to store and work with deck
/// data.
/// </summary>
public class CogDeck : CogNetwork.DeckService.DeckListing {

	/// <summary>
	/// The cards.  Note that this class is used in network calls and should always follow the contract between network calls.
	/// </summary>
	public List<CogNetwork.DeckService.DeckCardGame> deckCards;

	#region Constructors
	
	public CogDeck()
	{
		
	}
	/// <summary>
	/// Only the listing fields are copied; deckCards stays null.
	/// </summary>
	public CogDeck(CogNetwork.DeckService.DeckListing listing)
	{
		this.heroId = listing.heroId;
		this.deckId = listing.deckId;
		this.name = listing.name;
	}

	public CogDeck(CogNetwork.DeckService.GetHeroDeckResponse resp)
	{
		this.heroId = resp.heroId;
		this.deckId = resp.deckId;
		this.name = resp.name;
		// resp.deckCards must not be null.
		deckCards = ToDeckCardGame(resp.deckCards);
	}
	#endregion

	#region HELPERS

	/// <summary>
	/// Converts a list of cards to the comparable game version
	/// </summary>
	public static List<CogNetwork.DeckService.DeckCardGame> ToDeckCardGame( List<CogNetwork.DeckService.DeckCard> cards ) 
	{
		List<CogNetwork.DeckService.DeckCardGame> convertedCards = new List<CogNetwork.DeckService.DeckCardGame>();
		// A null list throws here; an empty list gives an empty result.
		foreach (var gameCard in cards)
		{
			convertedCards.Add(ToDeckCardGame(gameCard));
		}
		return convertedCards;
	}

	public static CogNetwork.DeckService.DeckCardGame ToDeckCardGame( CogNetwork.DeckService.DeckCard card )
	{
		return new CogNetwork.DeckService.DeckCardGame
		{
			experience = card.experience,
			itemId = card.itemId,
			level = card.level,
			inventoryId = card.inventoryId
		};
	}

	#endregion
}

/// <summary>
/// Class for converting inventory items into something that hvaes a resolved versionId or revision
/// </summary>
public class CogInventoryItem
{
	// Inventory item data 
	public long itemId;
	public long inventoryId;
	public int level;
	public int experience;
	public int? levelNext;
	public long? levelDuration;

	public List<long> deckIds = new List<long>();
	
	public string versionId;
	public int? revision;
	
	public CogInventoryItem() {}

	/// <summary>
	/// versionId and revision stay null and deckIds stays empty.
	/// </summary>
	public CogInventoryItem(CogNetwork.DeckService.DeckCard deckCard) 
	{
		itemId = deckCard.itemId;
		inventoryId = deckCard.inventoryId;
		level = deckCard.level;
		experience = deckCard.experience;
	}

	public CogInventoryItem(CogNetwork.DeckService.DeckCardGame card, long deckId) 
	{
		itemId = card.itemId;
		inventoryId = card.inventoryId;
		level = card.level;
		experience = card.experience;
		levelNext = null;
		levelDuration = null;
		versionId = card.versionId; 
		// A non-positive revision leaves revision null, so null means no resolved revision.
		if (card.revision > 0)
		{
			revision = card.revision;
		}
		
		if (!deckIds.Contains(deckId)) {
			deckIds.Add(deckId);
		}
	}
	
	public CogInventoryItem(long itemId, CogNetwork.InventoryService.InventoryItem inventoryItem) 
	{
		this.itemId = itemId;
		inventoryId = inventoryItem.inventoryId;
		level = inventoryItem.level;
		experience = inventoryItem.experience;
		if (inventoryItem.deckIds != null)
		{
			// The ids are copied into a new list, so changing this item's deckIds does not touch
			// the inventory item's list. When the source has none, the empty list from the field
			// initializer stays, so deckIds is never null.
			deckIds = new List<long>(inventoryItem.deckIds);
		}
	}
}
