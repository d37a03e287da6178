using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * Corresponding scene controller to Deck_Management_Screen.prefab
 * Populates the starter deck list, hero collection list, and hero deck list
 * Each item in all of those lists will have drag-and-drop ability. Where one
 * can be dragged and dropped onto another to get a new hero deck depending
 * on which is the hero and which is not
 */
public class CogDeckManagementController : CogCollectionScreenController
{
	public enum MenuModes
	{
		Builder = 1,
		BuilderDetails = 2,
		None = 3
	}
	
	/// <summary>
	/// Lets GetDecks read card lists from either the current or the starter source.
	/// </summary>
	protected delegate List<CogCardInstance> GetDeckDelegate( long id );
	
	//UI Elements
	private Transform builderContent;
	private Transform builderDetailsContent;
	
	public CogButton backButton;
	protected string reselectId;
	
	/// <summary>
	/// Starts at None so the first switch to Builder in Start takes effect.
	/// </summary>
	private MenuModes currentMode = MenuModes.None;
	
	public bool SelectHeroAutomatically = true;
	// keeps track of which deck contents have been acquired
	protected List<long> _retrievedDecks = new List<long>();
	/// <summary>
	/// True until an equip or unequip; set again on a successful save.
	/// </summary>
	private bool _saved = true;
	
	//Help Menu Variables
	private Transform helpPages;
	private Transform cardCountHelp;
	private Transform collectionHelp;
	private Transform filterHelp;
	private Transform heroDeckHelp;
	
	private Transform contentHelpButtons;
	
	private CogButton cardCountHelpButton;
	private CogButton collectionHelpButton;
	private CogButton filterHelpButton;
	private CogButton heroDeckHelpButton;
	private CogButton mainHelpButton;
	private tk2dSprite mainHelpButtonIcon;
	
	private CogButton cardCountCloseButton;
	private CogButton collectionHelpCloseButton;
	private CogButton filterHelpCloseButton;
	private CogButton heroDeckHelpCloseButton;
	
	private Transform limitHelp;

	// Loading Modal
	protected GameObject _loadingModal;
	protected GameObject _loadingDeckContentsLabel;
	
	protected CogCardInstance selectedHero;
	protected long _selectedDeckId;

	protected CogPurchaseDeckButton purchaseDeckButton;
	
	protected CogTextMesh startersLabel;

	public CogDragArea heroes;
	public CogDragArea contents;
	
	public CogDragArea collection;
	public CogDragArea deckArea;

	// cards that can only be in a deck one at time (like Upgrade Mine)
	protected static readonly List<String> CARDS_WITH_SLOT_COUNT_EXCEPTION = new List<String>
	                                                {
		"upgrade_mine"
	};
	
	// Save Deck Modal
	protected GameObject saveDeckModal;
	
	// the list of CogCards waiting on a store purchase
	protected List<CogDraggableObject> tempHoldingDeckCards;
	
	private CogButton _fusionTab;
	private CogButton _crafterTab;
	private string _fusionPath = "Menus/CardFusion/CardFusion";
	private string _crafterPath = "Menus/ComponentCrafting/ComponentCraftingMenu";
	private string _pageToLoad = string.Empty;
	
	private GameObject noneInDeckLabel;
	private GameObject allInDeckLabel;
	private GameObject noneOwnedLabel;
	
	private CogTextMesh totalCardsText;
	private CogTextMesh totalEnhancementsText;
	private CogTextMesh totalSoldiersText;
	private CogTextMesh totalSpellsText;
	private CogTextMesh totalTotemsText;
	private CogTextMesh totalMinesText;
	
	private int totalCards;
	private int totalEnhancements;
	private int totalSoldiers;
	private int totalSpells;
	private int totalTotems;
	private int totalMines;

	//===========================================================================================
	// start
	//-------------------------------------------------------------------------------------------
	/// <summary>
	/// Get all the important local variables and tell the network controller we would like to have decks
	/// </summary>
	protected override void Start()
	{
		base.Start();
		// Closed by OnDecksReceived or OnCDSFail.
		CogWindowController.Instance.ShowLoadingDialog(ref _loadingModal, "Loading... Please Wait...");
		
		// initialize this list to be empty
		tempHoldingDeckCards = new List<CogDraggableObject>();
		
		// get all the transforms we'll need
		builderContent = CogTransform.FindChild("BuilderContent");
		builderDetailsContent = CogTransform.FindChild("BuilderDetailsContent");
		
		// An inspector-assigned back button is kept; otherwise one is looked up under BackButton.
		if ( backButton == null )
		{
			var backBtnObj = CogTransform.FindChild("BackButton");
			// check for old back button below filter nav bar
			backButton = backBtnObj.GetComponent<CogButton>();
			
			// check for new back button at top left
			if( backButton == null ) { backButton = backBtnObj.FindChild("BackBtn").GetComponent<CogButton>(); }
		}
		backButton.ButtonPressedEvent += OnBackButtonPressed;
		
		// starting deck purchase button
		purchaseDeckButton = builderContent.FindChild("PurchaseDeckButton").GetComponent<CogPurchaseDeckButton>();
		purchaseDeckButton.gameObject.SetActive( false );
		
		// label saying, "these are the cards you get with this hero as a starter"
		startersLabel = builderContent.FindChild( "Starters" ).FindChild( "Description" ).FindChild( "Label" ).GetComponent<CogTextMesh>();
		
		// drag area for heroes you own
		heroes = builderContent.FindChild( "Heroes" ).FindChild( "DragArea" ).GetComponent<CogDragArea>();
		
		// drag area for the unowned heroe's cards
		contents = builderContent.FindChild( "Starters" ).FindChild( "DragArea" ).GetComponent<CogDragArea>();
		
		// our hero's collection
		collection = builderDetailsContent.FindChild( "Collection" ).FindChild( "DragArea" ).GetComponent<CogDragArea>();
		
		// the hero's deck
		deckArea = builderDetailsContent.FindChild( "Deck" ).FindChild("DragArea").GetComponent<CogDragArea>();

		
		// the big numbers at top left about deck size
		Transform deckCounters = builderDetailsContent.FindChild("Deck").FindChild("CardCountLabels");
		totalCardsText = deckCounters.FindChild("TotalCards").FindChild("TotalCardsAmount").GetComponent<CogTextMesh>();
		totalEnhancementsText = deckCounters.FindChild("TotalEnhancements").FindChild("TotalEnhancementsAmount").GetComponent<CogTextMesh>();
		totalSoldiersText = deckCounters.FindChild("TotalSoldiers").FindChild("TotalSoldiersAmount").GetComponent<CogTextMesh>();
		totalSpellsText = deckCounters.FindChild("TotalSpells").FindChild("TotalSpellsAmount").GetComponent<CogTextMesh>();
		totalTotemsText = deckCounters.FindChild("TotalTotems").FindChild("TotalTotemsAmount").GetComponent<CogTextMesh>();
		totalMinesText = deckCounters.FindChild("TotalMines").FindChild("TotalMinesAmount").GetComponent<CogTextMesh>();

		
		// labels displaying if there are no cards in the deck drag area or none are available
		noneInDeckLabel = builderDetailsContent.FindChild("NoneInDeckLabel").gameObject;
		allInDeckLabel = builderDetailsContent.FindChild("AllInDeckLabel").gameObject;
		noneOwnedLabel = builderDetailsContent.FindChild("NoneOwnedLabel").gameObject;
		
		
		// help menu. get a bunch of misc transforms:
		helpPages = CogTransform.FindChild("BuilderDetailsContent").FindChild("DMHelp");
		cardCountHelp = helpPages.FindChild("CardCountHelp");
		collectionHelp = helpPages.FindChild("CollectionHelp");
		filterHelp = helpPages.FindChild("FilterHelp");
		heroDeckHelp = helpPages.FindChild("HeroDeckHelp");
		contentHelpButtons = helpPages.FindChild("ContentHelpButtons");
		
		mainHelpButton = CogTransform.FindChild("BuilderDetailsContent").FindChild("HelpButton").GetComponent<CogButton>();
		mainHelpButtonIcon = CogTransform.FindChild("BuilderDetailsContent").FindChild("HelpButton").GetComponent<tk2dSprite>();
		mainHelpButton.ButtonPressedEvent += OnMainHelpButtonPressed;
		
		cardCountHelpButton = contentHelpButtons.FindChild("CardCountHelpButton").GetComponent<CogButton>();
		cardCountHelpButton.ButtonPressedEvent += OnTutorialButtonPressed;
		collectionHelpButton = contentHelpButtons.FindChild("CollectionHelpButton").GetComponent<CogButton>();
		collectionHelpButton.ButtonPressedEvent += OnTutorialButtonPressed;
		filterHelpButton = contentHelpButtons.FindChild("FilterHelpButton").GetComponent<CogButton>();
		filterHelpButton.ButtonPressedEvent += OnTutorialButtonPressed;
		heroDeckHelpButton = contentHelpButtons.FindChild("HeroDeckHelpButton").GetComponent<CogButton>();
		heroDeckHelpButton.ButtonPressedEvent += OnTutorialButtonPressed;
		
		cardCountCloseButton = cardCountHelp.FindChild("CardCountHelpClose").GetComponent<CogButton>();
		cardCountCloseButton.ButtonPressedEvent += OnTutorialButtonPressed;
		collectionHelpCloseButton = collectionHelp.FindChild("CollectionHelpClose").GetComponent<CogButton>();
		collectionHelpCloseButton.ButtonPressedEvent += OnTutorialButtonPressed;
		filterHelpCloseButton = filterHelp.FindChild("FilterHelpClose").GetComponent<CogButton>();
		filterHelpCloseButton.ButtonPressedEvent += OnTutorialButtonPressed;
		heroDeckHelpCloseButton = heroDeckHelp.FindChild("HeroDeckHelpClose").GetComponent<CogButton>();
		heroDeckHelpCloseButton.ButtonPressedEvent += OnTutorialButtonPressed;
		
		// this is for when you're trying to equip too many of a card
		limitHelp = builderDetailsContent.FindChild("LimitHelp");
		CogButton closeLimit = limitHelp.FindChild("Hint").FindChild("HintClose").GetComponent<CogButton>();
		closeLimit.ButtonPressedEvent += OnLimitHelpCloseButtonPressed;

		_fusionTab = CogTransform.FindChild("DeckBuilderTabs/FusionButton").GetComponent<CogButton>();
		_crafterTab = CogTransform.FindChild("DeckBuilderTabs/ComponentsButton").GetComponent<CogButton>();
		
		_fusionTab.ButtonPressedEvent += OnFusionTab;
		_crafterTab.ButtonPressedEvent += OnCrafterTab;
		
		// setup notification responders
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogChecklistUpdated", OnChecklistUpdated );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogDragObjectSelected", OnDragObjectSelected );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogSaveDeckRequest", OnSaveDeckRequest );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogDiscardDeckRequest", OnDiscardDeckRequest );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogCancelDeckChanges", OnCancelDeckChanges );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogDeckManagerDecksAvailable", OnDecksReceived );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogDeckManagerDecksRetrievalFailed", OnCDSFail );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogDeckManagerDeckAvailable", OnDeckReceived );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogDeckManagerStarterDecksAvailable", OnStarterDecksReceived );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogDeckManagerStarterDeckAvailable", OnDeckReceived );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogFactionCollectionAvailable", OnCollectionReceived );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogCoreDataRetrievalFailed", OnCDSFail );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogDeckSaved", OnDeckSaved );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogDragAreaRefreshed", OnDragAreaRefreshed );
		
		// We have to get the Decks first because a deck purchase has the potential of
		// both buying cards and changing the deck. By the time that opeaeration is complete
		// we want to have all the most current heroes. To do that, we request Decks before
		// any other information.
		CogInventoryManager.Instance.RequestStarterDecks();
		
		//We need to hide the chat tab button lets just get his thing
		if (CogLobbyChatGUIController.Instance != null) 
			CogLobbyChatGUIController.Instance.HideTab();
		
		// Runs before any deck data arrives. selectedHero is still null here, so this only shows
		// the builder view and clears _retrievedDecks.
		ChangeToMode(MenuModes.Builder);
	}

	//===========================================================================================
	// OnStarterDecksReceived
	//-------------------------------------------------------------------------------------------
	/// <summary>
	/// Get current heroes by requesting Decks
	/// </summary>
	protected void OnStarterDecksReceived( Dictionary<string , object> notificationData )
	{
		// We have to get the Decks first because a deck purchase has the potential of
		// both buying cards and changing the deck. By the time that opeaeration is complete
		// we want to have all the most current heroes. To do that, we request Decks before
		// any other information.
		CogInventoryManager.Instance.RequestDecks();
	}
	
	//===========================================================================================
	// OnDecksReceived
	//-------------------------------------------------------------------------------------------
	/// <summary>
	/// When we get decks we'll know what heroes are available
	/// </summary>
	protected void OnDecksReceived( Dictionary<string , object> notificationData )
	{
		RefreshBuilderHeroes();
		
		heroes.InvalidateAllChildrenPositions();

		CogWindowController.Instance.CloseLoadingDialog(ref _loadingModal);
	}
	
	//===========================================================================================
	// OnCDSFail
	//-------------------------------------------------------------------------------------------
	/// <summary>
	/// When we fail to get core data, inform user that his connection is fail
	/// </summary>
	protected void OnCDSFail( Dictionary<string , object> notificationData )
	{
		CogWindowController.Instance.CloseLoadingDialog(ref _loadingModal);
		DismissLoadingDeckText();

		GameObject dialog = CogWindowController.Instance.DisplayOKDialog( "Error",
			"An error occurred while trying to retrieve your content. Please try again",
			"Ok", false, false );
		
		// With the CogOkDialog component and the close button destroyed, OK is the one control
		// wired here, and it leads back to the main menu.
		dialog.transform.FindChild("DialogBox").FindChild("OKButton").GetComponent<CogButton>().ButtonPressedEvent += OnDeckFailedOk;
		UnityEngine.Object.Destroy( dialog.GetComponent<CogOkDialog>() );
		UnityEngine.Object.Destroy( dialog.transform.FindChild("DialogBox").FindChild("CloseButton").gameObject );
	}

	private void OnDeckFailedOk( CogButton source )
	{
		// The OK button sits under DialogBox, so parent.parent is the dialog's root object.
		CogWindowController.Instance.CloseWindow( source.transform.parent.parent.gameObject );
		CogWindowController.Instance.OpenWindow( CogWindowController.Menus.MainMenu );
	}

	//===========================================================================================
	// OnDeckReceived
	//-------------------------------------------------------------------------------------------
	/// <summary>
	/// Dumb wrapper for refreshing the content list with the latest deck
	/// </summary>
	protected void OnDeckReceived( Dictionary<string , object> notificationData )
	{
		RefreshBuilderContents();
	}
	
	//===========================================================================================
	// OnCollectionReceived
	//-------------------------------------------------------------------------------------------
	/// <summary>
	/// Triggered by a notification, a Dictionary of <long, string> which will be card id
	/// and instance 
	/// </summary>
	protected void OnCollectionReceived( Dictionary<string, object> notificationData )
	{
		RefreshBuilderDetails();
	}

	//===========================================================================================
	// RefreshBuilderHeroes
	//-------------------------------------------------------------------------------------------
	/// <summary>
	/// This method is in charge of getting the heroes from the CogInventoryManager and dumping
	/// the CogCards on the drag area itself.
	/// </summary>
	protected virtual void RefreshBuilderHeroes()
	{
		heroes.RemoveAllEntries();
		
		CogCardInstance startingHero = selectedHero;
		
		// get a deck to select our first hero - may or may not have instance set yet
		// be sure to include both the currentDecks and the starter decks
		// in order to show the locked deck cards. 
		Dictionary<long, CogDeck> decksToShow = new Dictionary<long, CogDeck>() ;
		// Current decks go in first, so a current deck wins over a starter deck with the same key.
		// Keys are the values compared to selectedHero.ItemData.id elsewhere.
		foreach( KeyValuePair<long, CogDeck> deckObject in CogInventoryManager.Instance.CurrentDecks )
		{
			if( !decksToShow.ContainsKey( deckObject.Key ) )
			{
				decksToShow.Add( deckObject.Key, deckObject.Value );
			}
		}
		
		foreach( KeyValuePair<long, CogDeck> deckObject in CogInventoryManager.Instance.StarterDecks )
		{
			if( !decksToShow.ContainsKey( deckObject.Key ) )
			{
				decksToShow.Add( deckObject.Key, deckObject.Value );
			}
		}
		
		// currentOne can be null - does not matter
		CogDraggableSelectableCard currentOne = null;
		foreach ( KeyValuePair<long, CogDeck> deckObject in decksToShow )
		{
			CogCardInstance heroInstance = CogInventoryManager.Instance.GetHeroInstance( deckObject.Value.heroId );
			CogSoldierData soldierData = CogDataManager.GetUnitData( deckObject.Value.heroId ) as CogSoldierData;

			GameObject card = AddHeroCard( heroes, soldierData, heroInstance );

			// The faction of the first hero listed becomes the deck faction only while none is set
			// yet.
			if( CogCommonController.selectedDeckFaction == CogConstants.Faction.None )
			{
				CogCommonController.selectedDeckFaction = soldierData.Faction;
			}

			// reselectId is the CardID saved by HeroPurchasedHandler. It is cleared on the first
			// match, so only that hero takes over the selection after the decks reload.
			if ( heroInstance.CardID == reselectId && reselectId != null  )
			{
				startingHero = heroInstance;
				reselectId = null;
			}
			
			// Compares references through the object casts, so only the very instance held in
			// startingHero matches, whatever equality CogCardInstance defines.
			if ((object)heroInstance == (object)startingHero )
			{
				if( card != null )
				{
					currentOne = card.GetComponent<CogDraggableSelectableCard>();
				}
			}
			else if ( startingHero == null && SelectHeroAutomatically )
			{
				// With nothing preselected, the first hero in enumeration order becomes
				// startingHero, and later cards are compared against it.
				startingHero = heroInstance;
			}
		}
		
		if ( startingHero != null )
		{
			SelectHero( startingHero );
		}

		if ( currentOne != null )
		{
			// only select visually, no heronotification
			currentOne.SelectThis( false, false );
		}

		heroes.InvalidateAllChildrenPositions();
	}
	
	/// <summary>
	/// Starter decks whose key is absent from CurrentDecks.
	/// </summary>
	protected Dictionary<long, CogDeck> GetUnownedStarterDecks()
	{
		Dictionary<long, CogDeck> allDecks = CogInventoryManager.Instance.StarterDecks;
		Dictionary<long, CogDeck> decks = new Dictionary<long, CogDeck>();
		foreach( KeyValuePair<long, CogDeck> starterDeck in allDecks )
		{
			if( !CogInventoryManager.Instance.CurrentDecks.ContainsKey( starterDeck.Key ) )
			{
				decks[starterDeck.Key] = starterDeck.Value;
			}
		}
		return decks;
	}

	//===========================================================================================
	// RefreshBuilderContents
	//-------------------------------------------------------------------------------------------
	/// <summary>
	/// Populates cards into the starter deck drag area.
	/// </summary>
	protected void RefreshBuilderContents()
	{
		contents.RemoveAllEntries();
		DismissLoadingDeckText();
		
		// contents was just emptied, so every deck group is rebuilt here.
		GetDecks();
		
		// We manually call this here, because we aren't seting the variable "selectedHero"
		// to anything different but we are displaying a different deck. Without this call
		// we only see one hero and his/her cards.
		SelectHero( selectedHero );

		heroes.InvalidateAllChildrenPositions();
	}
	
	protected virtual void GetDecks()
	{
		GetDecks( CogInventoryManager.Instance.CurrentDecks, CogInventoryManager.Instance.GetCurrentDeckForHero );
		// Only starter decks the player doesn't own, so an owned hero is not listed twice.
		GetDecks( GetUnownedStarterDecks(), CogInventoryManager.Instance.GetStarterDeckForHero );
	}
	
	protected void GetDecks( Dictionary<long, CogDeck> decks, GetDeckDelegate getDeckDelegate )
	{
		foreach ( KeyValuePair<long, CogDeck> deckObject in decks )
		{
			// Decks without card lists are not marked as retrieved, so selecting their hero later
			// requests them again.
			if( deckObject.Value.deckCards == null )
			{
				// we can get responses for decks that we are not looking for
				// so just skip this one.
				continue;
			}
			
			// Make sure we don't show this again for this Unit
			if ( !_retrievedDecks.Contains( deckObject.Value.deckId ) )
			{
				_retrievedDecks.Add( deckObject.Value.deckId );
			}
			
			
			// Do starter deck inventory
			List<CogCardInstance> heroDeck = getDeckDelegate( deckObject.Value.heroId );
			foreach( CogCardInstance instance in heroDeck )
			{
				// Hero cards, and instances without CardData, are left out of the contents area.
				if( instance.CardData != null && instance.CardData.CardType != CogConstants.CardType.Hero )
				{	
					AddBuilderCard( contents, instance.CardData, instance, deckObject.Key );
				}
			}
			
			contents.Sort( true, "hero#" + deckObject.Key );
			
			// With no hero selected every group stays enabled.
			if( selectedHero != null && deckObject.Key != selectedHero.ItemData.id )
			{
				// don't display any other unselected decks
				contents.SetGroupEnabled( "hero#" + deckObject.Key , false, true );
			}
		}
	}
	
	private void RefreshBuilderDetails()
	{
		deckArea.RemoveAllEntries();
		
		if ( selectedHero == null )
		{
			return;
		}
		
		// Create two decks, one (owned) is the current deck, the other is total possible deck.
		List<CogCardInstance> currentDeck = CogInventoryManager.Instance.GetCurrentDeckForHero( selectedHero );
		List<CogCardInstance> owned = CogInventoryManager.Instance.GetOwnedCardsForHero( selectedHero );
		
		// Get only the cards you own which are not part of the current deck
		foreach ( CogCardInstance ownedCard in currentDeck )
		{
			// Removes at most one owned entry for each card in the deck. With two owned copies and
			// one in the deck, one copy stays in the collection.
			if ( owned.Contains(ownedCard) )
			{
				owned.Remove(ownedCard);
			}
		}
		
		SetResourceFilterTabsStatus();
		
		// we have to do this before it's actually added, unfortunately
		foreach ( CogCardInstance card in currentDeck )
		{
			AddDeckCard( card, Vector3.zero, false );
		}
		
		CollectionArea.RefreshCollection(owned, false);
		
		// The counters are fields that only add up, so they must be zeroed before the deck is
		// counted again or totals would double.
		RefreshDeckTracker();
		PopulateDeckTracker(currentDeck);
		
		UpdateDragAreaEmptyLabels();
		deckArea.Sort( true, "none" );
		
		CogWindowController.Instance.CloseLoadingDialog(ref _loadingModal);
	}
	
	private void RefreshDeckTracker()
	{
		totalCards = 0;
		totalEnhancements = 0;
		totalSoldiers = 0;
		totalSpells = 0;
		totalTotems = 0;
		totalMines = 0;
	}
	
	private void PopulateDeckTracker(List<CogCardInstance> cards)
	{
		foreach(CogCardInstance card in cards)
		{
			// Types not listed, heroes among them, count only toward totalCards.
			switch(card.CardData.CardType)
			{
			case CogConstants.CardType.Spell:
				totalSpells++;
				break;
			case CogConstants.CardType.Enhancement:
				totalEnhancements++;
				break;
			case CogConstants.CardType.Soldier:
				totalSoldiers++;
				break;
			case CogConstants.CardType.Totem:
				totalTotems++;
				break;
			case CogConstants.CardType.Mine:
				totalMines++;
				break;
			default:
				break;
			}
			totalCards++;
		}
		
		UpdateDeckTrackerLabels();
	}
	
	private void UpdateDeckTrackerLabels()
	{
		totalCardsText.SetPreParsedText(totalCards.ToString());
		totalEnhancementsText.SetPreParsedText(totalEnhancements.ToString());
		totalSoldiersText.SetPreParsedText(totalSoldiers.ToString());
		totalSpellsText.SetPreParsedText(totalSpells.ToString());
		totalTotemsText.SetPreParsedText(totalTotems.ToString());
		totalMinesText.SetPreParsedText(totalMines.ToString());
	}
	
	private void UpdateDeckTracker(CogCardInstance card, bool addingCard)
	{
		// +1 when adding, -1 when removing. Unequipping a soldier at 12 soldiers and 30 cards
		// gives 11 and 29. There is no floor at zero.
		int cardReduction = addingCard ? 1 : -1;
		
		switch(card.CardData.CardType)
		{
		case CogConstants.CardType.Spell:
			totalSpells += cardReduction;
			break;
		case CogConstants.CardType.Enhancement:
			totalEnhancements += cardReduction;
			break;
		case CogConstants.CardType.Soldier:
			totalSoldiers += cardReduction;
			break;
		case CogConstants.CardType.Totem:
			totalTotems += cardReduction;
			break;
		case CogConstants.CardType.Mine:
			totalMines += cardReduction;
			break;
		default:
			break;
		}
		
		totalCards += cardReduction;

		UpdateDeckTrackerLabels();
	}
	
	private void UpdateDragAreaEmptyLabels()
	{
		// With both areas empty, noneInDeckLabel and noneOwnedLabel both show; allInDeckLabel
		// needs an empty collection and a non-empty deck.
		noneInDeckLabel.SetActive(deckArea.GetObjectsForActiveGroup().Count == 0);
		allInDeckLabel.SetActive(collection.GetObjectsForActiveGroup().Count == 0 && deckArea.GetObjectsForActiveGroup().Count != 0);
		noneOwnedLabel.SetActive(collection.GetObjectsForActiveGroup().Count == 0 && deckArea.GetObjectsForActiveGroup().Count == 0);
	}
	
	private void ResetDeckManagerHelp()
	{
		cardCountHelp.gameObject.SetActive(false);
		collectionHelp.gameObject.SetActive(false);
		filterHelp.gameObject.SetActive(false);
		heroDeckHelp.gameObject.SetActive(false);
		contentHelpButtons.gameObject.SetActive(false);
		
		mainHelpButtonIcon.spriteId = mainHelpButtonIcon.GetSpriteIdByName("help_btn");
	}
	
	private void OnBackButtonPressed(CogButton source)
	{
		ResetDeckManagerHelp();
		
		if(currentMode == MenuModes.BuilderDetails) 
		{
			ExitBuilderDetails();
		} 
		else 
		{
			CogWindowController.Instance.OpenPreviousMenu();
		}
	}

	//===========================================================================================
	// ChangeToMode
	//-------------------------------------------------------------------------------------------
	/// <summary>
	/// Change between builder and builderDetails view. This is the equivalent of going between
	/// the heroes view and the starting deck view. Along the way gotta clean up some lists
	/// </summary>
	public void ChangeToMode( MenuModes newMode )
	{
		// currentMode starts at None, so the first ChangeToMode(Builder) from Start is not
		// skipped. Asking for the mode already shown does nothing.
		if ( newMode == currentMode )
		{
			return;
		}
		
		DismissLoadingDeckText();
		
		// Both views are hidden first and the switch shows one; any other mode leaves both hidden.
		builderContent.gameObject.SetActive( false );
		builderDetailsContent.gameObject.SetActive( false );
		
		switch ( newMode )
		{
		case MenuModes.Builder:
			builderContent.gameObject.SetActive( true );
			// Clearing this makes the next hero selection request its deck from the server again.
			_retrievedDecks.Clear();
			
			if ( selectedHero != null )
			{
				// The group is removed and selectedHero is nulled so SelectHero treats the hero as
				// new. With _retrievedDecks just cleared, its deck is requested again and the
				// other groups are hidden.
				contents.RemoveGroup( "hero#" + selectedHero.CardData.id );
				CogCardInstance toSelect = selectedHero;
				selectedHero = null;
				
				// reselect to force the hiding of the other groups
				SelectHero( toSelect );
			}
			break;
			
		case MenuModes.BuilderDetails:
			CogWindowController.Instance.ShowLoadingDialog(ref _loadingModal, "Loading... Please Wait...");
			// we'll need a new temporary list!
			tempHoldingDeckCards = new List<CogDraggableObject>();
			
			CogDragArea heroCardDragArea = builderDetailsContent.transform.FindChild("HeroCard").FindChild("DragArea").GetComponent<CogDragArea>();
			heroCardDragArea.RemoveAllEntries();
			
			// The hero card takes the x and y of the builder's Heroes drag area and keeps the
			// details area's own z.
			Vector2 dragAreaPosition = CogUtil.Vector2From3(builderContent.transform.FindChild("Heroes").FindChild("DragArea").GetComponent<CogScaleTransformBehavior>().GetTransformPosition());
			Vector3 newPosition = new Vector3(dragAreaPosition.x, dragAreaPosition.y, heroCardDragArea.scaleBehavior.GetTransformPosition().z);
			
			// BuilderDetails requires a selected hero; a null selectedHero throws here.
			CogDeckMenuUtil.BuildCardAtPosition<CogDraggableCard>(this, this.selectedHero.CardData, selectedHero, CogDragArea.DEFAULT_GROUP, heroCardDragArea, newPosition);
			
			builderDetailsContent.gameObject.SetActive( true );
			// The loading dialog shown above stays up until RefreshBuilderDetails or OnCDSFail
			// closes it.
			CogInventoryManager.Instance.RequestInventory(selectedHero);
			break;
		}

		currentMode = newMode;
	}
	
	private void OnMainHelpButtonPressed(CogButton source)
	{
		if(contentHelpButtons.gameObject.activeSelf) 
		{
			contentHelpButtons.gameObject.SetActive(false);
			mainHelpButtonIcon.spriteId = mainHelpButtonIcon.GetSpriteIdByName("help_btn");
		} 
		else 
		{
			contentHelpButtons.gameObject.SetActive(true);
			mainHelpButtonIcon.spriteId = mainHelpButtonIcon.GetSpriteIdByName("help_close_btn");
		}
	}
	
	private void OnTutorialButtonPressed(CogButton source)
	{
		// The button is told apart by the first whitespace-separated token of ToString(), which
		// for a Unity component is its GameObject name. Renaming a help object, or giving it a
		// name with a space, stops it from matching any case.
		string[] splitSource = source.ToString().Split();
		string buttonName = splitSource[0];

		switch(buttonName)
		{
		// The open and close buttons of each page both toggle, so a close press only hides a page
		// that is showing.
		case "CardCountHelpButton":
			cardCountHelp.gameObject.SetActive(!cardCountHelp.gameObject.activeSelf);
			break;
		case "CardCountHelpClose":
			cardCountHelp.gameObject.SetActive(!cardCountHelp.gameObject.activeSelf);
			break;
		case "CollectionHelpButton":
			collectionHelp.gameObject.SetActive(!collectionHelp.gameObject.activeSelf);
			break;
		case "CollectionHelpClose":
			collectionHelp.gameObject.SetActive(!collectionHelp.gameObject.activeSelf);
			break;
		case "FilterHelpButton":
			filterHelp.gameObject.SetActive(!filterHelp.gameObject.activeSelf);
			break;
		case "FilterHelpClose":
			filterHelp.gameObject.SetActive(!filterHelp.gameObject.activeSelf);
			break;
		case "HeroDeckHelpButton":
			heroDeckHelp.gameObject.SetActive(!heroDeckHelp.gameObject.activeSelf);
			break;
		case "HeroDeckHelpClose":
			heroDeckHelp.gameObject.SetActive(!heroDeckHelp.gameObject.activeSelf);
			break;
		default:
			break;
		}
	}
	
	private void EnableDisableDragAreas()
	{
		// Toggles, so two calls bring back the original state.
		deckArea.enabled = !deckArea.enabled;
		collection.enabled = !collection.enabled;
	}

	private void OnLimitHelpCloseButtonPressed( CogButton source )
	{
		limitHelp.gameObject.SetActive ( false );
	}

	//===========================================================================================
	// OnDestroy
	//-------------------------------------------------------------------------------------------
	/// <summary>
	/// Remove notification responders
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Cleanup errors are caught and logged so the listener removal below still runs.
		try
		{
			DismissLoadingDeckText();
			if(_loadingModal != null)
				CogWindowController.Instance.CloseLoadingDialog(ref _loadingModal);
		}
		catch( Exception e) 
		{
			Debug.LogError("Error while destroying deck management controller: " + e.Message);
		}
		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogDragObjectSelected", OnDragObjectSelected );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogSaveDeckRequest", OnSaveDeckRequest );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogDiscardDeckRequest", OnDiscardDeckRequest );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogCancelDeckChanges", OnCancelDeckChanges );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogDeckManagerDecksAvailable", OnDecksReceived );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogDeckManagerDecksRetrievalFailed", OnCDSFail );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogDeckManagerDeckAvailable", OnDeckReceived );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogDeckManagerStarterDecksAvailable", OnStarterDecksReceived );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogDeckManagerStarterDeckAvailable", OnDeckReceived );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogFactionCollectionAvailable", OnCollectionReceived );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogCoreDataRetrievalFailed", OnCDSFail );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogDeckSaved", OnDeckSaved );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogDragAreaRefreshed", OnDragAreaRefreshed );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogPurchaseWebsiteOpened", OnPurchaseWebsiteOpened );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogChecklistUpdated", OnChecklistUpdated );
	}
	
	protected virtual GameObject AddHeroCard( CogDragArea dragArea, CogCardData data, CogCardInstance cardInstance )
	{
		GameObject hero = CogDeckMenuUtil.BuildCard<CogDraggableSelectableHeroCard>(this, data, cardInstance, CogDragArea.DEFAULT_GROUP, dragArea, true);
		// Unowned heroes are dimmed with a black overlay at 0.6 alpha.
		bool owned = CogChecklistController.Instance.IsCardOwned( cardInstance.CardData.id );
		if( !owned )
		{
			hero.transform.FindChild( "CardContent" ).FindChild( "BlackFade" ).GetComponent<tk2dBaseSprite>().color = new Color( 0f, 0f, 0f, 0.6f );
		}
		hero.GetComponent<CogDraggableSelectableHeroCard>().ShowOwnedFirst( owned );
		dragArea.Sort( true, "none" );
		return hero;
	}
	
	// deckarea adds stacked cards, so don't use this to put stacked cards, or the dragarea won't be happy
	// should be used to populate initial deck, as well as starter deck
	protected void AddBuilderCard( CogDragArea dragArea, CogCardData data, CogCardInstance cardInstance, long heroName )
	{
		CogDeckMenuUtil.BuildCard<CogDraggableCard>(this, data, cardInstance, "hero#" + heroName, dragArea, true);
	}
	
	protected virtual void OnDragObjectSelected( Dictionary<string, object> notificationData )
	{
		// Only hero cards change the selection; other dragged selections are ignored here.
		if ( !notificationData.ContainsKey( "cardInstance" ) )
		{
			return;
		}
		
		CogCardInstance cardInstance = (CogCardInstance)notificationData["cardInstance"];
		
		// A non-null instance must have CardData for the type check.
		if ( cardInstance == null || cardInstance.CardData.CardType != CogConstants.CardType.Hero )
		{
			return;
		}
		
		SelectHero( cardInstance );
	}
	
	// This is called when a hero is selected, on both tabs
	protected void SelectHero( CogCardInstance selected )
	{
		if ( selected == null )
		{
			// don't accidentally clear our hero
			return;
		}
		
		bool selectingNewHero = false;
		// for pretty filter select
		if ( selectedHero != selected )
		{
			selectingNewHero = true;
			// select the deck full of its cards we want to modify
			if ( CogChecklistController.Instance.IsCardOwned( selected.CardData.id ) )
			{
				GetOwnedDeck(selected);
			}
			else
			{
				GetUnownedDeck(selected);
			}
		}
		
		SetHeroOnPurchaseDeckButton( selected );
		
		// just empty Objects if they're not already
		// get rid of the previous hero's card collection
		if ( selectedHero != null )
		{
			contents.SetGroupEnabled( "hero#" + selectedHero.CardData.id , false, true );
		}
		// raise this one back up
		contents.SetGroupEnabled( "hero#" + selected.CardData.id , true, true );
		
		selectedHero = selected;
		// unselect last one
		CogNotificationController.Instance.SendNotification( "SELECT_DRAGGABLE_CARD_INSTANCE", "instance", selected );
		
		// set an id and faction for the deck that is currently selected
		// DOES NOT get called when you add or remove a card to deck from deck manager, use events instead. 
		foreach ( KeyValuePair<long, CogDeck> deckObject in CogInventoryManager.Instance.CurrentDecks )
		{
			CogUnitData unitData = CogDataManager.GetUnitData( deckObject.Value.heroId );
			CogCardInstance heroInstance = CogInventoryManager.Instance.GetHeroInstance( unitData.id );
			if ( selectedHero.CardID == heroInstance.CardData.CardID )
			{
				_selectedDeckId = deckObject.Value.deckId;
				CogCommonController.selectedDeckFaction = unitData.Faction;
			}
		}
		
		if ( selectingNewHero )
		{
			// Set Deck doesn't do any dropdown sync up, so just doing it here seems sufficient.
			UpdateFilter( CogCommonController.selectedDeckFaction );
		}
	}
	
	protected virtual void SetHeroOnPurchaseDeckButton( CogCardInstance heroInstance )
	{
		purchaseDeckButton.SetHero( heroInstance, HeroPurchasedHandler, true );
	}
	
	protected virtual void OnChecklistUpdated(Dictionary<string, object> notificationData)
	{
		// A checklist update can change ownership, so decks are fetched again; OnDecksReceived
		// then rebuilds the hero list.
		purchaseDeckButton.Refresh();
		CogInventoryManager.Instance.RequestDecks();
		
	}	

	//===========================================================================================
	// HeroPurchasedHandler
	//-------------------------------------------------------------------------------------------
	/// <summary>
	/// Handle the purchase of a new starter deck through the CogPurchaseDeckButton.
	/// In reality, this is where we will make the request accordingly to the above method.
	/// </summary>
	// the checklist is sending over a notification at this point, but we'll worry about doing this less superfluously later
	protected void HeroPurchasedHandler( CogFulfillmentPack purchasedPack )
	{
		// window shoppers beware...
		reselectId = selectedHero.CardID;
		selectedHero = null;
		
		CogChecklistController.Refresh();
		// This dialog is closed by OnDecksReceived, reached through the checklist update and
		// RequestDecks.
		CogWindowController.Instance.ShowLoadingDialog(ref _loadingModal, "Loading... Please Wait...");
	}

	protected virtual void GetOwnedDeck(CogCardInstance selected)
	{
		GetCurrentDeck(selected);
	}
	
	protected virtual void GetUnownedDeck(CogCardInstance selected)
	{
		GetStarterDeck(selected);
	}
	
	//===========================================================================================
	// GetCurrentDeck
	//-------------------------------------------------------------------------------------------
	/// <summary>
	/// Acquires the deck for the selected hero. We can only get a deck from the server just as
	/// fast as the server can respond so I have made a function to do it all at once.
	/// </summary>
	protected void GetCurrentDeck( CogCardInstance selected )
	{
		Debug.Log( "Selecting owned hero #" + selected.ItemData.id );
		// This hero's deck hasn't been loaded
		if ( !_retrievedDecks.Contains( CogInventoryManager.Instance.CurrentDecks[selected.ItemData.id].deckId ) )
		{
			Debug.Log( "Loading current deck for hero #" + selected.ItemData.id );
			contents.RemoveAllEntries();
			
			ShowLoadingDeckText();
			CogInventoryManager.Instance.RequestDeck( selected );
		}
		
		startersLabel.SetText("deck.HeroContains", LocalizationSettings.LanguageFiles.Menus);
	}
	
	protected void GetStarterDeck( CogCardInstance selected )
	{
		Debug.Log( "Selecting UN owned hero #" + selected.ItemData.id );
		if ( !_retrievedDecks.Contains( CogInventoryManager.Instance.StarterDecks[selected.ItemData.id].deckId ) )
		{
			Debug.Log ( "Loading starter deck for hero #" + selected.ItemData.id );
			contents.RemoveAllEntries();
			ShowLoadingDeckText ();
			CogInventoryManager.Instance.RequestStarterDeck( selected );
		}
		
		// The count in the label comes from the store's deck for this hero, which must not be
		// null.
		CogDeck deck = CogStoreController.Instance.GetDeckForHero( selected.CardData.id );
		startersLabel.SetText("deck.HeroStarter", LocalizationSettings.LanguageFiles.Menus, deck.deckCards.Count);
	}

	private void SetResourceFilterTabsStatus()
	{
		// CardData must be a CogUnitData. A resource filter is enabled only when the hero starts
		// with at least one mine of that type; StartingEmeraldMines of 0 disables Emerald.
		CogUnitData currentHeroData = (CogUnitData)selectedHero.CardData;
		CollectionArea.SetResourceFilterEnabled( CogConstants.ResourceType.Gold, (currentHeroData.StartingGoldMines > 0) );
		CollectionArea.SetResourceFilterEnabled( CogConstants.ResourceType.Emerald, (currentHeroData.StartingEmeraldMines > 0) );
		CollectionArea.SetResourceFilterEnabled( CogConstants.ResourceType.Amethyst, (currentHeroData.StartingAmethystMines > 0) );
	}
	
	/// <summary>
	/// Creates a new card from the instance passed in, if it is visible
	/// and if not, places an invisible one of the same data in the drag
	/// area to not cause problems with ordering.
	/// </summary>
	/// <param name="instance"></param>
	protected void AddDeckCard( CogCardInstance instance, Vector3 position, bool slideToLocation )
	{
		// Cards hidden by the collection filter are still built, but inactive, kept in
		// tempHoldingDeckCards and taken out of the default group's list. They take no place in
		// the layout, yet CanEquipCard and the save count them through tempHoldingDeckCards, so
		// filtering never drops them from the deck.
		bool visible = CollectionArea.IsCardVisible( instance.CardData );
		if ( visible )
		{
			CogDeckMenuUtil.AddStackedCardToDragArea( instance, this, deckArea, position, slideToLocation, true, true );
		}
		else
		{
			GameObject card = CogDeckMenuUtil.BuildCard<CogDeckBuilderDetailsCard>(this, instance.CardData, instance, CogDragArea.DEFAULT_GROUP, deckArea, true);
			CogDeckBuilderDetailsCard droppedCard = card.GetComponent<CogDeckBuilderDetailsCard>();
			droppedCard.equipped = true;
			droppedCard.InitStack();
			card.gameObject.SetActive( false );
			tempHoldingDeckCards.Add( droppedCard );
			
			deckArea.GetObjectsForGroup(CogDragArea.DEFAULT_GROUP).Remove( droppedCard );
		}
	}
	
	private void RemoveDeckCard( CogDeckBuilderDetailsCard entry, CogCardInstance instance )
	{
		foreach ( CogDeckBuilderDetailsCard cardEntry in deckArea.GetObjectsForGroup(CogDragArea.DEFAULT_GROUP) )
		{
			cardEntry.RemoveFromStack( instance );
		}
		// RemoveFromStack is offered to every deck entry; the dragged entry leaves the area only
		// once its stack count reaches zero.
		if ( entry.amountInStack <= 0 )
		{
			deckArea.RemoveEntry( entry, true );
		}
	}
	
	private bool CanEquipCard( string cardID )
	{
		bool deckLimit = true;
		// Limit of two copies, counted over both the visible deck area and the held hidden cards.
		// With two copies already in, a third is refused and the limit hint is shown. Ids in
		// CARDS_WITH_SLOT_COUNT_EXCEPTION skip this check here.
		if ( GetNumberOfCardInDragArea( deckArea, tempHoldingDeckCards, cardID ) >= 2 && !CARDS_WITH_SLOT_COUNT_EXCEPTION.Contains(cardID))
		{
			deckLimit = false; 
		}
		return deckLimit;
	}
	
	public override bool EquipCard( Dictionary<string, object> notificationData )
	{
		// The notification must carry "cardData", "dragEntry" and "position"; a missing key throws
		// KeyNotFoundException.
		CogCardInstance cardInstance = (CogCardInstance)notificationData["cardData"];
		CogDeckBuilderDetailsCard card = (CogDeckBuilderDetailsCard)notificationData["dragEntry"];
		Vector3 position = (Vector3)notificationData["position"];

		// Refusing before RemoveCollectionCard leaves the collection and the deck unchanged.
		if( !CanEquipCard( cardInstance.CardID ) )
		{
			limitHelp.gameObject.SetActive( true );
			return false;
		}
		
		// remove the card from the collection drag area
		// deletes the card
		CollectionArea.RemoveCollectionCard( card, cardInstance );
		
		// add it into deckArea
		AddDeckCard( cardInstance, position, true );
		
		// Update the DeckTracker labels
		UpdateDeckTracker(cardInstance, true);
		
		// update accessory assets
		UpdateDragAreaEmptyLabels();
		
		deckArea.Sort( false, "none" );
		
		// An unsaved change makes ExitBuilderDetails show the save modal instead of leaving.
		_saved = false;
		
		return true;
	}
	
	public override bool UnequipCard( Dictionary<string, object> notificationData )
	{
		// first remove it from the hero's card drag area
		// then instantiate a new one, with all the same data, to the collection
		
		
		CogCardInstance cardInstance = (CogCardInstance)notificationData["cardData"];
		CogDeckBuilderDetailsCard card = (CogDeckBuilderDetailsCard)notificationData["dragEntry"];
		Vector3 position = (Vector3)notificationData["position"];
		
		RemoveDeckCard( card, cardInstance );
		
		CollectionArea.AddCollectionCard( cardInstance, position, true, false , false);
		
		// Update the DeckTracker labels
		UpdateDeckTracker(cardInstance, false);
		
		// update accessory assets
		UpdateDragAreaEmptyLabels();
		
		CollectionArea.Sort();
		
		_saved = false;
		
		return true;
	}
	
	private void ExitBuilderDetails()
	{
		// With no unsaved changes the details view is left straight away.
		if ( _saved )
		{
			ChangeToMode ( MenuModes.Builder ) ;
			return;
		}
		if ( saveDeckModal == null )
		{
			// The modal is created once and reused until ClearSaveModal destroys it.
			saveDeckModal = (GameObject) UnityEngine.Object.Instantiate( CogAssetController.LoadResource( "Menus/DeckManagement/SaveDeckDetailsModal" ) ) ;
		}
		GameObject savingBlocker = saveDeckModal.transform.FindChild( "Blocker" ).FindChild( "Saving" ).gameObject;
		GameObject saveAllowedBlocker = saveDeckModal.transform.FindChild( "Blocker" ).FindChild( "SaveAllowed" ).gameObject;
		GameObject saveNotAllowedBlocker = saveDeckModal.transform.FindChild( "Blocker" ).FindChild( "SaveNotAllowed" ).gameObject;
		savingBlocker.SetActive( false );
		// With at least MINIMUM_CARDS_IN_DECK cards the SaveAllowed blocker stays visible; with
		// fewer, SaveNotAllowed does.
		if ( GetCardsInDragArea( deckArea, tempHoldingDeckCards ).Count >= CogInventoryManager.MINIMUM_CARDS_IN_DECK )
		{
			saveNotAllowedBlocker.SetActive( false );
		}
		else
		{
			saveAllowedBlocker.SetActive( false );
		}
	}
	
	private void OnSaveDeckRequest ( Dictionary<string, object> notificationData )
	{
		// if the number of cards is too few, put up a little "you can't really save yet" dialog
		if ( GetCardsInDragArea( deckArea, tempHoldingDeckCards ).Count < CogInventoryManager.MINIMUM_CARDS_IN_DECK )
		{
			CogWindowController.Instance.DisplayOKDialog( "Need more cards", "Your deck must contain at least " + CogInventoryManager.MINIMUM_CARDS_IN_DECK + " cards", "OK", false, false );
		}
		else // startin' the save process here! :D
		{
			List<CogCardInstance> cards = GetCardsInDragArea( deckArea, tempHoldingDeckCards );
			
			// iterate through the cards to determine their instance
			List<long> inventoryIds = new List<long>();
			List<long> itemIds = new List<long>();
			
			// for log ease
			string inventoryIdString = string.Empty;
			string itemIdString = string.Empty;
			
			foreach ( CogCardInstance card in cards )
			{
				// A negative CardInstanceID marks a card with no inventory instance, which is sent
				// by its item id. Every other id, zero included, is sent as an inventory id.
				if ( card.CardInstanceID < 0 )
				{
					itemIds.Add( card.CardData.id );
					itemIdString += card.CardData.id + " ";
				}
				else
				{
					inventoryIds.Add( card.CardInstanceID );
					inventoryIdString += card.CardInstanceID + " ";
				}
			}
			
			Debug.Log("Saving deck #" + _selectedDeckId + ". Instances: " + inventoryIdString + ". ItemIDs: " + itemIdString + ".");
			
			CogNetwork.DeckService.SaveDeckRequest saveRequest = new CogNetwork.DeckService.SaveDeckRequest();
			saveRequest.deckId = _selectedDeckId;
			saveRequest.itemIds = itemIds;
			saveRequest.inventoryIds = inventoryIds;
			CogNetwork.CogNetworkController.Instance.Send( saveRequest );
			
			if ( saveDeckModal == null )
			{
				saveDeckModal = (GameObject)UnityEngine.Object.Instantiate( CogAssetController.LoadResource( "Menus/DeckManagement/SaveDeckDetailsModal" ) );
			}
			
			GameObject savingBlocker = saveDeckModal.transform.FindChild( "Blocker" ).FindChild( "Saving" ).gameObject;
			GameObject saveAllowedBlocker = saveDeckModal.transform.FindChild( "Blocker" ).FindChild( "SaveAllowed" ).gameObject;
			GameObject saveNotAllowedBlocker = saveDeckModal.transform.FindChild( "Blocker" ).FindChild( "SaveNotAllowed" ).gameObject;
			
			saveAllowedBlocker.SetActive( false );
			saveNotAllowedBlocker.SetActive( false );
			savingBlocker.SetActive( true );
		}

	}
	
	private void OnDeckSaved( Dictionary<string, object> notificationData )
	{
		// Relies on saveDeckModal having been created in OnSaveDeckRequest and on the "success"
		// key being present.
		if ( (bool)notificationData["success"] )
		{
			saveDeckModal.transform.FindChild( "Blocker" ).FindChild( "SavingSuccessful" ).gameObject.SetActive( true );
			saveDeckModal.transform.FindChild( "Blocker" ).FindChild( "Saving" ).gameObject.SetActive( false );
			_saved = true;
		}
		else // display the lovely error
		{
			string errorCode = "UnknownError";
			// "error" is preferred over "status"; with neither set, "UnknownError" is shown.
			if ( notificationData.ContainsKey( "error" ) && notificationData["error"] != null )
			{
				errorCode = (string)notificationData["error"];
			}
			else if ( notificationData.ContainsKey( "status" ) && notificationData["status"] != null )
			{
				errorCode = (string)notificationData["status"];
			}
			CogWindowController.Instance.DisplayOKDialog( "Error", errorCode, null, false, false );
			ClearSaveModal();
		}
	}
	
	private void OnDiscardDeckRequest( Dictionary<string, object> notificationData )
	{
		ClearSaveModal();
		// if there is a page we're trying to load (from the faction tab selection method)
		// then load it; otherwise, just show builder mode
		if( !string.IsNullOrEmpty( _pageToLoad ) )
		{
			OpenPage( _pageToLoad );
		}
		else 
		{
			ChangeToMode( MenuModes.Builder );
		}
	}
	
	private void ClearSaveModal()
	{
		if ( saveDeckModal != null )
		{
			UnityEngine.Object.Destroy( saveDeckModal );
			saveDeckModal = null;
		}
	}
	
	private void OnCancelDeckChanges ( Dictionary<string, object> notificationData )
	{
		ClearSaveModal();
		_pageToLoad = string.Empty;
	}
	
	private void OnDragAreaRefreshed( Dictionary<string, object> notificationData )
	{
		CogDragArea refreshedDragArea = (CogDragArea)notificationData["dragArea"];
		// When another area refreshes, deckArea is refreshed against the held hidden cards; a
		// refresh of deckArea itself skips this.
		if( refreshedDragArea != deckArea )
		{
			CollectionArea.RefreshDragAreaByType( deckArea, tempHoldingDeckCards );
		}
		
		deckArea.InvalidateAllChildrenPositions();
		collection.InvalidateAllChildrenPositions();
		UpdateDragAreaEmptyLabels();
	}
	
	protected void ShowLoadingDeckText()
	{
		// The previous label is destroyed first so only one exists at a time.
		if ( _loadingDeckContentsLabel != null )
		{
			CogUtil.Destroy( _loadingDeckContentsLabel );
		}
		_loadingDeckContentsLabel =  (GameObject) UnityEngine.Object.Instantiate( CogAssetController.LoadResource( "Menus/DeckManagement/LoadingDeck" ) ) ;
	}
	
	protected void DismissLoadingDeckText()
	{
		if ( _loadingDeckContentsLabel != null )
		{
			CogUtil.Destroy( _loadingDeckContentsLabel );
		}
	}

	private void OnCrafterTab( CogButton source )
	{
		// if we're in "deck builder" (and not hero selection mode), or we don't need to save
		// then go to the faction tab
		// else... save our shit first
		if( currentMode == MenuModes.Builder || _saved )
		{
			OpenPage( _crafterPath );
		}
		_pageToLoad = _crafterPath;
		// yeah, I use this pretty often for validation
		ExitBuilderDetails();
	}
	
	private void OnFusionTab( CogButton source )
	{
		// if we're in "deck builder" (and not hero selection mode), or we don't need to save
		// then go to the faction tab
		// else... save our shit first
		if( currentMode == MenuModes.Builder || _saved )
		{
			OpenPage( _fusionPath );
		}
		_pageToLoad = _fusionPath;
		// yeah, I use this pretty often for validation
		ExitBuilderDetails();
	}
	
	private void OpenPage( string path )
	{
		// turn the history log off so it may duplicate this page in the back history
		CogWindowController.Instance.OpenWindow( path, false, true );
	}
	
	protected override bool ShouldCheckForBalanceChange()
	{
		// Balance checks happen only in hero selection mode.
		return currentMode == MenuModes.Builder;
	}
}
