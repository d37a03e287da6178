/*
 * Manages one player's combat deck: every known card instance, the ordered draw pile, the
 * graveyard, and the on-screen hand of card objects. A deck is built either from card instances,
 * shuffled with a seed taken from the game id and player number, or from serialized card records
 * whose state sorts each card into the draw pile or the graveyard. Both paths then register assets
 * for the draw pile. Notification handlers react to turn changes, draw phases and assaults; draw
 * phases either reserve cards that Update deals one at a time, or deal them at once, and then
 * schedule FinishPhase. Dealing creates a card object by type, adds it to the sorted hand, records
 * a deal action and marks the instance InHand, and InitWithPlayer must run first because most
 * paths read myPlayer.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SmoothMoves;

public class CogCombatDeckController : CogMonoBehaviour {
	
	/// <summary>
	/// Added to the shuffle seed when AssignDeck reshuffles, so a reshuffle seeds differently from
	/// the first shuffle for the same game and player.
	/// </summary>
	private const int ReshuffleID = 5;
	public CogCombatPlayerController	myPlayer;								// the local player
	/// <summary>
	/// DeckState keeps instances in every state, while Deck keeps only those still to be drawn, in
	/// Position order with Deck[0] as the next card.
	/// </summary>
	public List<CogCardInstance>		DeckState = new List<CogCardInstance>();// will hold the entire deck
	public List<CogCardInstance>		Deck = new List<CogCardInstance>();		// deck controller will use this by default
	/// <summary>
	/// AddCardToGraveyard checks this list by instance id and by reference before adding, so an
	/// instance is not listed twice.
	/// </summary>
	public List<CogCardInstance>		Graveyard = new List<CogCardInstance>();
	/// <summary>
	/// Set and cleared only by the ability-cancellation notification handlers registered in Start.
	/// </summary>
	public bool SelectionDisabled;
	/// <summary>
	/// Number of opening-hand cards reserved but not yet dealt; Update counts it down one card per
	/// deal, spacing the deals with _nextValidDealTime.
	/// </summary>
	private int							_cardsBeingDealt;
	private float						_nextValidDealTime;
	/// <summary>
	/// Re-sorted after every addition in CreateCard; GetHand returns this live list rather than a
	/// copy, so callers' changes affect the hand.
	/// </summary>
	protected List<CogCombatCardBehavior>	_hand = new List<CogCombatCardBehavior>();
	public		List<CogCombatCardBehavior>	GetHand()	{	return _hand;	}
	
	/// <summary>
	/// Opening draw size; on turn 2 the opening draw is one card larger (see OnDrawStarted).
	/// </summary>
	private static int _startingHand = 7;

	#region properties
	/// <summary>
	/// Instance id counter used only by the CreateCard(long) path; InitWithPlayer resets it to
	/// zero.
	/// </summary>
	private int _nextCardID;	
	/// <summary>
	/// Each entry pairs an extra-draw ability with the number of extra cards it grants;
	/// RemoveBonusCards drops the entries of an ability that leaves play.
	/// </summary>
	public List<KeyValuePair<CogGrantExtraDrawCardsAbilityFunction, int>> ExtraCardsSource = new List<KeyValuePair<CogGrantExtraDrawCardsAbilityFunction, int>>();

	public int ExtraCardsToDeal {
		get {
			// Sum of all entry counts, for example entries of 1 and 2 give 3, so a normal draw
			// phase deals 4 cards; an empty list gives 0.
			int count = 0;
			if(ExtraCardsSource.Count == 0) {
				return count;
			}
			foreach(KeyValuePair<CogGrantExtraDrawCardsAbilityFunction, int> value in ExtraCardsSource) {
				count += value.Value;
			}
			return count;
		}
	}
	
	#endregion
	
	protected override void Start()
	{
		base.Start();
		// Each listener added here has a matching removal in OnDestroy, so add or remove them in
		// pairs.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogActivePlayerChanged", OnTurnStarted);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDrawPhaseStarted", OnDrawStarted);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAssaultStarted", OnAssaultStarted);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNewGameRequested", OnNewGameRequested);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAbilityLeftPlay", RemoveBonusCards);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDisableAbilityCancellation", DisableSelection);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogEnableAbilityCancellation", EnableSelection);
	}

	/// <summary>
	/// Registers this deck with the combat controller and resets the card id counter; it must
	/// precede AssignDeck, which reads myPlayer.number for the seed.
	/// </summary>
	public void InitWithPlayer(CogCombatPlayerController player) {
		myPlayer		=	player;
		
		CogCombatController.Instance.AddDeck(this);
		_nextCardID	=	0;
		
	}

	/// <summary>
	/// Assigns the deck when the card data already exists
	/// </summary>
	/// <param name="cards">Cards.</param>
	public int AssignDeck(List<CogCardInstance> cards = null, bool isReshuffle = false) {

		// Both lists are cleared first, so a null argument leaves the deck empty, registers no
		// assets and returns 0; Graveyard is left as it is.
		Deck.Clear();
		DeckState.Clear();
		// if an explicit card list is given then this is probably used for finding asset bundles
		// and no cards should be dealt.
		if (cards != null) {
			// Deck and DeckState share the same instances, so a state or position change made
			// through one list shows in the other.
			foreach(CogCardInstance item in cards){
				DeckState.Add(item);
				Deck.Add(item);
			}
			
			// use the game id and the player number to seed the shuffle,
			// offset by the reshuffle id when reshuffling
			int seed = isReshuffle ? (int)(CogGameManager.Instance.GameId + myPlayer.number + ReshuffleID) : (int)(CogGameManager.Instance.GameId + myPlayer.number);
			
			// Seed example: game id 1000 and player 2 give 1002, or 1007 when reshuffling.
			CogUtil.ShuffleListUsingRandomSeed(ref Deck, seed);

			// Positions 0 to n-1 follow the shuffled order; InsertCardAtPosition and the
			// serialized AssignDeck order Deck by Position.
			int pos = 0;
			foreach (CogCardInstance item in Deck) {
				item.State = CogCardInstance.CardState.InDeck;	
				item.Position = pos++;
			}
			
			// The return value is the total that the asset controller reports for the draw pile.
			return RegisterAssetsForCardsInDeck();
		}
		return 0;
	}
	
	/// <summary>
	/// Sets the card data of the deck's cards from serialized data, finding the definitions
	/// </summary>
	/// <param name="cards">Cards.</param>
	/// <param name="deckDefinitions">Deck definitions.</param>
	public void SetData(CogSerializableCard[] cards, List<CogCardInstance> deckDefinitions) {
		// For each serialized card, the data comes from the definition with the same instance id,
		// or else from the data manager by CardID and revision. Only existing DeckState instances
		// with no CardID receive it, so no instances are added and known cards keep their data.
		for (int i = 0; i < cards.Length; i++) {
			CogSerializableCard sc = cards[i];

			CogCardData cardData = null;
			if(deckDefinitions != null) {
				foreach (CogCardInstance deck in deckDefinitions) {
					if (deck.CardInstanceID == sc.CardInstanceID) {
						cardData = deck.CardData;
						break;
					}
				}
			}
			
			if(cardData == null) {
				if (sc.CardID != null) {
					cardData = CogDataManager.GetCardData((long)sc.CardID, sc.CardRevision) as CogCardData;
				}
			}

			// Every DeckState instance with a matching id is updated, not just the first one.
			foreach (CogCardInstance instance in DeckState) {
				if (instance.CardInstanceID == sc.CardInstanceID && instance.CardID == null && cardData != null) {
					instance.ItemData = cardData;
				}
			}
		}
	}

	/// <summary>
	/// Assigns the deck when there is serialized data about the cards and then it finds the definitions
	/// </summary>
	/// <param name="cards">Cards.</param>
	/// <param name="deckDefinitions">Deck definitions.</param>
	public int AssignDeck(CogSerializableCard[] cards, List<CogCardInstance> deckDefinitions) {
		// Unlike the list overload, DeckState is kept: serialized cards update existing instances
		// by id, and only unknown ids create new instances.
		Debug.Log("Assigning deck for player " + myPlayer.number + " with " + ((deckDefinitions == null) ? "NO " : "") + "deck definitions");
		Deck.Clear();
		// A count mismatch only logs a warning; cards with no matching definition fall back to the
		// data manager lookup and level 1.
		if(deckDefinitions != null && cards.Length != deckDefinitions.Count) {
			Debug.LogWarning("There are " + cards.Length + " serialized cards but there are " + deckDefinitions.Count + " deck definitions!");
		}
		for (int i = 0; i < cards.Length; i++) {
			
			CogSerializableCard sc = cards[i];
			
			CogCardData cardData = null;
			int level = 1;
			if(deckDefinitions != null) {
				foreach (CogCardInstance deck in deckDefinitions) {
					if (deck.CardInstanceID == sc.CardInstanceID) {
						level	=	deck.CardLevel;
						cardData = deck.CardData;
						break;
					}
				}
			}
			
			if(cardData == null) {
				if (sc.CardID != null) {
					cardData = CogDataManager.GetCardData((long)sc.CardID, sc.CardRevision) as CogCardData;
				}
			}
			
			CogCardInstance instance = null;
			foreach (CogCardInstance di in DeckState) {
				if (di.CardInstanceID == sc.CardInstanceID) {
					instance = di;
					// Enum.Parse throws if the serialized state string is not a CardState name.
					instance.State = (CogCardInstance.CardState)System.Enum.Parse(typeof(CogCardInstance.CardState), sc.CardState);
					if (instance.CardID == null && cardData != null) {
						instance.ItemData = cardData;
					}
				}
			}

			// A new instance is built from the serialized record and added to DeckState, so later
			// calls find it by id.
			if (instance == null){
				instance = new CogCardInstance(sc);
				instance.ItemData = cardData;
				instance.CardLevel = level;
				instance.CardInstanceID = sc.CardInstanceID;
				DeckState.Add(instance);
			}

			// Only InDeck and InGraveyard move a card between piles; in other states a card stays
			// out of the cleared Deck, and Graveyard is unchanged.
			switch (instance.State) {
				case CogCardInstance.CardState.InDeck:
					if (Graveyard.Contains(instance)) {
						Graveyard.Remove(instance);
					}
					Deck.Add(instance);
					break;
				case CogCardInstance.CardState.InGraveyard:
					if (!Graveyard.Contains(instance)) {
						Graveyard.Add(instance);
					}
					Deck.Remove(instance);
					break;
				default:
					break;
			}
		}
		// Draw order comes from the serialized positions, not from the array order; for example,
		// positions 4, 1 and 7 are drawn as 1, 4, 7.
		List<CogCardInstance> tempList = Deck.OrderBy(o => o.Position).ToList();
		Deck = tempList;
		
		return RegisterAssetsForCardsInDeck();
	}
	
	/// <summary>
	/// Cards without data are skipped; unit, hero and soldier cards, totems, and spell, enhancement
	/// and mine cards each use their own registration call, and other types are only logged.
	/// </summary>
	public int RegisterAssetsForCardsInDeck() {
		int count = 0;
		foreach (CogCardInstance item in Deck) {
			if (item.CardData == null) {
				continue;
			}
			switch (item.CardData.CardType) {
				case CogConstants.CardType.Unit :
				case CogConstants.CardType.Hero :
				case CogConstants.CardType.Soldier :
					count += CogAssetController.Instance.RegisterAssetsForUnit(item.CardData.id);
					break;
				case CogConstants.CardType.Totem :
					count += CogAssetController.Instance.RegisterAssetsForTotemCard(item.CardData.id);
					break;
				case CogConstants.CardType.Spell :
				case CogConstants.CardType.Enhancement :
				case CogConstants.CardType.Mine :
					count += CogAssetController.Instance.RegisterAssetsForSpellCard(item.CardData.id);
					break;
				default:
					Debug.Log("Could not register assets for card because type is unknown [" + item.CardData.CardType + "]");
					break;
			}
		}
		return count;
	}
	
	/// <summary>
	/// Chooses by card object class rather than by CardType; placeholder unknown cards are skipped
	/// without a log.
	/// </summary>
	public int RegisterAssetsForCardsInHand() {
		int count = 0;
		foreach (CogCombatCardBehavior card in _hand) {
			if (card is CogCombatCardUnit) {
				count += CogAssetController.Instance.RegisterAssetsForUnit(card.CardData.id);
			} else if (card is CogCombatCardTotem) {
				count += CogAssetController.Instance.RegisterAssetsForTotemCard(card.CardData.id);
			} else if (card is CogCombatCardSpell) {
				count += CogAssetController.Instance.RegisterAssetsForSpellCard(card.CardData.id);
			} else if (!(card is CogCombatCardUnknown)) {
				Debug.Log("Could not register assets for card because type is not configured [" + card.GetType() + "]");
			}
		}
		return count;
	}
	
	/// <summary>
	/// Raises the new game requested notification.
	/// </summary>
	/// <param name="notificationData">Notification data.</param>
	void OnNewGameRequested(Dictionary<string, object> notificationData) {
		// Unused at this time
	}
	
	/// <summary>
	/// Raises the on turn started event.
	/// </summary>
	/// <param name="notificationData">Notification data.</param>
	/// When a new player's turn begins, enable their drag areas, disable other players
	void OnTurnStarted(Dictionary<string, object> notificationData) {
		CogCombatController.Instance.DeselectCard();
		// With a local player, only that player's drag group is enabled; with no local player, the
		// active player's group is enabled instead.
		CogCombatPlayerController currentPlayer = (CogCombatController.Instance.LocalPlayer == null)
			? CogGamePhaseController.Instance.activePlayer
			: CogCombatController.Instance.LocalPlayer;
		
		CogCombatGuiController.Instance.dragArea.SetGroupEnabled(myPlayer.Name(),
		                                                      currentPlayer == myPlayer, true);
	}

	void OnDrawStarted(Dictionary<string, object> notificationData) {
		// Nothing is dealt during playback, and no FinishPhase is scheduled from here.
		if(CogGamePhaseController.Instance.InPlayback) {
			return;
		}

		if(CogGamePhaseController.Instance.activePlayer == myPlayer) {
			// Turns 1 and 2 are opening draws: turn 1 reserves min(7, deck size), turn 2 reserves
			// min(8, deck size), and Update deals the reserved cards.
			if(CogGamePhaseController.Instance.Turn < 3) { // starting hand draw for each player
				// Max keeps an already later deal time, so the first reserved card waits at least
				// 0.25 seconds.
				_nextValidDealTime = Mathf.Max(Time.realtimeSinceStartup + 0.25f, _nextValidDealTime);
				_cardsBeingDealt += (CogGamePhaseController.Instance.Turn == 2) ? Mathf.Min(_startingHand + 1, Deck.Count) : Mathf.Min(_startingHand, Deck.Count);
				CogCombatGuiController.Instance.dragArea.AddReservedEntries(_cardsBeingDealt);
				// The delay grows with the reservation; for 7 cards it is 1 + 7 × 0.25 = 2.75
				// seconds. Invoke calls FinishPhase by name, so renaming that method breaks this.
				Invoke("FinishPhase", 1.0f + _cardsBeingDealt * 0.25f);
			}
			else { // normal turn draw phase, first deal player cards in their deck, 1 card/turn + extra
				// With an empty deck nothing is dealt and no FinishPhase is scheduled from this
				// branch.
				if(Deck.Count > 0) {
					float invalidateDelay = 1f;
					float invalidateInterval = 0.25f;

					CogCombatGuiController.Instance.dragArea.InvalidateAllChildrenPositions();

					// Deals 1 plus the extra cards. With 2 extras, positions refresh at 1, 1.25
					// and 1.5 seconds, and FinishPhase runs at 1.75 + 0.25 = 2.0 seconds. If the
					// deck runs out, a null card adds no delay.
					for(int i = 0; i < ExtraCardsToDeal + 1; i++) {
						CogCombatCardBehavior card = DealCardFromDeck();
						if(card)	{
							card.Invoke("InvalidatePosition", invalidateDelay);
							invalidateDelay += invalidateInterval;
						}
					}

					Invoke("FinishPhase", invalidateDelay + invalidateInterval);
				}
			}
		}
	}

	private void ShowRedrawDialog() {
		CogLobbyChatGUIController.Instance.Close();
		CogNotificationController.Instance.SendNotification("ShowHandTab");
		CogWindowController.Instance.OpenWindow("Menus/Dialogs/RedrawDialog", false, true);
	}

	private void FinishPhase() {
		CogGamePhaseController.Instance.StartNextPhase(false, false);
	}
	
	void OnAssaultStarted(Dictionary<string, object> notificationData) {
		CogCombatController.Instance.DeselectCard();

		// The redraw dialog opens only when every one of these conditions holds.
		if (!CogGamePhaseController.Instance.InPlayback && // These turns have not been executed yet
		    CogGamePhaseController.Instance.GetCurrentGameTurn < 3 && // Turn1, 2 & 3
		    !CogGameManager.Instance.TutorialGame && // Tutorial Games
		    !CogGamePhaseController.Instance.IsBotTurn() && // Not Vs Bot
		    CogGamePhaseController.Instance.activePlayer.retryModeCount < 1) // No retry mode
		{
			ShowRedrawDialog();
		}
	}
	
	public void InsertCardAtRandomPosition(CogCardInstance cardInstance) {
		// The random index comes from the combat controller's RandomRange, so the insertion point
		// uses that shared random source.
		int tempPosition = CogCombatController.Instance.RandomRange(0, Deck.Count);
		InsertCardAtPosition(cardInstance, tempPosition);
	}
	
	public void InsertCardAtPosition(CogCardInstance cardInstance, int position) {
		
		// The given position counts from the top card, so it is made absolute. For example, if the
		// top card has Position 3, inserting at 2 gives 5, and every card at 5 or above moves up
		// by one.
		if(Deck.Count > 0) {
			position += Deck[0].Position;
		}
		
		foreach(CogCardInstance card in Deck) {
			if(card.Position >= position) {
				card.Position++;
			}
		}
		cardInstance.Position = position;
		Deck.Add(cardInstance);
		// Re-sorting puts the new card at its place in draw order.
		List<CogCardInstance> tempList = Deck.OrderBy(o => o.Position).ToList();
		Deck = tempList;
	}
	
	public CogCardInstance GetCardInstanceForCardInstanceId(long cardInstanceId) {
		// Searches DeckState, so it finds cards in any state; returns null when no id matches.
		foreach (CogCardInstance c in DeckState) {
			if (c.CardInstanceID == cardInstanceId) {
				return c;
			}
		}
		return null;
	}
	
	public List<ICogTargetable> GetCardsInDeckWithCriteria(CogCombatUtil.CogCardSelectionProperties criteria) {
		List<ICogTargetable> candidates = new List<ICogTargetable>();
		int count = 0;

		// Scans from the top card, so the candidates come in draw order. Any matches every card;
		// Hero and Soldier also filter by faction, race and movement type, where None or Any match
		// everything. Spell and Mine need the same type and, if given, the same cardId.
		for (int i = 0; i < Deck.Count; i++) {
			CogCardInstance ci = Deck[i];
			CogCardData cd = ci.CardData;
			if (criteria.cardType == CogConstants.CardType.Any) {
				CogCardTargetable card = new CogCardTargetable(ci);
				candidates.Add(card);
				count++;
			} else if (cd != null && ((criteria.cardType == CogConstants.CardType.Hero && cd.CardType == CogConstants.CardType.Hero) ||
			                        (criteria.cardType == CogConstants.CardType.Soldier && cd.CardType == CogConstants.CardType.Soldier))) {
				CogUnitData unit = cd as CogUnitData;
				if (unit.CardType == criteria.cardType) {
					if (criteria.faction == CogConstants.Faction.None || criteria.faction == unit.Faction) {
						if (criteria.race == CogConstants.Race.Any || criteria.race == unit.Race) {
					    	if (criteria.movementType == CogConstants.MovementType.Any || criteria.movementType == unit.MovementType) {
					      		CogCardTargetable card = new CogCardTargetable(ci);
					      		candidates.Add(card);
					      		count++;
							}
						}
					}
				}
			} else {
				if (cd != null && (cd.CardType == CogConstants.CardType.Spell || cd.CardType == CogConstants.CardType.Mine)) {
					CogSpellData spell = cd as CogSpellData;
					if (criteria.cardType == spell.CardType) {
						if (string.IsNullOrEmpty(criteria.cardId) || criteria.cardId == spell.CardID) {
							CogCardTargetable card = new CogCardTargetable(ci);
							candidates.Add(card);
							count++;
						}
					}
				}
			}
			// Stops once the number of matches reaches numberToDraw.
			if (count == criteria.numberToDraw) {
				break;
			}
		}

		return candidates;
	}
	
	public void DrawCardsWithCriteria(CogCombatUtil.CogCardSelectionProperties criteria) {
		List<ICogTargetable> cards = GetCardsInDeckWithCriteria(criteria);
		int invalidateCount = 0;

		foreach (ICogTargetable card in cards) {
			
			if (card is CogCardTargetable) {
				CogCardTargetable cardTarget = (CogCardTargetable)card;
				
				// Each match is taken out of Deck and dealt with dealt set to true, so the
				// card-drawn notification fires for it.
				Deck.Remove(cardTarget.Card);
				
				CogCombatCardBehavior dealtCard = DealCard(cardTarget.Card, true, true);

				// Position refreshes are staggered: for example, three cards refresh at 0.5, 0.75
				// and 1.0 seconds.
				dealtCard.Invoke("InvalidatePosition", 0.5f + 0.25f * invalidateCount);
				invalidateCount++;
			}
		}

		CogCombatGuiController.Instance.dragArea.InvalidateAllChildrenPositions();
	}

	/// <summary>
	/// Passing false for destroyCard keeps the GameObject alive, as UseCard does.
	/// </summary>
	public void RemoveCardFromHand(CogCombatCardBehavior card, bool destroyCard = true)
	{
		_hand.Remove(card);
		card.RemoveEntry(true);
		card.Deselect();
		if (CogCombatController.Instance.selectedCard == card) {
			CogCombatController.Instance.DeselectCard();
		}		
		if (destroyCard) {
			Destroy(card.gameObject);	
		}
	}
	
	public void ClearHand()
	{
		// Iterates over a copy because RemoveCardFromHand removes from _hand, and changing a List
		// while enumerating it throws.
		List<CogCombatCardBehavior> currentCardsInHand= new List<CogCombatCardBehavior>(_hand);
		
		foreach (CogCombatCardBehavior card	 in currentCardsInHand) {
			RemoveCardFromHand(card, true);
		}
	}
	
	protected override void Update()
	{
		base.Update();
		
		// use this opportunity to deal any reserved cards if its time and deal them
		if(_cardsBeingDealt > 0 && Time.realtimeSinceStartup >= _nextValidDealTime) {
			_nextValidDealTime = Time.realtimeSinceStartup + 0.4f;
			_cardsBeingDealt--;
			DealCardFromDeck();
			CogCombatGuiController.Instance.dragArea.InvalidateAllChildrenPositions();
		}
	}
	
	public CogCombatCardBehavior DealCardFromDeck() {
		// Always deals the top card, Deck[0]; when Deck is empty it logs and returns null.
		if (Deck.Count > 0)
		{
			CogCardInstance instance = Deck[0];
			return DealCard(instance);
		}

		Debug.Log("Can't deal cards from player's deck because it is empty");
		return null;
	}
	
	public CogCombatCardBehavior DealCard(CogCardInstance cardInstance) {
		return DealCard(cardInstance, true, true);
	}

	/// <summary>
	/// When dealt is false, the card is not moved on screen, its pickup sound is marked as played,
	/// and no card-drawn notification is sent. When serializeAction is false, no deal action is
	/// recorded.
	/// </summary>
	public CogCombatCardBehavior DealCard(CogCardInstance cardInstance, bool dealt, bool serializeAction = true) {
		Debug.Log("Dealing card " + cardInstance.CardInstanceID + " (itemId:" + ((cardInstance.ItemData != null) ? cardInstance.ItemData.id.ToString() : "?") + ")");
		CogCombatCardBehavior card = CreateCard(cardInstance.CardData, cardInstance.CardInstanceID, serializeAction);
		if(card != null) {
			if(dealt) {
				card.SetOffscreen(false);
			}

			else {
				// prevent its picked-up sfx from firing
				card.PlayedDealtSound = true;
			}
			card.CardInstance = cardInstance;
		
			// Deck changes only after a card object exists; if CreateCard returns null, the
			// instance stays where it was.
			Deck.Remove(cardInstance);		
			cardInstance.State = CogCardInstance.CardState.InHand;
		
			if(dealt) {
				Dictionary<string, object> values = new Dictionary<string, object>();
				values.Add("cardData", cardInstance.CardData);
				values.Add("player", myPlayer);
				CogNotificationController.Instance.SendNotification("cogCardDrawn", values);
				CogCombatGuiController.Instance.dragArea.InvalidateAllChildrenPositions();
			}
		}
		return card;
	}	
	
	public void RefreshDragArea()
	{
		CogCombatGuiController.Instance.dragArea.InvalidateAllChildrenPositions();
	}

	[System.Obsolete]
	public CogCombatCardBehavior DealCardByItemId(long cardId, bool dealt) {
		CogCombatCardBehavior card = CreateCard(cardId);
		if(card != null) {
			if(dealt) {
				card.SetOffscreen(false);
				Dictionary<string, object> values = new Dictionary<string, object>();
				values.Add("cardData", CogDataManager.GetCardData(cardId));
				values.Add("player", myPlayer);
				CogNotificationController.Instance.SendNotification("cogCardDrawn", values);
			}
		}
		return card;
	}	
	
	private CogCombatCardBehavior CreateCard(long cardId) {
		CogItemData cardData = CogDataManager.GetCardData(cardId);
		// Missing data is only logged, and the null is passed on, which produces the unknown
		// placeholder card.
		if (cardData == null) {
				Debug.Log("No item data for " + cardId);
		}
		return CreateCard(cardData, _nextCardID++);
	}

	private CogCombatCardBehavior CreateCard(CogItemData cardData, long cardInstanceID, bool serializeAction = true) {
		CogCombatCardBehavior card = null;
		// A known type with no factory returns null and leaves the hand unchanged; null data gives
		// the unknown placeholder instead.
		if (cardData != null) {
			switch (cardData.CardType) {
			case CogConstants.CardType.Unit:
			case CogConstants.CardType.Hero:
			case CogConstants.CardType.Soldier:
				card = CreateUnitCard(cardData);
				break;
			case CogConstants.CardType.Spell:
			case CogConstants.CardType.Enhancement:
			case CogConstants.CardType.Mine:
				card = CreateSpellCard(cardData);
				break;
			case CogConstants.CardType.Totem:
				card = CreateTotemCard(cardData);
				break;
			default:
				Debug.LogWarning("Card Type not found for card id '" + cardData.CardID + "' (type " + cardData.CardType + ")");
				break;
			}
		}
		else {
			card = CreateUnknownCard();
		}
		if (card != null) {
			card.CardInstanceID = cardInstanceID;
			if(serializeAction) {
				CogCombatSerializationController.Instance.AddAction(new CogSerializableDealCardAction(card, myPlayer), false);
			}
			// Every created card enters _hand, the hand is re-sorted using the card type's
			// ordering, and then cogCardCreated is sent.
			_hand.Add(card);
			_hand.Sort();
			CogNotificationController.Instance.SendNotification("cogCardCreated");
		}
		return card;
	}
	
	private CogCombatCardBehavior CreateUnitCard(CogItemData cardData) {
		// Each factory instantiates its prefab and initializes it with this deck. The cast uses
		// as, so data of another type reaches InitWithDeckInfo as null.
		GameObject cardObj = (GameObject)Instantiate(CogAssetController.LoadResource("Gui/CardGuiUnit", string.Empty, true));
    	CogCombatCardBehavior card = cardObj.GetComponent<CogCombatCardBehavior>();
    	CogUnitData unitData = cardData as CogUnitData;
    	card.InitWithDeckInfo(this, unitData);
		return card;
	}

	public CogCombatCardBehavior CreateSpellCard(CogItemData cardData) {
		GameObject cardObj = (GameObject)Instantiate(CogAssetController.LoadResource("Gui/CardGuiSpell", string.Empty, true));
    	CogCombatCardBehavior card = cardObj.GetComponent<CogCombatCardBehavior>();
    	CogSpellData spellData = cardData as CogSpellData;
    	card.InitWithDeckInfo(this, spellData);
		return card;
	}
	
	private CogCombatCardBehavior CreateTotemCard(CogItemData cardData) {
		GameObject cardObj = (GameObject)Instantiate(CogAssetController.LoadResource("Gui/CardGuiTotem", string.Empty, true));
    	CogCombatCardBehavior card = cardObj.GetComponent<CogCombatCardBehavior>();
    	CogUnitData unitData = cardData as CogUnitData;
    	card.InitWithDeckInfo(this, unitData);
		return card;
	}
	
	private CogCombatCardBehavior CreateUnknownCard()
	{
		GameObject cardObj = (GameObject)Instantiate(CogAssetController.LoadResource("Gui/CardGuiUnknown", string.Empty, true));
		CogCombatCardBehavior card = cardObj.GetComponent<CogCombatCardBehavior>();
		card.InitWithDeckInfo(this, null);
		return card;
	}

	/// <summary>
	/// Informs the phase controller first, then removes the card from the hand without destroying
	/// it. Units, including unknown cards known to be units, go InPlay, and all other types go to
	/// the graveyard. cogCardUsed is sent for any non-null card.
	/// </summary>
	public void UseCard(CogCombatCardBehavior card) {
		if (card != null) {
			CogGamePhaseController.Instance.UseCard(card);
			RemoveCardFromHand(card, false);
			if (card.CardInstance != null) {
				if (card is CogCombatCardUnknown) {
					if (((CogCombatCardUnknown)card).KnownCardType == CogConstants.CardType.Unit) {
						card.CardInstance.State = CogCardInstance.CardState.InPlay;
					} else {
						// The card has already left _hand, so AddCardToGraveyard's hand search
						// finds nothing and the GameObject is not destroyed.
						AddCardToGraveyard(card.CardInstance);
					}
				} else if (card is CogCombatCardUnit) {
					card.CardInstance.State = CogCardInstance.CardState.InPlay;
				} else {
					AddCardToGraveyard(card.CardInstance);
				}
			}
			Dictionary<string, object> notData = new Dictionary<string, object>();
			notData["card"] = card;
			CogNotificationController.Instance.SendNotification("cogCardUsed", notData);
		}
	}
	
	public CogCombatCardBehavior GetCardByInstanceId(long cardInstanceID) {
		// Searches only the hand; cards still in the deck or graveyard return null.
		foreach (CogCombatCardBehavior card in _hand) {
			if (card.CardInstanceID == cardInstanceID) {
				return card;
			}		
		}
		return null;
	}
	
	public void RemoveBonusCards(Dictionary<string, object> notificationData) {
		
		// Other ability types, null data or a missing key leave the list unchanged.
		if( notificationData != null && notificationData.ContainsKey("abilityType") && 
			notificationData["abilityType"] is CogGrantExtraDrawCardsAbilityFunction) {

			// Builds a filtered copy because removing from ExtraCardsSource while enumerating it
			// would throw; every entry whose key is the same ability reference is dropped.
			List<KeyValuePair<CogGrantExtraDrawCardsAbilityFunction, int>> tempList = new List<KeyValuePair<CogGrantExtraDrawCardsAbilityFunction, int>>();
			tempList.AddRange(ExtraCardsSource);
			foreach(KeyValuePair<CogGrantExtraDrawCardsAbilityFunction, int> pair in ExtraCardsSource) {
				if(ReferenceEquals((CogGrantExtraDrawCardsAbilityFunction)notificationData["abilityType"], pair.Key)) {
					tempList.Remove(pair);
				}
			}
			ExtraCardsSource = tempList;
		}
	}
	
	private void DisableSelection(Dictionary<string, object> notificationData)
	{
		SelectionDisabled = true;
	}
	
	private void EnableSelection(Dictionary<string, object> notificationData)
	{
		SelectionDisabled = false;
	}

	#region Graveyard Management
	
	/// <summary>
	/// Put a card into the graveyard, optionally a card can be discarded, where it will be added to the graveyard.
	/// </summary>
	/// <param name="cardInstance">The card instance to add to the graveyard</param>
	/// <param name="discard">If set to <c>true</c> a card should be discarded as part of the process.</param>
	public void AddCardToGraveyard(CogCardInstance cardInstance, bool discard = false) {
		// Null or already-graveyard instances are skipped with a warning. A deck card leaves Deck,
		// and a hand card's object is found by instance id and destroyed.
		if (cardInstance != null && cardInstance.State != CogCardInstance.CardState.InGraveyard){
			if(cardInstance.State == CogCardInstance.CardState.InDeck){
				Deck.Remove(cardInstance);
			}
			if(cardInstance.State == CogCardInstance.CardState.InHand) {
				foreach (CogCombatCardBehavior card in _hand) {
					if (card.CardInstanceID == cardInstance.CardInstanceID) {
						RemoveCardFromHand(card);
						break;
					}
				}
			}
			cardInstance.State = CogCardInstance.CardState.InGraveyard;

			Debug.LogError("[MG] Card now in graveyard: " + cardInstance);

			bool containsCardInstance = false;
			foreach(CogCardInstance inst in Graveyard) {
				if(inst.CardInstanceID == cardInstance.CardInstanceID) {
					containsCardInstance = true;
					break;
				}
			}

			// Checks by instance id as well as by reference, so a different object with the same
			// id is not added twice.
			if(!containsCardInstance && !Graveyard.Contains(cardInstance)) {
				Graveyard.Add(cardInstance);
			}

			// A discard also sends cogDiscardDeckRequest with the card and its owner.
			if(discard)
			{
				Dictionary<string, object> notificationData = new Dictionary<string, object>();
				notificationData["card"] = cardInstance;
				notificationData["owner"] = myPlayer;
				CogNotificationController.Instance.SendNotification("cogDiscardDeckRequest", notificationData);
			}
		} else {
			Debug.LogWarning("Card not placed in graveyard.  This should only happen if you spawned the unit via Editor: " + cardInstance);
		}
	}
	
	/// <summary>
	/// Removes card(s) from graveyard, returns specified card type by random, if any.
	/// </summary>
	/// <returns>The card instance from graveyard.</returns>
	/// <param name="cardType">Card type.</param>
	/// <param name="desiredState">The Card state to change the new object to.</param>
	public CogCardInstance RemoveCardFromGraveyard(CogConstants.CardType cardType, CogCardInstance.CardState desiredState) {
		List<ICogTargetable> tempCards = RemoveCardFromGraveyard(1, cardType, desiredState);
		// Wraps the list version with a count of 1; returns null when nothing matches.
		if (tempCards.Count > 0) {
			return ((CogCardTargetable)tempCards[0]).Card;
		} else {
			return null;
		}
	}
	
	/// <summary>
	/// Removes a specific card instance from the graveyard
	/// currently used in GraveyardAbilityFunction.
	/// </summary>
	public void RemoveCardInstanceFromGraveyard(CogCardInstance cardInstance, CogCardInstance.CardState desiredState) {
		// The state is set even when the instance is not in the graveyard.
		cardInstance.State = desiredState;
		if(Graveyard.Contains(cardInstance)) {
			Debug.LogWarning("Removing " + cardInstance.CardID + " from graveyard");
			Graveyard.Remove(cardInstance);
		}
	}
	
	public List<ICogTargetable> RemoveCardFromGraveyard(int numberToDraw, CogConstants.CardType cardType, CogCardInstance.CardState desiredState) {
		List<ICogTargetable> tempCards = new List<ICogTargetable>();
		int count = 0;
		
		// Full Random Deck
		if (cardType == CogConstants.CardType.Any) {
			// Each pick is removed from Graveyard, so the loop ends and no card is drawn twice;
			// fewer cards are returned if the graveyard runs out.
			while (count < numberToDraw && Graveyard.Count > 0) {
				int index = CogCombatController.Instance.RandomRange(0, Graveyard.Count);
				CogCardInstance cardInstance = Graveyard[index];
				tempCards.Add(new CogCardTargetable(cardInstance));
				count++;
				RemoveCardInstanceFromGraveyard(cardInstance, desiredState);
			}
		} else {
			// Cards without data never match. For example, with three spells and one unit, asking
			// for two spells returns two distinct spells chosen at random.
			List<CogCardInstance> preSelectedCards = new List<CogCardInstance>();
			foreach(CogCardInstance ci in Graveyard) {
				if (ci.CardData != null && ci.CardData.CardType == cardType) {
					preSelectedCards.Add(ci);
				}
			}
			while (count < numberToDraw && preSelectedCards.Count > 0) {
				int index = CogCombatController.Instance.RandomRange(0, preSelectedCards.Count);
				CogCardInstance cardInstance = preSelectedCards[index];
				tempCards.Add(new CogCardTargetable(cardInstance));
				count++;
				RemoveCardInstanceFromGraveyard(cardInstance, desiredState);
				preSelectedCards.RemoveAt(index);
			}
		}

		return tempCards;
	}

	#endregion
	
	/// <summary>
	/// Destroys the hand, then rebuilds the deck from a copy of DeckState, since AssignDeck clears
	/// DeckState before reading its argument. Every instance returns to InDeck in a reshuffled
	/// order.
	/// </summary>
	public void Mulligan() {
		// destroy all cards in hand
		ClearHand();
		// Restack deck
		AssignDeck(new List<CogCardInstance>(DeckState), true);

		// deal new hand
		int handSize = (CogGamePhaseController.Instance.activePlayer == CogCombatController.Instance.playerOne) ? 6 : 7;
		// playerOne as the active player draws 6 cards and others draw 7; each card is dealt from
		// the top and recorded as a deal action.
		for (int i = 0; i < handSize; i++) {
	        DealCardFromDeck();
        }
        
        CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
	}

	override protected void OnDestroy() {
		base.OnDestroy();
		// Errors are logged instead of thrown, but the first exception skips every removal after
		// it.
		try {
			if(CogCombatController.Instance != null) {
				CogCombatController.Instance.RemoveDeck(this);
			}
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNewGameRequested", OnNewGameRequested);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogActivePlayerChanged", OnTurnStarted);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDrawPhaseStarted", OnDrawStarted);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAssaultStarted", OnAssaultStarted);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAbilityLeftPlay", RemoveBonusCards);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDisableAbilityCancellation", DisableSelection);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogEnableAbilityCancellation", EnableSelection);
		} catch(System.Exception e) {
			Debug.LogError("Error when destroying combat deck controller: " + e.Message);
		}
	}
}
