/*
 * Lets the player pick a hero deck and then starts or requests a game in the chosen mode. Start
 * subscribes to notifications, shows a loading view, hides the lobby chat tab while remembering
 * whether it was showing, and asks the inventory for decks. When the decks arrive, RefreshDecks
 * fills the drag area with hero cards and selects the first one shortly afterwards. Selecting a
 * card stores it in selectedHero. The play button then either runs two local picks (player one,
 * then player two, fetching missing shrine data before loading the level) or sends a matchmaking,
 * bot, challenge or accept request and opens a wait dialog that the matching result handler
 * closes. OnDestroy removes the same listeners and may show the chat tab again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CogHeroSelectionController : CogMonoBehaviour 
{
	/// <summary>
	/// Chooses how the play button behaves: Local runs both picks on this screen, and every other
	/// value sends one request. Unset is the field's default; with it the play button sends no
	/// request but still opens the default matchmaking wait dialog.
	/// </summary>
	public enum DeckSelectionType
	{
		Unset,
		Local,
		Matchmaking,
		MatchmakingTimed,
		Challenge,
		ChallengeTimed,
		ChallengeAccept,
		Skirmish
	}
	
	DeckSelectionType _deckSelectionType;
	
	public CogDragArea heroes;
	
	private CogCardInstance selectedHero;
	
	/// <summary>
	/// False until the first Local confirm; the next confirm is treated as player two's pick.
	/// </summary>
	private bool playerOneSet = false;
	
	/// <summary>
	/// Set only when shrine unit data had to be fetched, so that OnContentReceived knows to start
	/// the game.
	/// </summary>
	private bool _waitingForShrines;
	
	/// <summary>
	/// Keeps LoadTestGame to a single dialog and level load, even if several content notifications
	/// arrive.
	/// </summary>
	private bool _loadingTestGame = false;
	
	private CogButton playButton;
	private CogTextMesh playLabel;
	
	/// <summary>
	/// The wait dialog opened by the play button; each result handler closes it.
	/// </summary>
	private GameObject _waitingWindow;
	
	/// <summary>
	/// The confirmation or waiting window from an earlier result; it is closed before a new one is
	/// shown, so only one stays open.
	/// </summary>
	private GameObject _enteredWindow;
	
	private List<CogDeck> _decks;
	
	protected GameObject _loadingDeckContentsLabel;
	
	/// <summary>
	/// The first card of the latest refresh, selected by SelectHero after a short delay.
	/// </summary>
	private CogDraggableSelectableCard heroToSelect;
	
	/// <summary>
	/// Passed on only for Skirmish, to CreateBotGame.
	/// </summary>
	private CogLevelData _levelData;
	
	protected override void Awake ()
	{
		base.Awake ();
		// Initialize also hooks this same button to OnCancelButtonPressed, so a press runs both
		// handlers; only this one restores the chat tab.
		CogTransform.FindChild("SelectYourHero/BackButton/BackBtn").GetComponent<CogButton>().ButtonPressedEvent += OnBackButton;
	}
	
	/// <summary>
	/// Whether the lobby chat tab was visible when the screen opened, so that leaving can show it
	/// again.
	/// </summary>
	private bool _chatTabWasShowing;
	
	// Use this for initialization
	protected override void Start ()
	{
	
		base.Start ();
		// Each subscription here is removed in OnDestroy under the same name and handler.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDragObjectSelected",  OnDragObjectSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogEnteredMatchmakingQueue",  OnEnteredMatchmakingQueue);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogFriendChallenged",  OnFriendChallenged);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogChallengeAccepted",  OnChallengeAccepted);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDeckManagerDecksAvailable",  OnGetDecks);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDeckManagerDeckAvailable",  OnDeckReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived",  OnContentReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDeckManagerDecksRetrievalFailed",  OnCDSFail);
		// Content and the back button stay hidden until RefreshDecks calls ShowLoading(false); if
		// retrieval fails, OnCDSFail closes the window instead.
		ShowLoading(true);
		Initialize();
		
		if (CogLobbyChatGUIController.Instance == null)
		{
			_chatTabWasShowing = false;
		}
		else
		{
			_chatTabWasShowing = CogLobbyChatGUIController.Instance.TabShowing;
			CogLobbyChatGUIController.Instance.HideTab();
		}
		
		// Requested last, after the listeners are registered, so the decks-available or failure
		// notification is caught.
		CogInventoryManager.Instance.RequestDecks();
	}
	
	/// <summary>
	/// Caches the drag area, play button and label. The button handlers are attached only while
	/// playButton is still null, so calling it again does not add duplicate handlers.
	/// </summary>
	private void Initialize()
	{
		Transform baseTrans = CogTransform.FindChild("SelectYourHero").FindChild("HeroSelection");
		heroes = baseTrans.FindChild("Heroes").FindChild("DragArea").GetComponent<CogDragArea>();
		
		if (playButton == null)
		{
			playButton = baseTrans.FindChild("ConfirmButton").GetComponent<CogButton>();
			playButton.ButtonPressedEvent += OnPlayButtonPressed;

			CogButton cancelButton = CogTransform.FindChild("SelectYourHero").FindChild("BackButton").FindChild("BackBtn").GetComponent<CogButton>();
			cancelButton.ButtonPressedEvent += OnCancelButtonPressed;
		}
		
		playLabel = baseTrans.FindChild("ConfirmButton").FindChild("Label").GetComponent<CogTextMesh>();
	}
	
	/// <summary>
	/// Sets the mode and optional level data and updates the label at once. SetDeckSelectionLabel
	/// finds the label itself, so this does not depend on Initialize having run.
	/// </summary>
	public void SetDeckSelectionType(DeckSelectionType deckSelectionType, CogLevelData levelData = null)
	{
		_deckSelectionType = deckSelectionType;
		_levelData = levelData;
		SetDeckSelectionLabel();
	}
	
	private void SetDeckSelectionLabel()
	{
		playLabel = CogTransform.FindChild("SelectYourHero").FindChild("HeroSelection").FindChild("ConfirmButton").FindChild("Label").GetComponent<CogTextMesh>();
		
		if (playLabel != null)
		{
			// Local starts with the player-one prompt; OnPlayButtonPressed switches it to player
			// two after the first pick.
			if (_deckSelectionType == DeckSelectionType.Local)
			{
				playLabel.SetText("hero.P1",LocalizationSettings.LanguageFiles.Menus);
			}
			else
			{
				playLabel.SetText("hero.Select",LocalizationSettings.LanguageFiles.Menus);
			}
		}
	}
	
	/// <summary>
	/// Toggles between the card list and the loading view. The back button is hidden while loading.
	/// </summary>
	void ShowLoading(bool loading)
	{
		Transform contentHolder = CogTransform.FindChild("SelectYourHero").FindChild("HeroSelection");
		Transform loadingHolder = CogTransform.FindChild("SelectYourHero").FindChild("Loading");
		Transform backButton = CogTransform.FindChild("SelectYourHero").FindChild("BackButton");
		
		contentHolder.gameObject.SetActive(!loading);
		loadingHolder.gameObject.SetActive(loading);
		backButton.gameObject.SetActive(!loading);
	}
	
	/// <summary>
	/// A retrieval failure shows an error dialog and closes this screen.
	/// </summary>
	private void OnCDSFail(Dictionary<string,object> notificationData)
	{
		CogWindowController.Instance.DisplayOKDialog("Error","There was an error loading your decks. Please try again.",null,false, false);
		CogWindowController.Instance.CloseWindow(gameObject);
	}
	
	private void OnGetDecks(Dictionary<string,object> notificationData)
	{
		Debug.Log("Retrieved decks");
		RefreshDecks();
	}
	
	/// <summary>
	/// The first call stores player one's hero and lays the cards out again for the second pick.
	/// The second call stores player two's hero, then looks up each hero's shrine unit data. If
	/// both are known, the game loads now; otherwise the missing shrine ids are fetched and loading
	/// waits for OnContentReceived. Example: both heroes share ShrineId 7 and neither shrine is
	/// loaded, so the list holds 7 once.
	/// </summary>
	private void OnDeckConfirmed()
	{
		if (!playerOneSet)
		{
			playerOneSet = true;
			
			CogGameManager.Instance.SetHero_P1(selectedHero.ItemData.id, true);
			
			heroes.InvalidateAllChildrenPositions();
		}
		else
		{
			CogGameManager.Instance.SetHero_P2(selectedHero.ItemData.id, true);
			
			// The direct casts throw InvalidCastException if a hero's unit data is not
			// CogHeroData.
			CogUnitData hero1Shrine = CogDataManager.GetUnitData(((CogHeroData)CogDataManager.GetUnitData(CogGameManager.Instance.GetHero_P1())).ShrineId);
			CogUnitData hero2Shrine = CogDataManager.GetUnitData(((CogHeroData)CogDataManager.GetUnitData(CogGameManager.Instance.GetHero_P2())).ShrineId);
			
			if (hero1Shrine == null || hero2Shrine == null)
			{
				_waitingForShrines = true;
				// Fetch the 2 shrines. They may overlap.
				List<long> shrinesToFetch = new List<long>();
				if (hero1Shrine == null)
				{
					shrinesToFetch.Add(((CogHeroData)CogDataManager.GetUnitData(CogGameManager.Instance.GetHero_P1())).ShrineId);
				}
				if (hero2Shrine == null)
				{
					if (!shrinesToFetch.Contains(((CogHeroData)CogDataManager.GetUnitData(CogGameManager.Instance.GetHero_P2())).ShrineId))
					{
						shrinesToFetch.Add(((CogHeroData)CogDataManager.GetUnitData(CogGameManager.Instance.GetHero_P2())).ShrineId);
					}
				}
				CogDataManager.Fetch(shrinesToFetch);
			}
			else
			{
				LoadTestGame();
			}
		}
	}
	
	private void OnDeckReceived(Dictionary<string,object> notificationData)
	{
		
	}
	
	/// <summary>
	/// The first content notification received while waiting starts the game; notificationData is
	/// not inspected.
	/// </summary>
	private void OnContentReceived(Dictionary<string,object> notificationData)
	{
		if (_waitingForShrines)
		{
			LoadTestGame();
		}
	}
	
	/// <summary>
	/// Shows the loading dialog from Resources with localized text, then loads the level named in
	/// the call. The flag makes later calls no-ops.
	/// </summary>
	private void LoadTestGame()
	{
		if (!_loadingTestGame)
		{
			_loadingTestGame = true;
			GameObject alert = (GameObject)Instantiate(Resources.Load("Menus/Dialogs/LoadingGameDialog"));
			alert.transform.FindChild("DialogBox").FindChild("MessageLabel").GetComponent<CogTextMesh>().SetText("common.Loading", LocalizationSettings.LanguageFiles.Menus);
			CogWindowController.Instance.LoadLevel("Briarwood",true,false,false);
		}
	}
	
	/// <summary>
	/// Rebuilds the list from CurrentDecks. A deck is skipped when its hero's unit data is missing
	/// or is not CogSoldierData, because the `as` cast yields null. ShowLoading(false) runs even
	/// when no card was added.
	/// </summary>
	private void RefreshDecks()
	{
		heroes.RemoveAllEntries();
		
		bool setHero = false;
		
		foreach (KeyValuePair<long, CogDeck> pair in CogInventoryManager.Instance.CurrentDecks)
		{
			CogDeck deck = pair.Value;
			CogSoldierData heroData = (CogDataManager.GetUnitData(deck.heroId) as CogSoldierData);
			
			if (heroData != null)
			{
				CogCardInstance cardInstance = new CogCardInstance(heroData.id,deck.deckId, CogCardInstance.CardState.InDeck,0,1,null);
				
				GameObject heroCard = AddHeroCard(heroes, cardInstance);
				
				if(!setHero)
				{
					// select the first card once positioned properly
					setHero = true;
					heroToSelect = heroCard.GetComponent<CogDraggableSelectableCard>();
					// Invoke finds the method by its name string, so renaming SelectHero breaks
					// this without a compile error.
					Invoke("SelectHero", 0.01f);
				}
			}
		}
		
		heroes.InvalidateAllChildrenPositions();
		ShowLoading(false);
	}
	/// <summary>
	/// The null check also covers a card that Unity destroyed before the delay ran out, because
	/// destroyed objects compare equal to null.
	/// </summary>
	private void SelectHero()
	{
		if (heroToSelect != null)
		{
			heroToSelect.SelectThis();
		}
		
	}
	
	protected virtual void AddDeckCard(CogDragArea dragArea, CogCardData data, CogCardInstance cardInstance, long heroName)
	{
		CogDeckMenuUtil.BuildCard<CogDraggableCard>(null, data, cardInstance, "hero", dragArea, true);// true == IsInventory
	}
	
	/// <summary>
	/// Same flow as RefreshDecks, but it builds cards straight from OwnedHeroes and does not touch
	/// the loading view.
	/// </summary>
	private void RefreshHeroes()
	{
		heroes.RemoveAllEntries();
		
		bool setHero = false;
		
		foreach (CogCardInstance hero in CogInventoryManager.Instance.OwnedHeroes)
		{
			GameObject heroCard = AddHeroCard(heroes, hero);
			
			if(!setHero)
			{
				// select the first card once positioned properly
				setHero = true;
				heroToSelect = heroCard.GetComponent<CogDraggableSelectableCard>();
				Invoke("SelectHero", 0.01f);
			}
		}
		
		heroes.InvalidateAllChildrenPositions();
	}
	

	/// <summary>
	/// The drag area is re-sorted after each added card, so the order is correct at every step of a
	/// refresh.
	/// </summary>
	private GameObject AddHeroCard(CogDragArea dragArea, CogCardInstance cardInstance)
	{
		GameObject retVal = CogDeckMenuUtil.BuildCard<CogDraggableSelectableHeroCard>(null, cardInstance.CardData, cardInstance, CogDragArea.DEFAULT_GROUP, dragArea, true);// true == IsInventory => Connect the card to the correct inventory entry
		dragArea.Sort(true, "none");
		
		return retVal;
	}
	
	/// <summary>
	/// Notifications without a cardInstance entry are ignored. In test games the deck is requested
	/// as soon as a card is chosen.
	/// </summary>
	private void OnDragObjectSelected(Dictionary<string,object> notificationData)
	{
		if (!notificationData.ContainsKey("cardInstance"))
		{
			return;
		}
		
		selectedHero = (CogCardInstance)notificationData["cardInstance"];
		
		if (CogGameManager.Instance.TestGame)
		{
			CogInventoryManager.Instance.RequestDeck(selectedHero);
		}

	}
	
	/// <summary>
	/// Local goes through OnDeckConfirmed twice on this screen. Every other mode sends one request
	/// keyed by the selected card's CardInstanceID and opens a wait dialog with a mode-specific
	/// title and message.
	/// </summary>
	private void OnPlayButtonPressed(CogButton source)
	{
		if (_deckSelectionType == DeckSelectionType.Local)
		{
			playLabel.SetText("hero.P2",LocalizationSettings.LanguageFiles.Menus);
			
			CogInventoryManager.Instance.RequestDeck(selectedHero);
			
			OnDeckConfirmed();
		}
		else
		{
			Debug.Log("Selected deck #" + selectedHero.CardInstanceID + " for matchmaking");
			bool closeBase = true;
			CogNetwork.CogMessage message = null;
			
			string waitTitle = "Matchmaking";
			string waitMessage = "Entering matchmaking queue";
			
			if (_deckSelectionType == DeckSelectionType.Matchmaking || _deckSelectionType == DeckSelectionType.MatchmakingTimed)
			{
				// The second argument is true only for the timed queue.
				CogGameQueueController.Instance.EnterMatchmakingQueue(selectedHero.CardInstanceID, _deckSelectionType == DeckSelectionType.MatchmakingTimed);
				if (_deckSelectionType == DeckSelectionType.MatchmakingTimed)
				{
					closeBase = false;
				}
			}
			else if (_deckSelectionType == DeckSelectionType.Skirmish)
			{
				// Level Vs. Bot
				CogGameQueueController.Instance.CreateBotGame(selectedHero.CardInstanceID, _levelData);
				waitTitle = "Please Wait";
				waitMessage = "Requesting Level Data";
			}
			else if (_deckSelectionType == DeckSelectionType.Challenge || _deckSelectionType == DeckSelectionType.ChallengeTimed)
			{
				CogGameQueueController.Instance.CreateChallenge(selectedHero.CardInstanceID, _deckSelectionType == DeckSelectionType.ChallengeTimed, CogGameManager.Instance.ChallengingUserId);
				waitTitle = "Please Wait";
				waitMessage = "Sending Challenge Request";
			}
			else if (_deckSelectionType == DeckSelectionType.ChallengeAccept)
			{
				CogGameQueueController.Instance.AcceptChallenge(selectedHero.CardInstanceID, CogGameManager.Instance.GameId);
				waitTitle = "Please Wait";
				waitMessage = "Challenge Accepted";
			}
			
			// This dialog stays open until OnEnteredMatchmakingQueue, OnFriendChallenged or
			// OnChallengeAccepted closes it.
			_waitingWindow = CogWindowController.Instance.DisplayOKDialog(waitTitle,waitMessage,null,true, true);
		}
		
	}
	
	private void OnCancelButtonPressed(CogButton source)
	{
		CogWindowController.Instance.CloseWindow(gameObject);
	}
	
	/// <summary>
	/// Closes the wait dialog and this screen whether or not entry succeeded. The confirmation is
	/// shown only on success. "success" must be present and boxed as bool.
	/// </summary>
	private void OnEnteredMatchmakingQueue(Dictionary<string, object> notificationData)
	{
		CogWindowController.Instance.CloseWindow(_waitingWindow);
		CogWindowController.Instance.CloseWindow(gameObject);
		if (_enteredWindow != null)
		{
			CogWindowController.Instance.CloseWindow(_enteredWindow);
		}
		if ((bool)notificationData["success"] == true)
		{
			//display entered okay
			_enteredWindow = CogWindowController.Instance.DisplayOKDialog("Matchmaking", "Entered matchmaking queue.", null, false, false);
		}
	}
	
	/// <summary>
	/// Like the matchmaking handler, but no confirmation is shown when the screen was opened from
	/// the current games menu. A timed challenge opens a waiting modal bound to the queue id
	/// instead of an OK dialog.
	/// </summary>
	private void OnFriendChallenged(Dictionary<string,object> notificationData)
	{
		CogWindowController.Instance.CloseWindow(_waitingWindow);
		CogWindowController.Instance.CloseWindow(gameObject);
		if (_enteredWindow != null)
		{
			CogWindowController.Instance.CloseWindow(_enteredWindow);
		}
		if ((bool)notificationData["success"] == true && !FromCurrentGamesMenu)
		{
			//display entered okay
			if (_deckSelectionType == DeckSelectionType.ChallengeTimed)
			{
				// The unboxing cast requires the value to be boxed as long; an int there throws
				// InvalidCastException.
				long gameQueueId = (long)notificationData["gameQueueId"];
				_enteredWindow = CogWindowController.Instance.OpenWindow("Menus/CurrentGames/ChallengeWaitingModal", true, true);
				CogTimedMatchWaitingModalController challengeWaitController = _enteredWindow.GetComponent<CogTimedMatchWaitingModalController>();
				challengeWaitController.GameQueueId = gameQueueId;
			}
			else
			{
				_enteredWindow = CogWindowController.Instance.DisplayOKDialog("Challenge Friend", "A challenge has been sent to your friend.", null, false, false);
			}
		}
	}
	
	/// <summary>
	/// This screen closes only on success. On failure the error text is shown and the screen stays
	/// open, so another hero can be picked.
	/// </summary>
	private void OnChallengeAccepted(Dictionary<string,object> notificationData)
	{
		CogWindowController.Instance.CloseWindow(_waitingWindow);
		if ((bool)notificationData["success"] == true)
		{
			CogWindowController.Instance.CloseWindow(gameObject);
		}
		else
		{
			CogWindowController.Instance.DisplayOKDialog("Matchmaking", (string)notificationData["error"], null, false, false);
		}
	}
	
	private void OnBackButton(CogButton source)
	{
		if (_chatTabWasShowing && CogLobbyChatGUIController.Instance != null)
		{
			CogLobbyChatGUIController.Instance.ShowTab();
		}
		CogWindowController.Instance.CloseWindow(gameObject);
	}
	
	/// <summary>
	/// Set by whoever opens the screen; when true, the challenge-sent confirmation is suppressed.
	/// </summary>
	public bool FromCurrentGamesMenu;
	
	/// <summary>
	/// Removes the listeners added in Start. It restores the chat tab only if it was showing before
	/// and _quitting is not set.
	/// </summary>
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDeckManagerDecksRetrievalFailed",  OnCDSFail);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDragObjectSelected",  OnDragObjectSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogEnteredMatchmakingQueue",  OnEnteredMatchmakingQueue);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogFriendChallenged",  OnFriendChallenged);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogChallengeAccepted",  OnChallengeAccepted);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDeckManagerDecksAvailable",  OnGetDecks);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDeckManagerDeckAvailable",  OnDeckReceived);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived",  OnContentReceived);
		if (CogLobbyChatGUIController.Instance != null && _chatTabWasShowing && !_quitting)
		{
			CogLobbyChatGUIController.Instance.ShowTab();
		}
	}
}
