/*
 * Keeps the player's decks and owned heroes, cards and components in a lazily created singleton,
 * and fills them from network and store responses that arrive as notifications. Request methods
 * only send messages. The handlers registered in SetupListeners receive the answers, store
 * whatever already has its card, ability and content data, and park the rest in pending lists
 * while CogDataUtil fetches the missing content. Each content-received notification re-checks
 * every non-empty pending list, and a list that becomes empty sends its own availability
 * notification. Deck ids below zero mark starter decks built from store products, and unleveled
 * inventory stacks are expanded into cards with synthetic negative instance ids.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using CogNetwork;
using CoreDataService = CogNetwork.CoreDataService;
using DeckService = CogNetwork.DeckService;
using InventoryService = CogNetwork.InventoryService;
using static CogConstants;
using CogExtensions;

public class CogInventoryManager
{
#region Constants
	private const string HERO = "hero";
	private const string CARD = "card";

    private const string STARTER_DECKS = "Data/Deck/StarterDecks";
    private const string CURRENT_DECKS = "Data/Deck/CurrentDecks";
    private const string OWNED_CARDS = "Data/Deck/OwnedCards";
#endregion

	public static int MINIMUM_CARDS_IN_DECK = 30;
	
	private static CogInventoryManager instance = null;
	/// <summary>
	/// The private constructor leaves this property as the only way to get a manager. Listeners are
	/// registered only when the instance is first created here, so no notification is handled until
	/// something has touched Instance.
	/// </summary>
	public static CogInventoryManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new CogInventoryManager();
				instance.SetupListeners();
			}
			return instance;
		}
	}

	private CogInventoryManager()
	{
	}

	/// <summary>
	/// Empties the three deck dictionaries, the three owned-item dictionaries and the pending deck,
	/// starter-deck, card, starter-card and collection lists. The retry counter keeps its value.
	/// </summary>
	public void ClearInventory()
	{
		Debug.Log("Clearing Inventory");
		CurrentDecks.Clear();
		_gameDecks.Clear();
		_starterDecks.Clear();
		_ownedHeroes.Clear();
		_ownedCards.Clear();
		_ownedComponents.Clear();
		unknownDecks.Clear();
		_unknownStarterDecks.Clear();
		_unknownCards.Clear();
		_unknownStarterCards.Clear();
        _unknownCollection.Clear();
	}

	// Dictionary of hero/deck
	protected Dictionary<long, CogDeck> _starterDecks = new Dictionary<long, CogDeck>();
	/// <summary>
	/// Returns the live dictionary rather than a copy, so callers that edit it change the manager's
	/// state. SetDeckForHero and GetUnknownDecks write it keyed by the hero's data id.
	/// </summary>
	public Dictionary<long, CogDeck> StarterDecks 
    {
		get
		{
			return _starterDecks;
		}
	}
	
	// Dictionary of hero/deck
	protected Dictionary<long, CogDeck> _currentDecks = new Dictionary<long, CogDeck>();
	public Dictionary<long, CogDeck> CurrentDecks 
    { 
        get
        {
            return _currentDecks;
        }
    }
	
	// Dictionary of deckId/deck
	protected Dictionary<long, CogDeck> _gameDecks = new Dictionary<long, CogDeck>();
	/// <summary>
	/// Keyed by deck id. RequestGameDeck inserts an empty placeholder, and RefreshAndFetchDeck uses
	/// the presence of that key to route a received deck here instead of under its hero.
	/// </summary>
	public Dictionary<long, CogDeck> GameDecks 
    { 
        get
        {
            return _gameDecks;
        }
    }

	// Dictionary of inventoryId/CogCardInstance
	protected Dictionary<long, CogCardInstance> _ownedHeroes = new Dictionary<long, CogCardInstance>();
	/// <summary>
	/// Each access builds a new list from the dictionary values, so callers can change the list
	/// without touching the collection, but each call copies every entry.
	/// </summary>
	public List<CogCardInstance> OwnedHeroes 
	{ 
		get
        {
			return new List<CogCardInstance>(_ownedHeroes.Values);
        }
    }
	
	// Dictionary of inventoryId/CogCardInstance
	protected Dictionary<long, CogCardInstance> _ownedCards = new Dictionary<long, CogCardInstance>();
	public List<CogCardInstance> OwnedCards 
    { 
        get
        {
            return new List<CogCardInstance>(_ownedCards.Values);
        }
    }
	
	// Dictionary of inventoryId/CogCardInstance
	protected Dictionary<long, CogCardInstance> _ownedComponents = new Dictionary<long, CogCardInstance>();
	public List<CogCardInstance> OwnedComponents 
	{ 
		get
        {
			return new List<CogCardInstance>(_ownedComponents.Values);
        }
    }

	/// <summary>
	/// Pending lists. Each list holds decks or items whose data or content is still missing.
	/// OnContentReceived re-checks every non-empty list and replaces it with only the entries that
	/// are still incomplete.
	/// </summary>
	private List<CogDeck> unknownDecks = new List<CogDeck>();
	private List<CogDeck> _unknownStarterDecks = new List<CogDeck>();
	private List<CogInventoryItem> _unknownCards = new List<CogInventoryItem>();
	private List<CogInventoryItem> _unknownGameCards = new List<CogInventoryItem>();
	private List<CogInventoryItem> _unknownStarterCards = new List<CogInventoryItem>();

    // Array of all cards arrived at from inventory. Used only for
    // browsing, not deck building.
    private List<CogInventoryItem> _unknownCollection = new List<CogInventoryItem>();

    // Array of cards that fill this bot's deck.
    private List<CogInventoryItem> _unknownBotCards = new List<CogInventoryItem>();

    private int _nextInstanceId = 0;
	/// <summary>
	/// Reset to zero whenever a new content fetch starts, and counted up by OnContentRequestFailed
	/// to limit retries of that fetch.
	/// </summary>
	private int _contentFetchRetryAttempts = 0;

	/*
		Request methods
	*/
	
	public void RequestDecks()
	{
        CogNetworkController.Instance.Send(new DeckService.GetDeckListRequest());
    }

	public void RequestStarterDecks()
	{
		// OnProductDetailsReceived, registered for cogProductDetailsRetrieved, reads the
		// HERO_DECKS products back from the store and turns them into starter decks.
		CogStoreController.Instance.RequestProducts(EProductGroup.HERO_DECKS);
	}
	
	public void RequestInventory(CogCardInstance heroFilter)
	{
		// Filters by the hero card's faction and asks for every card type except components.
		RequestInventory(CardType.AnyCard, heroFilter.CardData.Faction);
	}
	
	
	public void RequestInventory(Faction faction)
	{
		RequestInventory(CardType.AnyCard, faction);
	}
	
	public void RequestInventory(CardType cardType)
	{
        RequestInventory(cardType, Faction.None);
    }

	public void RequestInventory(CardType cardType, Faction faction)
	{
		InventoryService.GetInventoryRequest request = new InventoryService.GetInventoryRequest()
		{
			factionId = faction.getNetworkId()
		};
		
		// AnyCard expands to the five playable types, and AnyCardOrComponent adds Component to
		// them. Any other value is sent alone in request.type, and types is left unset.
		if (cardType == CardType.AnyCard)
		{
            request.types = new List<long>()
            {
                CardType.Soldier.getNetworkId(),
                CardType.Spell.getNetworkId(),
                CardType.Enhancement.getNetworkId(),
                CardType.Totem.getNetworkId(),
                CardType.Mine.getNetworkId()
            };
		}
		else if (cardType == CardType.AnyCardOrComponent)
		{
			request.types = new List<long>()
			{
				CardType.Soldier.getNetworkId(),
				CardType.Spell.getNetworkId(),
				CardType.Enhancement.getNetworkId(),
				CardType.Totem.getNetworkId(),
				CardType.Mine.getNetworkId(),
				CardType.Component.getNetworkId()
			};
		}
		else if (cardType != CardType.AnyCard)
		{
			request.type = cardType.getNetworkId();
		}

		CogNetworkController.Instance.Send(request);
	}
	
	public bool RequestDeck(CogCardInstance hero)
	{
		// Looks the deck up by the hero's item id, so CurrentDecks must already hold it from
		// OnDecksReceived. On a miss it logs every known key and returns false without sending a
		// request.
		if (CurrentDecks.ContainsKey(hero.ItemData.id))
		{
			CogDeck deck = CurrentDecks[hero.ItemData.id];
            DeckService.GetDeckRequest request = new DeckService.GetDeckRequest();
			request.deckId = deck.deckId;
			CogNetworkController.Instance.Send(request);
			return true;
		}
		Debug.LogWarning("Player does not have deck for " + hero.ItemData.id);
		foreach (var kvp in CurrentDecks)
		{
			Debug.Log(kvp.Key);
		}
		return false;
	}

	public void RequestGameDeck(long deckId)
	{
		// The placeholder has to be in place before the response arrives. Without it,
		// RefreshAndFetchDeck would file the received deck under its hero rather than as a game
		// deck.
		GameDecks[deckId] = new CogDeck();
        DeckService.GetDeckRequest request = new DeckService.GetDeckRequest();
		request.deckId = deckId;
		CogNetworkController.Instance.Send(request);
	}
	
	public void RequestStarterDeck(CogCardInstance hero)
	{
		// Sends no network request: the store's deck for this hero is processed locally, and its
		// negative deck id sends it down the starter-deck path.
		CogDeck deck = CogStoreController.Instance.GetDeckForHero(hero.ItemData.id);
		RefreshAndFetchDeck(deck);
	}
	
	/*
		Receive methods
	*/
	
	private void OnDecksReceived(Dictionary<string, object> notificationData)
	{
		// Indexing a missing "success" key throws, so the notification has to carry it.
		if ((bool)notificationData["success"])
		{
			// make sure we don't have any lingering old data in the inventory
			CurrentDecks.Clear();
			
			// GetUnknownDecks stores each deck whose hero and ability data are present and returns
			// the rest. The decks it returns are fetched now and completed in OnContentReceived,
			// which sends cogDeckManagerDecksAvailable once none remain.
			List<CogDeck> decks = notificationData["decks"] as List<CogDeck>;
			unknownDecks = GetUnknownDecks(decks);
			if (unknownDecks.Count > 0)
			{
				CogDataUtil.FetchRequiredContent(unknownDecks);
				// Gives this new fetch a fresh retry budget.
				_contentFetchRetryAttempts = 0;
			}
			else
			{
				CogNotificationController.Instance.SendNotification("cogDeckManagerDecksAvailable");
			}
		}
		else
		{
	CogNotificationController.Instance.SendNotification("cogDeckManagerDecksRetrievalFailed");
		}
	}
	
	private void OnProductDetailsReceived(Dictionary<string, object> notificationData)
	{
		_starterDecks.Clear();
		
		// Store products become card-less placeholder decks. The heroId is the product's content
		// id and the deckId is its negation: content id 42 gives deck id -42, which
		// GetUnknownDecks and SetDeckForHero treat as a starter deck. Products without a content
		// id are skipped.
		List<CogDeck> fakeCogDecks = new List<CogDeck>();
		List<CogProduct> products = CogStoreController.Instance.GetProducts(EProductGroup.HERO_DECKS);
		foreach (CogProduct product in products)
		{
			if (product.contentId != null)
			{
				CogDeck deck = new CogDeck()
				{
					heroId = product.contentId.Value,
					deckId = -product.contentId.Value,
					name = "starter deck " + product.contentId.Value
				};
				fakeCogDecks.Add(deck);
			}
		}
		
		_unknownStarterDecks = GetUnknownDecks(fakeCogDecks);
		if (_unknownStarterDecks.Count > 0)
		{
			CogDataUtil.FetchRequiredContent(_unknownStarterDecks);
			_contentFetchRetryAttempts = 0;
		}
		else
		{
			CogNotificationController.Instance.SendNotification("cogDeckManagerStarterDecksAvailable");
		}
	}

    // NOTE: Although the name of this function likely should be "OnContentResponseReceived"
    // this is the notification being sent and currently cannot be changed.
    private void OnContentReceived(Dictionary<string, object> notificationData)
    {
		// Pending lists are handled in a fixed order: bot cards, decks, starter decks, owned-deck
		// cards, game cards, starter cards, then collection. An empty list is skipped, so each
		// availability notification is sent once, on the call that empties its list. A list that
		// is still incomplete is fetched again.
		if(_unknownBotCards.Count > 0)
		{
			// Bot and game cards are checked with addToCollection false, so they are not entered
			// into the player's owned collection.
			_unknownBotCards = ProcessDeckCards(_unknownBotCards, false);
			if(_unknownBotCards.Count == 0)
			{
				CogNotificationController.Instance.SendNotification("cogBotDeckAvailable");
			}
			else
			{
				CogDataUtil.FetchRequiredContent(_unknownBotCards, false);
			}
		}

		if(unknownDecks.Count > 0)
		{
			unknownDecks = GetUnknownDecks(unknownDecks);
			if(unknownDecks.Count == 0)
			{
				CogNotificationController.Instance.SendNotification("cogDeckManagerDecksAvailable");
			}
			else
			{
				CogDataUtil.FetchRequiredContent(unknownDecks);
			}
		}

		if(_unknownStarterDecks.Count > 0)
		{
			_unknownStarterDecks = GetUnknownDecks(_unknownStarterDecks);
			if(_unknownStarterDecks.Count == 0)
			{
				CogNotificationController.Instance.SendNotification("cogDeckManagerStarterDecksAvailable");	
			}
			else
			{
				CogDataUtil.FetchRequiredContent(_unknownStarterDecks);
			}
		}

        if(_unknownCards.Count > 0)
        {
            // Uses the default addToCollection of true, so owned deck cards join the collection
            // once their content is complete. This also clears their revision, so the latest
            // content is requested.
            _unknownCards = ProcessDeckCards(_unknownCards);
            if(_unknownCards.Count == 0)
            {
                CogNotificationController.Instance.SendNotification("cogDeckManagerDeckAvailable");
            }
            else
            {
                CogDataUtil.FetchRequiredContent(_unknownCards, false);
                Debug.Log("Still waiting for content for " + _unknownCards.Count + " cards");
            }
        }

        if(_unknownGameCards.Count > 0)
        {
            _unknownGameCards = ProcessDeckCards(_unknownGameCards, false);
            if(_unknownGameCards.Count == 0)
            {
                CogNotificationController.Instance.SendNotification("cogDeckManagerDeckAvailable");
            }
            else
            {
                CogDataUtil.FetchRequiredContent(_unknownGameCards, false);
                Debug.Log("Still waiting for content for " + _unknownGameCards.Count + " game cards");
            }
        }

		if(_unknownStarterCards.Count > 0)
		{
			// Starter cards are checked directly instead of through ProcessDeckCards. They need
			// card data and, for CogCardData, all required content. They are not added to the
			// collection, and their revisions are left unchanged.
			List<CogInventoryItem> missingCards = new List<CogInventoryItem>();
			foreach(CogInventoryItem item in _unknownStarterCards)
			{
				CogItemData cogItemData = CogDataManager.GetCardData(item.itemId);
				bool hasAllRequiredContent = true;

				if(cogItemData != null && cogItemData is CogCardData)
				{
					hasAllRequiredContent = CogDataUtil.HasAllRequiredContent(cogItemData as CogCardData);
				}
				
				if(cogItemData == null || !hasAllRequiredContent)
				{
					if(!missingCards.Contains(item))
					{
						Debug.Log("still missing starter card: " + item.itemId);
						missingCards.Add(item);
					}
				}
			}
			
			_unknownStarterCards = missingCards;
			if(_unknownStarterCards.Count == 0)
			{
				CogNotificationController.Instance.SendNotification("cogDeckManagerStarterDeckAvailable");
			}
			else
			{
				Debug.Log("Still waiting for: " + _unknownStarterCards.Count + " starter cards");
				CogDataUtil.FetchRequiredContent(_unknownStarterCards, false);
			}
		}

        if(_unknownCollection.Count > 0)
        {
            // Collection items are re-checked with addToCollection true, so complete ones are
            // stored as owned cards.
            _unknownCollection = ProcessDeckCards(_unknownCollection);
            if(_unknownCollection.Count == 0)
            {
                CogNotificationController.Instance.SendNotification("cogFactionCollectionAvailable");
            }
            else
            {
                Debug.Log("Still waiting for content for " + _unknownCollection.Count + " cards");
                CogDataUtil.FetchRequiredContent(_unknownCollection, false);
            }
        }
    }
	
	/// <summary>
	/// Returns the decks that still lack hero data or the data for any of the hero's abilities.
	/// Ability names equal to "none" in any letter case are ignored. Each complete deck is stored
	/// as a side effect: negative ids go to the starter decks, and other decks add a hero instance
	/// to the collection and become the hero's current deck. Null or empty input returns an empty
	/// list.
	/// </summary>
	private List<CogDeck> GetUnknownDecks(List<CogDeck> received)
	{
		List<CogDeck> deckIds = new List<CogDeck>();
		
		if(received == null || received.Count == 0)
		{
			return deckIds;
		}
		
		foreach (CogDeck cd in received)
		{
			CogItemData data = CogDataManager.GetCardData(cd.heroId);
			if (data == null)
			{
				deckIds.Add(cd);
			}
			else
			{
				// ensure we have the data for each unit's ability
				bool haveAbilityData = true;
				CogUnitData unit = data as CogUnitData;
				foreach (var ability in unit.Abilities)
				{
					if (ability.ToLower() != "none")
					{
						if (CogDataManager.GetAbilityData(ability) == null)
						{
							haveAbilityData = false;
						}
					}
				}
				
				if (!haveAbilityData)
				{
					deckIds.Add(cd);
				}
				else
				{
					// starter decks have negative ids
					if(cd.deckId < 0)
					{
						_starterDecks[data.id] = cd;
					}
					else
					{
						// Builds the hero card from its data id and the deck id, then files the
						// deck under the same hero id.
						CogCardInstance card = new CogCardInstance(data.id, cd.deckId,CogCardInstance.CardState.InDeck);
						AddCardToCollection(card);
						SetDeckForHero(data.id, cd);
					}
				}
			}
		}
		
		return deckIds;
	}
	
	private void OnDeckReceived(Dictionary<string, object> notificationData)
	{
		// Reads "deck" only on success. A failure is logged and nothing else happens.
		if ((bool)notificationData["success"])
		{
			CogDeck deck = notificationData["deck"] as CogDeck;
			RefreshAndFetchDeck(deck);
		}
		else
		{
			Debug.LogError("Failed to load deck from server. " + notificationData["error"]);
		}
	}
	
	/// <summary>
	/// Files a received deck and collects the cards that lack data. Decks already registered as
	/// game decks are replaced and checked without joining the collection. Other decks need hero
	/// data: if it is missing, the deck is dropped after an error log. Starter decks (negative id)
	/// check only whether card data exists, while owned decks go through ProcessDeckCards with
	/// addToCollection true.
	/// </summary>
	private void RefreshAndFetchDeck(CogDeck deck)
	{
		List<CogInventoryItem> unknownCards = new List<CogInventoryItem>();
		
		if (GameDecks.ContainsKey(deck.deckId))
		{
			GameDecks[deck.deckId] = deck;
			
			// compile a list that will hold all unknown cards and fetch them
			unknownCards = ProcessDeckCards(deck.deckCards, deck.deckId, false);
			_unknownGameCards.AddRange(unknownCards);
			
			if (unknownCards.Count > 0)
			{
				// fetch any cards that we don't already have
				CogDataUtil.FetchRequiredContent(unknownCards, true);
				_contentFetchRetryAttempts = 0;
			}
			else
			{
				CogNotificationController.Instance.SendNotification("cogDeckManagerDeckAvailable");
			}
		
			return;
		}
		
		// NOTE: We should not expect a deck for a hero that doesn't exist
		var heroData = CogDataManager.GetCardData(deck.heroId);
		if (heroData != null)
		{
			SetDeckForHero(heroData.id, deck);
		}
		else
		{
		    Debug.LogError("[ERROR] Null Data while trying to set deck for hero: " + deck.heroId);
		    return;
		}

		if (deck.deckId < 0)
		{
			// this is a fake starter deck, so collect the cards we have no data for
			foreach (var dc in deck.deckCards) {
				CogInventoryItem item = new CogInventoryItem(dc, deck.deckId);
				var cardData = CogDataManager.GetCardData(item.itemId);
				if (cardData == null && !unknownCards.Contains(item)) {
					// try to get new data
					unknownCards.Add(item);
				}
			}
			// Kept separately so that OnContentReceived can re-check these items for required
			// content as well as card data.
			_unknownStarterCards.AddRange(unknownCards);
		}
		else
		{
			unknownCards = ProcessDeckCards(deck.deckCards, deck.deckId);
			_unknownCards.AddRange(unknownCards);
		}
		
		if (unknownCards.Count > 0)
		{
			CogDataUtil.FetchRequiredContent(unknownCards, false);
			_contentFetchRetryAttempts = 0;
		}
		else if (deck.deckId > 0)
		{
			CogNotificationController.Instance.SendNotification("cogDeckManagerDeckAvailable");
		}
		else
		{
			CogNotificationController.Instance.SendNotification("cogDeckManagerStarterDeckAvailable");
		}
	}

	/// <summary>
	/// Bot cards are tagged with deck id -1 and are not added to the collection. If any card is
	/// incomplete, cogBotDeckAvailable waits until OnContentReceived empties _unknownBotCards.
	/// </summary>
	public void RefreshAndFetchBotDeck(List<DeckService.DeckCardGame> deckCards)
	{
		List<CogInventoryItem> unknownCards = new List<CogInventoryItem>();

		unknownCards = ProcessDeckCards(deckCards, -1, false);
		_unknownBotCards.AddRange(unknownCards);
		
		if (unknownCards.Count > 0)
		{
			CogDataUtil.FetchRequiredContent(unknownCards, false);
			_contentFetchRetryAttempts = 0;
		}
		else
		{
			// If the cards were all found, just run the notification itself.
			CogNotificationController.Instance.SendNotification("cogBotDeckAvailable");
		}
	}
	
	/// <summary>
	/// Wraps each deck card in a CogInventoryItem tagged with the deck id, then applies the same
	/// checks as the list overload.
	/// </summary>
	private List<CogInventoryItem> ProcessDeckCards(List<DeckService.DeckCardGame> cards, long deckId, bool addToCollection = true)
	{
		List<CogInventoryItem> cardList = new List<CogInventoryItem>();
		foreach (var card in cards)
		{
			CogInventoryItem item = new CogInventoryItem(card, deckId);
			cardList.Add(item);
		}
		
		return ProcessDeckCards(cardList, addToCollection);
	}
	
	/// <summary>
	/// Returns the cards that still need content. Null or empty input returns an empty list. The
	/// items passed in are modified, because the revision is cleared when addToCollection is true.
	/// </summary>
	private List<CogInventoryItem> ProcessDeckCards(List<CogInventoryItem> cards, bool addToCollection = true)
	{
		List<CogInventoryItem> unknownCards = new List<CogInventoryItem>();
		if (cards == null || cards.Count == 0)
		{
			return unknownCards;
		}
		
		foreach (var card in cards)
		{
			if(addToCollection)
			{
				// We always want to fetch latest for cards the player owns.
				card.revision = null;
			}

			// A card whose ability data is present for this revision is passed over entirely: it
			// is not reported as missing and is not added to the collection by this call.
			bool haveAbilityData = CogDataManager.HasAbilityData(card.itemId, card.revision);
			if (haveAbilityData)
			{
				continue;
			}
			
			CogItemData cardData = CogDataManager.GetCardData(card.itemId, card.revision);
			if (cardData == null)
			{
				unknownCards.Add(card);
			}
			else
			{
				bool hasAllRequiredContent = true;
				// Item data that is not CogCardData counts as complete once it exists.
				if(cardData is CogCardData)
				{
					hasAllRequiredContent = CogDataUtil.HasAllRequiredContent(cardData as CogCardData);
				}

				if(!hasAllRequiredContent)
				{
					unknownCards.Add(card);
				}
				else if (addToCollection)
				{
					AddCardToCollection(new CogCardInstance(card));
				}
			}
		}
		
		return unknownCards;
	}
	
	/// <summary>
	/// A lighter check than ProcessDeckCards: only the presence of card data at any revision is
	/// tested. Revisions and required content are not examined.
	/// </summary>
	private List<CogInventoryItem> ProcessInventory(List<CogInventoryItem> cards, bool addToCollection = true)
	{
		List<CogInventoryItem> unknownCards = new List<CogInventoryItem>();
		if (cards == null || cards.Count == 0)
		{
			return unknownCards;
		}
		
		foreach (var card in cards)
		{
			CogItemData cardData = CogDataManager.GetCardData(card.itemId);
			if (cardData == null)
			{
				unknownCards.Add(card);
			}
			else if (addToCollection)
			{
				AddCardToCollection(new CogCardInstance(card));
			}
		}
		
		return unknownCards;
	}
	
	private void OnInventoryReceived(Dictionary<string, object> notificationData)
	{
	 	// Each stack supplies leveled items, which each become a lookup entry, plus an unleveled
	 	// amount. The unleveled amount is reconciled against the synthetic unleveled instances
	 	// already held.
	 	List<InventoryService.ItemInventory> response = notificationData["stacks"] as List<InventoryService.ItemInventory>;
		List<CogInventoryItem> cardsToLookup = new List<CogInventoryItem>();
		
		foreach (InventoryService.ItemInventory itemStack in response)
		{
			if (itemStack.leveledItems != null) {
				foreach (var itemInv in itemStack.leveledItems) {
					CogInventoryItem leveledItem = new CogInventoryItem(itemStack.itemId, itemInv);
					cardsToLookup.Add(leveledItem);
				}
			}

			long? unleveledCountFromResponse = itemStack.unleveledAmount;
			// A missing amount is treated as zero, so every held unleveled copy of the item is
			// removed.
			int? unleveledCount = (int?)unleveledCountFromResponse;
			if (unleveledCount == null) 
				unleveledCount = 0;

			int currentUnleveledCount = 0;
			// Counts held unleveled copies. A card must match the item id, have zero experience,
			// be level 1 and have a negative instance id. A component must match the item id, have
			// zero experience and be level 1.
			foreach (var cardEntry in this._ownedCards) {
				if (cardEntry.Value != null && cardEntry.Value.CardData != null && cardEntry.Value.CardData.id == itemStack.itemId && cardEntry.Value.TotalExp == 0 && cardEntry.Value.CardLevel == 1 && cardEntry.Value.CardInstanceID < 0) {
					currentUnleveledCount += 1;
				}
			}
			
			foreach (var itemEntry in this._ownedComponents) {
				// some things don't have card data
				if (itemEntry.Value.ItemData.id == itemStack.itemId && itemEntry.Value.TotalExp == 0 && itemEntry.Value.CardLevel == 1) {
					currentUnleveledCount += 1;
				}
			}

			// Remove cards we think we own
			if (unleveledCount != null && currentUnleveledCount > unleveledCount) {
				// Removes copies from the top slot downwards. For item 7 the base is -10000000000
				// - 70000 = -10000070000. With 3 held and 1 reported, i = 3 and i = 2 remove
				// base-2 and base-1, leaving base-0. Creation below uses the same 0-based slots.
				for (int i = currentUnleveledCount; unleveledCount != null && i > unleveledCount; i--) {
					long id = -10000000000; // the ids for our unleveled cards start at -1 and count negative based on itemStack
					id -= itemStack.itemId * 10000; // multiply item id by a fairly large number (also chosen because things should not have a card exceeding 4 digits for their level) however you'd need 3 digits for your item id
					id -= i - 1; // this is where the real ids start to be used

					// remove all cards of that type from the collection
					if (this._ownedCards.ContainsKey(id) || this._ownedComponents.ContainsKey(id))
					{
						this.RemoveCardFromCollection(id);
					}
				}
			}
			
			// Creates the missing slots upwards from the held count. With 1 held and 3 reported,
			// it adds base-1 and base-2, each at level 1 with zero experience.
			for (int i = currentUnleveledCount; unleveledCount != null && i < unleveledCount; i++) {
				CogInventoryItem inventoryStackItem = new CogInventoryItem();

				long id = -10000000000; // the ids for our unleveled cards start at -1 and count negative based on itemStack
				id -= itemStack.itemId * 10000; // multiply item id by a fairly large number (also chosen because things should not have a card exceeding 4 digits for their level) however you'd need 3 digits for your item id
				id -= i; // this is where the real ids start to be used

				inventoryStackItem.inventoryId = id;
				inventoryStackItem.itemId = itemStack.itemId;
				inventoryStackItem.level = 1;
				inventoryStackItem.experience = 0;

				cardsToLookup.Add(inventoryStackItem);
			}
		}
		// Every lookup entry goes through ProcessDeckCards with addToCollection true. Complete
		// entries join the collection at once, where existing instances are updated rather than
		// duplicated. Incomplete entries wait in _unknownCollection.
		_unknownCollection = ProcessDeckCards(cardsToLookup);
		
		if (_unknownCollection.Count > 0)
		{
			CogDataUtil.FetchRequiredContent(_unknownCollection, false);
			_contentFetchRetryAttempts = 0;
		}
		else
		{
			CogNotificationController.Instance.SendNotification("cogFactionCollectionAvailable");
		}
	}
	
	private void OnContentRequestFailed(Dictionary<string, object> notificationData)
	{
		Debug.Log("Caught failed content request");
		// Since the counter is reset by each new fetch, a fetch is retried up to five times.
		// Retrying also needs the "type" key, and then the "contentIdsAndRevisions" key is read.
		if (_contentFetchRetryAttempts < 5 && notificationData.ContainsKey("type"))
		{
			_contentFetchRetryAttempts += 1;
			List<CoreDataService.KeyAndRevision> contentAndRevisions = (List<CoreDataService.KeyAndRevision>)notificationData["contentIdsAndRevisions"];
			// "get" requests are repeated for the exact revisions given. Any other type repeats
			// the general fetch.
			if((string)notificationData["type"] == "get")
			{
				CogDataManager.FetchSpecificVersions(contentAndRevisions);
			}
			else
			{
				CogDataManager.Fetch(contentAndRevisions);
			}
		}
		else
		{
			Debug.LogWarning("Past failure threshold or notificationData doesn't contain data to redo request");
			CogNotificationController.Instance.SendNotification("cogCoreDataRetrievalFailed");
		}
	}
	
	/*
		Accessor methods
	*/
	public void SetDeckForHero(long id, CogDeck deck)
	{
		// A negative deck id marks a starter deck. Zero and positive ids become the hero's current
		// deck.
		if (deck.deckId < 0)
		{
			_starterDecks[id] = deck;
		}
		else 
		{
			CurrentDecks[id] = deck;
		}
	}
	
	public bool DeckIsSetForHero(long heroId)
	{
		// Only current decks count here. A hero that has only a starter deck returns false.
		return CurrentDecks.ContainsKey(heroId);
	}

	public List<CogCardInstance> GetCurrentDeckForHero(CogCardInstance hero)
	{
		return GetCurrentDeckForHero(hero.ItemData.id);
	}

	public List<CogCardInstance> GetCurrentDeckForHero(long heroId)
	{
		List<CogCardInstance> cards = new List<CogCardInstance>();

		
		
		// Deck cards are resolved by inventory id through GetCardFromCollection, which searches
		// heroes and cards but not components. Unresolved cards are logged and left out, so the
		// result can be shorter than the deck. A hero with no current deck falls back to the
		// starter deck.
		if (DeckIsSetForHero(heroId))
		{
			List<DeckService.DeckCardGame> deckCards = CurrentDecks[heroId].deckCards;
			
			if (deckCards == null) 
			{
				Debug.LogWarning("[dck] No Cards in Deck: " + heroId);
				return cards;
			} 
			
			foreach (var card in deckCards)
			{
				var cardInstance = GetCardFromCollection(card.inventoryId); 
				if (cardInstance != null)
				{
					cards.Add(cardInstance);
				}
				else
				{
					Debug.LogWarning("Card id '" + card.inventoryId + "' not found in collection");
				}
			}
		}
		else
		{
			Debug.LogWarning("[inv] hero " + heroId + " is not owned by player. returning fake deck.");
			cards = GetStarterDeckForHero(heroId);
		}
		
		return cards;
	}
	
	public List<CogCardInstance> GetStarterDeckForHero(long heroId)
	{
		List<CogCardInstance> cards = new List<CogCardInstance>();
		
		// Returns an empty list when the hero has no starter deck or the deck has no cards. Cards
		// whose data is missing are dropped, and the others become unrealized instances.
		if (_starterDecks.ContainsKey(heroId))
		{
			List<DeckService.DeckCardGame> deckCards = _starterDecks[heroId].deckCards;
			if (deckCards == null) 
			{
				return cards;
			}
			foreach (DeckService.DeckCardGame card in deckCards)
			{
				CogItemData data = CogDataManager.GetCardData(card.itemId);
				if (data != null)
				{
					var ci = CogDataManager.CreateUnrealizedCogCardInstance(data);
					cards.Add(ci);
				}
			}
		}
		
		return cards;
	}
	
	public List<CogCardInstance> GetOwnedCardsForHero(CogCardInstance hero)
	{
		List<CogCardInstance> cards = new List<CogCardInstance>();
		
		// The hero must carry CogUnitData, because this explicit cast throws on any other card
		// data type.
		CogUnitData heroData = (CogUnitData)hero.CardData;
		
		foreach (CogCardInstance c in OwnedCards)
		{
			if (CanUse(heroData, c.CardData))
			{
				cards.Add(c);
			}
		}
		
		return cards;
	}
	
	public bool CanUse(CogUnitData heroData, CogCardData card)
	{
		// Avatars, components and null data are rejected. A card is also rejected if it costs a
		// resource for which the hero has no starting mines. For example, an emerald cost of 2
		// with zero starting emerald mines returns false.
		if (card == null || card.CardType == CardType.Avatar || card.CardType == CardType.Component) 
		{
			return false;
		}
		
		bool canUse = true;
		
		if (card.DeployCostGold > 0 && heroData.StartingGoldMines <= 0)
		{
			canUse = false;
		}
		if (card.DeployCostEmerald > 0 && heroData.StartingEmeraldMines <= 0)
		{
			canUse = false;
		}
		if (card.DeployCostAmethyst > 0 && heroData.StartingAmethystMines <= 0)
		{
			canUse = false;
		}
		
		return canUse;
	}
	
	public List<CogCardInstance> GetOwnedCards(bool includeHeroes, bool includeComponents = false)
	{
		// With neither flag set, the plain OwnedCards copy is returned. Otherwise cards come
		// first, followed by heroes and then components, as requested.
		if (!includeHeroes && !includeComponents) return OwnedCards;
		
		List<CogCardInstance> allCards = new List<CogCardInstance>();
		
		allCards.AddRange(_ownedCards.Values);
		if (includeHeroes)
		{
			allCards.AddRange(_ownedHeroes.Values);
		}
		if (includeComponents)
		{
			allCards.AddRange(_ownedComponents.Values);
		}
		
		return allCards;
	}
	
	public bool IsCardOwned(string id)
	{
        return GetNumberOwned(id) > 0;
	}

	/// <summary>
	/// The first group with a match decides the result: heroes, then cards with zero experience,
	/// then components. For example, two matching heroes return 2 without cards being looked at.
	/// </summary>
	public int GetNumberOwned(string id)
	{
        int count = 0;
		
		foreach (var card in OwnedHeroes) 
		{
			if (id == card.CardID)
			{
				count++;	
			}
		}
		
		if (count > 0) return count;
		
		foreach (var card in OwnedCards) 
		{
			
			if (id == card.CardID && card.TotalExp == 0)
			{
				count++;	
			}
		}
		
		if (count > 0) return count;
		
		foreach (var card in OwnedComponents) 
		{
			
			if (id == card.CardID)
			{
				count++;	
			}
		}
		
        return count;
	}

	/// <summary>
	/// Only a hero match returns early. Otherwise, zero-experience cards matched by CardData.id and
	/// components matched by ItemData.id are added together.
	/// </summary>
	public int GetNumberOwned(long id)
	{
        int count = 0;
		
		foreach (var card in OwnedHeroes) 
		{
			if (id == card.CardData.id)
			{
				count++;	
			}
		}
		
		if (count > 0) return count;
		
		foreach (var card in OwnedCards) 
		{
			if (id == card.CardData.id && card.TotalExp == 0)
			{
				count++;	
			}
		}
				
		foreach (var card in OwnedComponents) 
		{
			if (id == card.ItemData.id)
			{
				count++;	
			}
		}
		
        return count;
	}

	/// <summary>
	/// When the hero is not owned, a new instance is built with -1 in place of a deck id, so
	/// callers always get an object back.
	/// </summary>
	public CogCardInstance GetHeroInstance(long heroId) 
	{
		foreach (var hero in OwnedHeroes)
		{
			if (heroId == hero.ItemData.id)
			{
				return hero;
			}
		}
		return new CogCardInstance(heroId, -1, CogCardInstance.CardState.InDeck);
	}

	public void AddCardToCollection(CogCardInstance card)
	{
		// decide which dictionary
		Dictionary<long, CogCardInstance> addTo = null;
		// Heroes and components each have their own dictionary, and every other card type goes
		// into the owned cards.
		switch (card.ItemData.CardType)
		{
		case CogConstants.CardType.Hero:
			addTo = _ownedHeroes;
			break;
		case CogConstants.CardType.Component:
			addTo = _ownedComponents;
			break;
		default:
			addTo = _ownedCards;
			break;
		}
		
		// create or update card 
		if (!addTo.ContainsKey(card.CardInstanceID))
		{
			addTo.Add(card.CardInstanceID, card);
		}
        else
        {
			addTo[card.CardInstanceID].Upgrading = card.Upgrading;
			addTo[card.CardInstanceID].UpgradeLevel = card.UpgradeLevel;
			addTo[card.CardInstanceID].UpgradeEndTime = card.UpgradeEndTime;
			addTo[card.CardInstanceID].DeckIds = card.DeckIds;
        }
	}

	/// <summary>
	/// Heroes are not searched, so a hero instance id only produces the error log.
	/// </summary>
	public void RemoveCardFromCollection(long cardInstanceId)
	{
		Dictionary<long, CogCardInstance> modifyThis = null;
		if (_ownedCards.ContainsKey(cardInstanceId))
		{
			modifyThis = _ownedCards;
		}
		else if (_ownedComponents.ContainsKey(cardInstanceId))
		{
			modifyThis = _ownedComponents;
		}
		if (modifyThis != null)
		{
			modifyThis.Remove(cardInstanceId);
		}
		else
		{
			Debug.LogError("[inv] Unable to remove card. Card not found in owned cards or components");
		}
	}

	public int GetLeveledCount(string cardId)
	{
		// Counts owned cards with this id that have gained any experience, which is the complement
		// of the zero-experience count used by GetNumberOwned.
		int count = 0;
		foreach (var card in OwnedCards)
		{
			if (card.CardID == cardId && card.TotalExp > 0)
			{
				count++;
			}
		}

		return count;
	}
	
	/// <summary>
	/// Linear search over fresh copies, heroes first and then cards. Components are not searched,
	/// so a component's instance id returns null.
	/// </summary>
	public CogCardInstance GetCardFromCollection(long id)
	{
		foreach (var card in OwnedHeroes)
		{
			if (card.CardInstanceID == id)
			{
				return card;
			}
		}
		
		foreach (var card in OwnedCards)
		{
			if (card.CardInstanceID == id)
			{
				return card;
			}
		}
		
		return null;
	}

	public void ClearOwnedComponents()
	{
		Debug.Log("Clearing Owned Components");
		_ownedComponents.Clear();
	}
	
	/// <summary>
	/// Called once, when Instance creates the manager. OnDestroy removes the same six
	/// registrations.
	/// </summary>
	private void SetupListeners()
	{
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentRequestFailed", OnContentRequestFailed);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotificationInventoryReceived", OnInventoryReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyDeckReceived", OnDeckReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyDecksReceived", OnDecksReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogProductDetailsRetrieved", OnProductDetailsReceived);
	}
	
	private void OnDestroy()
	{
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentRequestFailed", OnContentRequestFailed);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotificationInventoryReceived", OnInventoryReceived);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyDeckReceived", OnDeckReceived);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyDecksReceived", OnDecksReceived);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogProductDetailsRetrieved", OnProductDetailsReceived);
		// Clearing the field makes the next Instance access build a fresh manager and register its
		// listeners again.
		instance = null;
	}
}
