/*
 * Runs a store screen with five tabbed pages: hero decks, expansion packs, currency, avatars and
 * gifts. It builds on the deck management controller for the hero deck page. Tab changes,
 * selections, product lists, content downloads and unwrapped cards all arrive as notifications
 * registered in Start, and each handler rebuilds the matching drag areas. Products are listed in
 * the "far" top and bottom drag areas, and selecting one fills the details panel and arms the
 * purchase or fulfillment button. A completed purchase or gift claim fetches any missing item data
 * first, then shows the items as wrapped cards in the bottom close area to be unwrapped. Fields
 * shared across handlers hold the current page, the selected product groups, the pending pack and
 * the running reward totals.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SmoothMoves;

public class CogStoreMenuController : CogDeckManagementController
{
	/// <summary>
	/// Tab order matters: SwitchTab casts the value straight to a tab index, and
	/// RefreshBuilderHeroes casts a sub-page number back, so HeroDecks is 0 and Gifts is 4.
	/// </summary>
	public enum StorePages
	{
		HeroDecks,
		ExpansionPacks,
		Currency,
		Avatars,
		Gifts
	}
	/// <summary>
	/// Starts on ExpansionPacks rather than HeroDecks so that Start's SwitchTab(HeroDecks) is not
	/// skipped by the same-page guard and the hero page really gets activated.
	/// </summary>
	StorePages _currentStorePage = StorePages.ExpansionPacks;
	/// <summary>
	/// Set once, the first time the hero list is built, so the requested sub-page or the
	/// all-heroes-owned redirect is applied only once per screen.
	/// </summary>
	private bool initialTabSet;

	/// <summary>
	/// Crystals group entry, selected whenever the Currency tab opens; it stays null until
	/// BuildCurrencyGroups runs from the delayed Refresh.
	/// </summary>
	private CogDraggableSelectableObject defaultCurrencyGroup;

	private Transform _selectionBackground;

	#region Hero Decks
	private Transform _heroDecksContent;
	#endregion

	#region Expansion Packs
	private Transform _expansionPacksContent;
	#endregion

	#region Currency
	private Transform _currencyContent;
	#endregion

	#region Avatars
	private Transform _avatarsContent;
	#endregion

	#region Gifts
	private Transform _giftsContent;
	#endregion

	#region DragAreas
	/// <summary>
	/// Groups shown in the top and bottom product lists; NONE leaves a list empty, and AVATARS or
	/// ENTITLEMENTS in the top slot tell RefreshProducts to leave the lists alone because those
	/// pages fill them themselves.
	/// </summary>
	protected CogNetwork.EProductGroup _selectedTopProductGroup = CogNetwork.EProductGroup.NONE;
	protected CogNetwork.EProductGroup _selectedBottomProductGroup = CogNetwork.EProductGroup.NONE;
	protected CogDragArea _topDragAreaClose;
	protected CogDragArea _topDragAreaFar;
	protected CogDragArea _bottomDragAreaClose;
	protected CogDragArea _bottomDragAreaFar;
	/// <summary>
	/// Selectable entries in the order they were added, with top-list products first, so index 0 is
	/// what gets auto-selected after a rebuild.
	/// </summary>
	protected List<CogDraggableSelectableObject> _showingSelectableProducts = new List<CogDraggableSelectableObject>();
	#endregion

	#region Product Details
	protected CogProduct _selectedProduct;
	protected Transform _productDetails;
	protected CogTextMesh _productDetailsNameLabel;
	protected CogTextMesh _productDetailsTitleLabel;
	protected CogTextMesh _productDetailsDescriptionLabel;
	protected Transform _productDetailsDescriptionPrefabParent;
	/// <summary>
	/// Instance of the product's description prefab currently in the details panel; it is faded out
	/// and replaced each time the details change.
	/// </summary>
	protected GameObject _productDetailsDescriptionPrefab;
	protected CogPurchaseButton _purchaseButton;
	protected CogFulfillmentButton _fulfillmentButton;

	protected GameObject _unwrapCardContent;
	protected CogButton _unwrapAllButton;
	protected CogTextMesh _unwrappedCardLabel;
	protected GameObject _generalRewards;
	protected CogTextMesh _generalRewardsExpLabel;
	protected CogTextMesh _generalRewardsCurrencyLabel;
	/// <summary>
	/// Running totals of experience and currency from unwrapped cards, reset whenever the product
	/// details are refreshed.
	/// </summary>
	private int _totalExp;
	private int _totalCurrency;
	#endregion

	#region Gifts specific variables
	/// <summary>
	/// Gift drag entries keyed by entitlement id, so a completed fulfillment can remove exactly the
	/// entries it consumed.
	/// </summary>
	private Dictionary<long, CogDraggableSelectableObject> unfulfilledGifts = new Dictionary<long, CogDraggableSelectableObject>();
	#endregion

	#region Avatars specific
	/// <summary>
	/// Filter on/off per resource type, filled with true defaults lazily by SelectedFactions.
	/// </summary>
	private Dictionary<CogConstants.ResourceType, bool> _avatarFilterStates = new Dictionary<CogConstants.ResourceType, bool>();
	#endregion

	#region Unwrap specific variables
	/// <summary>
	/// Pack waiting to be displayed and the area to show it in; a non-null pack marks a display
	/// still pending its card data.
	/// </summary>
	private CogFulfillmentPack _purchasedPack;
	private CogDragArea _dragArea;
	#endregion

	/// <summary>
	/// Item ids of the pending pack whose card data must be present before the wrapped cards can be
	/// built.
	/// </summary>
	private List<long> fulfillmentContentIds = new List<long>();

	protected override void Start ()
	{
		// All child lookups must come before SwitchTab below, which uses the content, drag area
		// and button references found here.
		CogPlayerController.RequestBalanceRefresh();

		CogWindowController.Instance.ShowLoadingDialog(ref _loadingModal, "Loading... Please Wait...");
		
		_heroDecksContent = CogTransform.FindChild("HeroDecksContent");
		_expansionPacksContent = CogTransform.FindChild("ExpansionPacksContent");
		_currencyContent = CogTransform.FindChild("CurrencyContent");
		_avatarsContent = CogTransform.FindChild("AvatarsContent");
		_giftsContent = CogTransform.FindChild("GiftsContent");
		_topDragAreaClose = CogTransform.FindChild("TopDragAreaClose").GetComponent<CogDragArea>();
		_topDragAreaFar = CogTransform.FindChild("TopDragAreaFar").GetComponent<CogDragArea>();
		_bottomDragAreaClose = CogTransform.FindChild("BottomDragAreaClose").GetComponent<CogDragArea>();
		_bottomDragAreaFar = CogTransform.FindChild("BottomDragAreaFar").GetComponent<CogDragArea>();
		_purchaseButton = CogTransform.FindChild("PurchaseButton").GetComponent<CogPurchaseButton>();
		_fulfillmentButton = CogTransform.FindChild("FulfillmentButton").GetComponent<CogFulfillmentButton>();
		_unwrapCardContent = CogTransform.FindChild("UnwrapContent").gameObject;
		_unwrapAllButton = _unwrapCardContent.transform.FindChild("UnwrapAllButton").FindChild("Button").GetComponent<CogButton>();
		_unwrappedCardLabel = _unwrapCardContent.transform.FindChild("IndividualContent").FindChild("OutcomeLabel").GetComponent<CogTextMesh>();
		_generalRewards = _unwrapCardContent.transform.FindChild("IndividualContent").FindChild("GeneralRewards").gameObject;
		_generalRewardsExpLabel = _generalRewards.transform.FindChild("Exp").FindChild("AmountLabel").GetComponent<CogTextMesh>();
		_generalRewardsCurrencyLabel = _generalRewards.transform.FindChild("Currency").FindChild("Label").GetComponent<CogTextMesh>();
		_productDetails = CogTransform.FindChild("ProductDetails");
		_productDetailsNameLabel = _productDetails.FindChild("NameLabel").GetComponent<CogTextMesh>();
		_productDetailsTitleLabel = _productDetails.FindChild("Details").FindChild("TitleLabel").GetComponent<CogTextMesh>();
		_productDetailsDescriptionLabel = _productDetails.FindChild("Details").FindChild("DescriptionLabel").GetComponent<CogTextMesh>();
		_productDetailsDescriptionPrefabParent = _productDetails.FindChild("Details").FindChild("DescriptionPrefab");
		// The deck purchase button starts hidden; SetHeroOnPurchaseDeckButton later hands it the
		// chosen hero.
		purchaseDeckButton = _heroDecksContent.FindChild("PurchaseDeckButton").GetComponent<CogPurchaseDeckButton>();
		purchaseDeckButton.gameObject.SetActive(false);
		startersLabel = _heroDecksContent.FindChild("DeckContentsLabel").GetComponent<CogTextMesh>();
		heroes = _heroDecksContent.FindChild("Heroes").FindChild("DragArea").GetComponent<CogDragArea>();
		contents = _heroDecksContent.FindChild("Starters").FindChild("DragArea").GetComponent<CogDragArea>();
		
		// Makes Hero Decks the first visible page; RefreshBuilderHeroes may later redirect to
		// another page.
		SwitchTab(StorePages.HeroDecks);

		#region Avatars Setup
		// These filter buttons assume _avatarFilterStates already holds their key, which is true
		// because they sit under the Avatars content, which only becomes visible after
		// RefreshAvatars has run.
		CogTransform.FindChild("AvatarsContent").FindChild("Filters").FindChild("GoldTab").GetComponent<CogButton>().ButtonPressedEvent += OnGoldFilterPressed;
		CogTransform.FindChild("AvatarsContent").FindChild("Filters").FindChild("EmeraldTab").GetComponent<CogButton>().ButtonPressedEvent += OnEmeraldFilterPressed;
		CogTransform.FindChild("AvatarsContent").FindChild("Filters").FindChild("AmethystTab").GetComponent<CogButton>().ButtonPressedEvent += OnAmethystFilterPressed;
		CogTransform.FindChild("AvatarsContent").FindChild("Filters").FindChild("NeutralTab").GetComponent<CogButton>().ButtonPressedEvent += OnNeutralFilterPressed;
		#endregion

		// Every listener added here has a matching removal in OnDestroy, so any change to this
		// list must be mirrored there.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDragObjectSelected", OnDragObjectSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "HeroDecks", OnHeroDecksTabSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "ExpansionPacks", OnExpansionPacksTabSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "Currency", OnCurrencyTabSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "Avatars", OnAvatarsTabSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "Gifts", OnGiftsTabSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDeckManagerDecksAvailable", OnDecksReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDeckManagerDeckAvailable", OnDeckReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDeckManagerStarterDecksAvailable", OnStarterDecksReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDeckManagerStarterDeckAvailable", OnDeckReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogProductsRetrieved", OnProductsRetrieved);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentRequestFailed", OnContentFailed);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogChecklistUpdated", OnChecklistUpdated);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogCardUnwrapped", OnCardUnwrapped);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyEntitlementsReceived", OnEntitlementsReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogPurchaseWebsiteOpened", OnPurchaseWebsiteOpened);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogBalancesRetrieved", OnBalancesRetrieved);
		
		// Invoked by method name after 0.2 seconds, so renaming Refresh would silently stop the
		// currency groups from being built.
		Invoke("Refresh", 0.2f);

		// The starter decks arrive later through the "cogDeckManagerStarterDecksAvailable" and
		// "cogDeckManagerStarterDeckAvailable" listeners registered above.
		CogInventoryManager.Instance.RequestStarterDecks();

		if (CogLobbyChatGUIController.Instance != null)
			CogLobbyChatGUIController.Instance.HideTab();
	}
	
	/// <summary>
	/// Builds the currency group entries once; reached only through the delayed Invoke in Start.
	/// </summary>
	protected void Refresh()
	{
		BuildCurrencyGroups();
	}

	/// <summary>
	/// The five tab handlers ignore the notification data and just switch to their page.
	/// </summary>
	protected void OnHeroDecksTabSelected(Dictionary<string, object> notificationData)
	{
		SwitchTab(StorePages.HeroDecks);
	}

	protected void OnExpansionPacksTabSelected(Dictionary<string, object> notificationData)
	{
		SwitchTab(StorePages.ExpansionPacks);
	}

	protected void OnCurrencyTabSelected(Dictionary<string, object> notificationData)
	{
		SwitchTab(StorePages.Currency);
	}

	protected void OnAvatarsTabSelected(Dictionary<string, object> notificationData)
	{
		SwitchTab(StorePages.Avatars);
	}

	protected void OnGiftsTabSelected(Dictionary<string, object> notificationData)
	{
		SwitchTab(StorePages.Gifts);
	}

	/// <summary>
	/// Resets shared state before showing the new page. With both groups set to NONE,
	/// RefreshProducts empties all four drag areas and selects nothing, and the details panel and
	/// both buttons are cleared. The new page's refresh then refills what it needs. Re-selecting
	/// the current page does nothing.
	/// </summary>
	private void SwitchTab(StorePages newPage)
	{
		if(newPage == _currentStorePage) return;
		DismissLoadingDeckText();
		_heroDecksContent.gameObject.SetActive(false);
		_expansionPacksContent.gameObject.SetActive(false);
		_currencyContent.gameObject.SetActive(false);
		_avatarsContent.gameObject.SetActive(false);
		_giftsContent.gameObject.SetActive(false);
		_selectedTopProductGroup = CogNetwork.EProductGroup.NONE;
		_selectedBottomProductGroup = CogNetwork.EProductGroup.NONE;
		RefreshProducts();
		_selectedProduct = null;
		RefreshProductDetails(_selectedProduct);
		_purchaseButton.SetProduct(null);
		_fulfillmentButton.SetEntitlement(null);
		_currentStorePage = newPage;

		// The tab controller index is the enum value, for example Avatars selects tab 3.
		CogTransform.GetComponent<CogTabController>().SelectTab((int)newPage);

		switch(_currentStorePage)
		{
			case StorePages.HeroDecks:
				_heroDecksContent.gameObject.SetActive(true);
				return;

			case StorePages.ExpansionPacks:
				_expansionPacksContent.gameObject.SetActive(true);
				RefreshExpansionPacks();
				return;

			case StorePages.Currency:
				_currencyContent.gameObject.SetActive(true);
				RefreshCurrency();
				return;

			case StorePages.Avatars:
				_avatarsContent.gameObject.SetActive(true);
				RefreshAvatars();
				return;
				
			case StorePages.Gifts:
				_giftsContent.gameObject.SetActive(true);
				RefreshGifts();
				return;
		}
	}

	private string GetSpriteNameForStorePage(StorePages page, bool selected)
	{
		if (selected)
			return "ability_btn_bg";

		return "resource_bg_large copy";
	}

	private void OnBackButtonPressed(CogButton source)
	{
		CogWindowController.Instance.LoadPreviousLevel();
	}
	
	/// <summary>
	/// Removes exactly the listeners Start added, so this screen gets no notifications after it is
	/// destroyed.
	/// </summary>
	protected override void OnDestroy ()
	{
		base.OnDestroy();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDragObjectSelected", OnDragObjectSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "HeroDecks", OnHeroDecksTabSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "ExpansionPacks", OnExpansionPacksTabSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "Currency", OnCurrencyTabSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "Avatars", OnAvatarsTabSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "Gifts", OnGiftsTabSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDeckManagerDecksAvailable", OnDecksReceived);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDeckManagerDeckAvailable", OnDeckReceived);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDeckManagerStarterDecksAvailable", OnStarterDecksReceived);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDeckManagerStarterDeckAvailable", OnDeckReceived);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogProductsRetrieved", OnProductsRetrieved);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentRequestFailed", OnContentFailed);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogChecklistUpdated", OnChecklistUpdated);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogCardUnwrapped", OnCardUnwrapped);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyEntitlementsReceived", OnEntitlementsReceived);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogPurchaseWebsiteOpened", OnPurchaseWebsiteOpened);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogBalancesRetrieved", OnBalancesRetrieved);
	}

	#region Hero Decks
	
	/// <summary>
	/// After the base builds the hero list, this applies the page to open the first time only. A
	/// non-zero sub-page number is used directly as a StorePages value, for example 4 opens Gifts.
	/// Zero means no request; in that case, if every hero is already owned, the screen jumps to
	/// Expansion Packs.
	/// </summary>
	protected override void RefreshBuilderHeroes()
	{
		base.RefreshBuilderHeroes();

		if(!initialTabSet)
		{
			initialTabSet = true;

			int page = CogWindowController.Instance.GetSubPageToLoad();
			if(page != 0)
			{
				SwitchTab((StorePages)page);
			}
			else if(CogChecklistController.Instance.AllItemsOwned(CogNetwork.EContentType.HERO))
			{
				SwitchTab(StorePages.ExpansionPacks);
			}
		}
	}
	
	/// <summary>
	/// Owned heroes get a 60%-opaque black overlay, a hidden count and a visible Owned marker. The
	/// area is re-sorted after each card, using the ownership order set through ShowUnownedFirst.
	/// </summary>
	protected override GameObject AddHeroCard (CogDragArea dragArea, CogCardData data, CogCardInstance cardInstance)
	{
		GameObject card = CogDeckMenuUtil.BuildCard<CogDraggableSelectableHeroCard>(this, data, cardInstance,
		                                                                            CogDragArea.DEFAULT_GROUP, dragArea);

		bool cardOwned = CogInventoryManager.Instance.IsCardOwned (cardInstance.CardID);
		if (cardOwned)
		{
			card.transform.FindChild("CardContent").FindChild("BlackFade").GetComponent<tk2dBaseSprite>().color = new Color(0, 0, 0, 0.6f);
			card.transform.FindChild("CardContent").FindChild("Bottom").FindChild("Count").transform.gameObject.SetActive(false);
			card.transform.FindChild("Owned").transform.gameObject.SetActive(true);
		}
		card.GetComponent<CogDraggableSelectableHeroCard>().ShowUnownedFirst(cardOwned);
		dragArea.Sort();
		
		return card;
	}
	
	/// <summary>
	/// Sources the deck list from the starter decks rather than the player's own decks.
	/// </summary>
	protected override void GetDecks ()
	{
		GetDecks (CogInventoryManager.Instance.StarterDecks, CogInventoryManager.Instance.GetStarterDeckForHero);
	}

	protected override void SetHeroOnPurchaseDeckButton(CogCardInstance heroInstance)
	{
		purchaseDeckButton.SetHero(heroInstance, HeroPurchasedHandler);
	}

	/// <summary>
	/// Owned and unowned heroes both show the hero's starter deck, since the store only sells
	/// starter content.
	/// </summary>
	protected override void GetOwnedDeck (CogCardInstance selected)
	{
		GetStarterDeck (selected);
	}
	
	protected override void GetUnownedDeck (CogCardInstance selected)
	{
		GetStarterDeck (selected);
	}
	#endregion

	#region Expansion Packs
	/// <summary>
	/// Lists the PACKS products in the top far area; RefreshProducts then auto-selects the first
	/// one.
	/// </summary>
	private void RefreshExpansionPacks()
	{
		_selectedTopProductGroup = CogNetwork.EProductGroup.PACKS;
		RefreshProducts();
	}
	#endregion

	/// <summary>
	/// Routes a selection by its payload keys, in this order: wrapped cards first, then hero cards,
	/// which go to the base deck handling, then product entries by their "group" value. Payloads
	/// without a "group" key, or with a group not listed here, are ignored.
	/// </summary>
	protected override void OnDragObjectSelected(Dictionary<string,object> notificationData)
	{
		if(notificationData.ContainsKey("WrappedCard"))
		{
			OnUnwrappedCardSelected(notificationData);
			return;
		}

		if(notificationData.ContainsKey("cardInstance"))
		{
			base.OnDragObjectSelected(notificationData);
			return;
		}

		if(!notificationData.ContainsKey("group"))
			return;

		CogNetwork.EProductGroup productGroup = (CogNetwork.EProductGroup)notificationData["group"];
		switch(productGroup)
		{
		case CogNetwork.EProductGroup.ENTITLEMENTS:
			OnEntitlementSelected(notificationData);
			return;
			
		case CogNetwork.EProductGroup.PACKS:
		case CogNetwork.EProductGroup.CRATES:
			OnExpansionPackSelected(notificationData);
			return;

		case CogNetwork.EProductGroup.CRYSTALS:
		case CogNetwork.EProductGroup.COINS:
			OnCurrencyGroupSelected(notificationData);
			return;
		}
	}
	
	/// <summary>
	/// Arms the purchase button with ShowPackPurchaseComplete as its completion callback, so a
	/// finished purchase displays its contents here.
	/// </summary>
	private void OnExpansionPackSelected(Dictionary<string,object> notificationData)
	{
		_selectedProduct = (CogProduct)notificationData["product"];
		RefreshProductDetails(_selectedProduct);
		_purchaseButton.SetProduct(_selectedProduct, ShowPackPurchaseComplete);
	}
	#region Product Details
	/// <summary>
	/// Clears the unwrap view and both bottom drag areas, then cross-fades the name, title and
	/// description to the new product, or to empty text when showProduct is null.
	/// </summary>
	private void RefreshProductDetails(CogProduct showProduct)
	{
		ResetUnwrappedCardsLabels();
		_unwrapCardContent.SetActive(false);
		_bottomDragAreaClose.RemoveAllEntries();
		_bottomDragAreaFar.RemoveAllEntries();
		
		// Tracks whether an old description prefab is fading out, so the new one waits for it.
		bool wasChanged = false;
		
		if(_productDetailsDescriptionPrefab != null)
		{
			wasChanged = true;
			CogUtil.FadeAndDestroy(_productDetailsDescriptionPrefab.GetComponent<CogMonoBehaviour>(), 0.2f);
			_productDetailsDescriptionPrefab = null;
		}
		
		_productDetailsNameLabel.SetPreParsedTextWithFade(showProduct != null ? showProduct.name : string.Empty, 0.2f);
		_productDetailsTitleLabel.SetPreParsedTextWithFade(showProduct != null ? showProduct.title : string.Empty, 0.2f);
		_productDetailsDescriptionLabel.SetPreParsedTextWithFade(showProduct != null ? showProduct.description : string.Empty, 0.2f);
		
		if(showProduct != null)
		{
			// Falls back to the "DefaultProductDescription" prefab when the product names none; if
			// that prefab cannot be loaded, the panel simply has no description prefab.
			var descriptionPrefab = !string.IsNullOrEmpty(showProduct.descriptionPrefab) ? showProduct.descriptionPrefab : "DefaultProductDescription";
			var descPrefabObj = Resources.Load("Menus/Store/Products/" + descriptionPrefab);
			
			if (descPrefabObj != null)
			{
				_productDetailsDescriptionPrefab = (GameObject)GameObject.Instantiate(descPrefabObj);
				_productDetailsDescriptionPrefab.GetComponent<CogScaleTransformBehavior>().SetParent(_productDetailsDescriptionPrefabParent);
				// The new prefab starts fully transparent. Its fade-in is delayed 0.2 s only when
				// an old one is fading out, so a first selection appears immediately while a
				// switch waits for the previous fade to finish.
				CogUtil.SetRecursiveOpacity(_productDetailsDescriptionPrefab, 0);
				CogUtil.FadeRecursive(_productDetailsDescriptionPrefab, 0.2f, 1f, wasChanged ? 0.2f : 0f);
			}
		}
	}
	
	/// <summary>
	/// Order matters: RefreshProductDetails(null) empties the bottom areas and hides the unwrap
	/// content, and only after that does the fulfillment display fill and show them again.
	/// </summary>
	public void ShowPackPurchaseComplete(CogFulfillmentPack purchasedPack)
	{
		RefreshProductDetails(null);
		ShowFulfillmentsOnDragArea(purchasedPack, _bottomDragAreaClose);
	}
	
	/// <summary>
	/// Stores the pack and target area in fields because the display may have to wait for a
	/// download. If the pack has items, their card data is fetched and OnContentReceived finishes
	/// the job. With no items, the attributes and currencies are shown at once.
	/// </summary>
	private void ShowFulfillmentsOnDragArea(CogFulfillmentPack purchasedPack, CogDragArea dragArea)
	{
		dragArea.RemoveAllEntries();
		_purchasedPack = purchasedPack;
		_dragArea = dragArea;
		fulfillmentContentIds.Clear();
		foreach (var item in _purchasedPack.items)
		{
			fulfillmentContentIds.Add(item.id);
		}
		
		if(fulfillmentContentIds.Count > 0)
		{
			CogDataManager.Fetch(fulfillmentContentIds);
		}
		else
		{
			ShowPurchasedPack();
		}
	}
	
	/// <summary>
	/// Builds one wrapped card per item, then per attribute, then per currency, in that order, and
	/// slides them in from the right. Clearing _purchasedPack afterwards makes later content
	/// notifications ignore this pack.
	/// </summary>
	private void ShowPurchasedPack()
	{
		GameObject displayPrefab = null;
		_unwrapCardContent.SetActive(true);
		_unwrapAllButton.FadeAndSetEnabled(true);
		
		foreach (var item in _purchasedPack.items)
		{
			CogItemData cardData = CogDataManager.GetCardData(item.id);
			// An item with a notifyType value is shown with promoted rarity.
			displayPrefab = CreateDisplayPrefab(cardData, null, null, item.notifyType.HasValue);
			if (displayPrefab != null)
			{
				_dragArea.AddEntry(displayPrefab, CogDragArea.DEFAULT_GROUP);
			}
		}
		
		foreach (var attr in _purchasedPack.attributes)
		{
			displayPrefab = CreateDisplayPrefab(null, attr, null);
			if (displayPrefab != null)
			{
				_dragArea.AddEntry(displayPrefab, CogDragArea.DEFAULT_GROUP);
			}
		}
		
		foreach (var currency in _purchasedPack.currencies)
		{
			displayPrefab = CreateDisplayPrefab(null, null, currency);
			if (displayPrefab != null)
			{
				_dragArea.AddEntry(displayPrefab, CogDragArea.DEFAULT_GROUP);
			}
		}
		
		_dragArea.MoveEntriesOnscreenFromRight(CogDragArea.DEFAULT_GROUP);
		_purchasedPack = null;
	}
	
	/// <summary>
	/// Called for every content download. It proceeds only when a pack is pending, it has item ids
	/// and every id now has card data. If FetchRequiredContent returns true, the method waits for a
	/// further notification instead of showing the pack. Otherwise the wrapped cards are built and
	/// the id list is cleared.
	/// </summary>
	private void OnContentReceived(Dictionary<string, object> notificationData)
	{
		List<long> requested = new List<long>();
		foreach(long id in fulfillmentContentIds)
		{
			if (!CogDataManager.HasCardData(id))
			{
				requested.Add(id);
			}
		}
		
		if((_purchasedPack == null) ||
		   (_purchasedPack == null || fulfillmentContentIds.Count() == 0) || requested.Count() > 0)
		    	return;

		if(CogDataUtil.FetchRequiredContent(fulfillmentContentIds))
		    	return;
		
		ShowPurchasedPack();
		fulfillmentContentIds.Clear();
	}
	
	private void OnContentFailed(Dictionary<string, object> notificationData)
	{
	}
	
	/// <summary>
	/// Exactly one of item, attribute or currency is passed by each caller here; the wrapped card
	/// controller sets itself up from whichever is given.
	/// </summary>
	private GameObject CreateDisplayPrefab(CogItemData item, CogAttribute attribute, CogCurrency currency, bool promotedRarity = false)
	{
		GameObject go = (GameObject)(GameObject.Instantiate(Resources.Load("Menus/Store/Fulfillments/WrappedCard")));
		CogWrappedCardController wrappedCard = go.GetComponent<CogWrappedCardController>();
		wrappedCard.SetupCard(item, attribute, currency, promotedRarity);
		return go;
	}

	#region Unwrap Cards
	/// <summary>
	/// Also zeroes the running reward totals, so a new pack or selection starts counting from
	/// nothing.
	/// </summary>
	private void ResetUnwrappedCardsLabels()
	{
		_unwrappedCardLabel.SetPreParsedText (string.Empty);
		
		_totalExp = 0;
		_totalCurrency = 0;
		_generalRewards.SetActive (false);
	}
	
	/// <summary>
	/// Reward amounts from an unwrapped card are added to the totals after a delay. When the sender
	/// reports zero cards still wrapped, the Unwrap All button is disabled.
	/// </summary>
	private void OnCardUnwrapped(Dictionary<string, object> notificationData)
	{
		CogWrappedCardController wrappedCard = (CogWrappedCardController)notificationData["WrappedCard"];
		if (wrappedCard != null)
		{
			int xp = wrappedCard.GetXpAmount ();
			int gold = wrappedCard.GetGoldAmount ();

			if (xp > 0 || gold > 0)
			{
				StartCoroutine(AddGeneralRewards(xp, gold));
			}
		}

		// The count is unboxed as an int, so senders must store it as an int.
		int wrappedCount = (int)notificationData["WrappedCount"];
		if (wrappedCount == 0)
		{
			_unwrapAllButton.FadeAndSetEnabled(false);
		}
	}
	
	/// <summary>
	/// Waits 1.2 seconds before adding to the totals, then shows the cumulative amounts; for
	/// example, unwrapping 50 XP and then 25 XP ends with "+75" on the experience label.
	/// </summary>
	private IEnumerator AddGeneralRewards(int xp, int gold)
	{
		yield return new WaitForSeconds(1.2f);
		
		if (!_generalRewards.activeSelf)
		{
			_generalRewards.SetActive (true);
		}

		_totalExp += xp;
		_totalCurrency += gold;
		
		_generalRewardsExpLabel.SetPreParsedText("+" + CogUtil.GetFormattedString(_totalExp));
		_generalRewardsCurrencyLabel.SetPreParsedText("+" + CogUtil.GetFormattedString(_totalCurrency));
	}
	
	/// <summary>
	/// Checks the payload keys in this order: itemData, then itemAttribute, then itemCurrency. A
	/// card always counts as 1, so it shows as "+1 " followed by its display name.
	/// </summary>
	private void OnUnwrappedCardSelected(Dictionary<string,object> notificationData)
	{
		if(notificationData.ContainsKey("itemData"))
		{
			CogItemData card = (CogItemData)notificationData["itemData"];
			DisplayUnwrappedCard(1, card.DisplayName);
		}
		else if(notificationData.ContainsKey("itemAttribute"))
		{
			CogAttribute attr = (CogAttribute)notificationData["itemAttribute"];
			DisplayUnwrappedCard(attr.amount, attr.xpName);
		}
		else if(notificationData.ContainsKey("itemCurrency"))
		{
			CogCurrency currency = (CogCurrency)notificationData["itemCurrency"];
			DisplayUnwrappedCard(currency.amount, currency.name);
		}
	}

	private void DisplayUnwrappedCard(int amount, string displayName)
	{
		string labelStr = "+" + amount + " " + displayName;
		_unwrappedCardLabel.SetPreParsedText(labelStr);
	}
	#endregion
	#endregion
	
	#region Currency
	/// <summary>
	/// Adds Coins first, then Crystals, then the crowdfunding link. The Crystals entry is the
	/// default selection for the Currency tab.
	/// </summary>
	private void BuildCurrencyGroups()
	{
		AddCurrencyGroup(CogNetwork.EProductGroup.COINS);
		GameObject crystalObj = AddCurrencyGroup(CogNetwork.EProductGroup.CRYSTALS);
		defaultCurrencyGroup = crystalObj.GetComponent<CogDraggableSelectableObject>();

		AddCrowdfundingLink ();

	}
	
	protected void AddCrowdfundingLink ()
	{
		GameObject go = (GameObject)(GameObject.Instantiate(Resources.Load("Menus/Store/CrowdfundingStoreLink")));
		Debug.LogError("[JD] Group: " + go);
		_currencyContent.FindChild("Groups").GetComponent<CogDragArea>().AddEntry(go, CogDragArea.DEFAULT_GROUP);
	}

	/// <summary>
	/// Tags the entry with its group so a click on it is routed by OnDragObjectSelected to
	/// OnCurrencyGroupSelected. Only COINS and CRYSTALS get images, a label and a highlight color
	/// (yellow for coins, cyan for crystals); any other group keeps the prefab as is.
	/// </summary>
	protected GameObject AddCurrencyGroup(CogNetwork.EProductGroup currencyGroup)
	{
		GameObject go = (GameObject)(GameObject.Instantiate(Resources.Load("Menus/Store/CurrencyGroup")));
		_currencyContent.FindChild("Groups").GetComponent<CogDragArea>().AddEntry(go, CogDragArea.DEFAULT_GROUP);
		
		switch(currencyGroup)
		{
		case CogNetwork.EProductGroup.COINS:
			go.transform.FindChild("CoinImages").gameObject.SetActive(true);
			go.transform.FindChild("Label").GetComponent<CogTextMesh>().SetPreParsedText("Coins");
			go.transform.FindChild("SelectedImage").GetComponent<tk2dSprite>().color = new Color(1f, 0.87f, 0f, 1f);
			break;

		case CogNetwork.EProductGroup.CRYSTALS:
			go.transform.FindChild("CrystalImages").gameObject.SetActive(true);
			go.transform.FindChild("Label").GetComponent<CogTextMesh>().SetPreParsedText("Crystals");
			go.transform.FindChild("SelectedImage").GetComponent<tk2dSprite>().color = new Color(0f, 0.87f, 1f, 1f);
			break;
		}
		
		CogDraggableSelectableObject draggable = go.GetComponent<CogDraggableSelectableObject>();
		draggable.AddSelectedData("group", currencyGroup);
		
		return go;
	}
	
	/// <summary>
	/// If the Currency tab opens before the delayed Refresh has built the groups, nothing is
	/// selected.
	/// </summary>
	private void RefreshCurrency()
	{
		if(defaultCurrencyGroup != null)
		{
			defaultCurrencyGroup.SelectThis(true);
		}
	}
	
	/// <summary>
	/// Lists the chosen currency's products in the bottom area, leaving the top group unchanged.
	/// </summary>
	private void OnCurrencyGroupSelected(Dictionary<string, object> notificationData)
	{
		_selectedBottomProductGroup = (CogNetwork.EProductGroup)notificationData["group"];
		RefreshProducts();
	}
	
	#endregion
	#region Products
	/// <summary>
	/// On failure, the loading dialog opened in Start is closed and the server error is shown in an
	/// OK dialog.
	/// </summary>
	private void OnProductsRetrieved(Dictionary<string, object> notificationData)
	{
		if ((bool)notificationData["success"])
		{
			RefreshProducts();
		}
		else
		{
			CogWindowController.Instance.CloseLoadingDialog(ref _loadingModal);
			string error = (string)notificationData["error"];
			CogWindowController.Instance.DisplayOKDialog("Error", error, "Ok", false);
		}
	}
	
	/// <summary>
	/// Skipped while the avatar or gift page owns the top area, since those pages fill it with
	/// their own entries and this would wipe them. Products go into the "far" areas, and the
	/// "close" areas are emptied. The first selectable entry is then selected, which is the first
	/// top product if there is one, otherwise the first bottom product.
	/// </summary>
	private void RefreshProducts()
	{
		if (_selectedTopProductGroup == CogNetwork.EProductGroup.AVATARS ||
		    _selectedTopProductGroup == CogNetwork.EProductGroup.ENTITLEMENTS)
			return;
				
		_showingSelectableProducts.Clear();
		_topDragAreaClose.RemoveAllEntries();
		_topDragAreaFar.RemoveAllEntries();
		
		if(_selectedTopProductGroup != CogNetwork.EProductGroup.NONE)
		{
			List<CogProduct> products = CogStoreController.Instance.GetProducts(_selectedTopProductGroup);
			foreach(var product in products)
			{
				AddProductToDragArea(product, _selectedTopProductGroup, _topDragAreaFar);
			}
		}

		_bottomDragAreaClose.RemoveAllEntries();
		_bottomDragAreaFar.RemoveAllEntries();
		
		if(_selectedBottomProductGroup != CogNetwork.EProductGroup.NONE)
		{
			List<CogProduct> products = CogStoreController.Instance.GetProducts(_selectedBottomProductGroup);
			foreach(var product in products)
			{
				AddProductToDragArea(product, _selectedBottomProductGroup, _bottomDragAreaFar);
			}
		}

		if(_showingSelectableProducts.Count > 0)
		{
			_showingSelectableProducts[0].SelectThis();
		}
	}
	
	/// <summary>
	/// Entries without a CogDraggableSelectableObject are still shown but are never auto-selected
	/// and carry no selection data.
	/// </summary>
	private GameObject AddProductToDragArea(CogProduct product, CogNetwork.EProductGroup productGroup, CogDragArea dragArea)
	{
		GameObject entry = SetupPrefabForProduct(product);
		if(entry == null) return null;
		
		var selectableObj = entry.GetComponent<CogDraggableSelectableObject>();
		if(selectableObj != null)
		{
			_showingSelectableProducts.Add(selectableObj);
			selectableObj.AddSelectedData("group", productGroup);
			selectableObj.AddSelectedData("product", product);
		}
		
		dragArea.AddEntry(entry, CogDragArea.DEFAULT_GROUP);
		
		return entry;
	}
	
	/// <summary>
	/// Falls back to the "DefaultProduct" prefab when the product's main prefab is not found.
	/// Children named SERVER_NAME, SERVER_TITLE and SERVER_DESCRIPTION get the product's text, and
	/// any SERVER_PURCHASE_BUTTON child gets the product.
	/// </summary>
	public static GameObject SetupPrefabForProduct(CogProduct product)
	{
		var mainPrefab = Resources.Load("Menus/Store/Products/" + product.mainPrefab);
		if(mainPrefab == null)
		{
			mainPrefab = Resources.Load("Menus/Store/Products/DefaultProduct");
		}
		
		GameObject entry = (GameObject)(GameObject.Instantiate(mainPrefab));
		
		CogUtil.SetNamedChildText(entry, "SERVER_NAME", product.name);
		CogUtil.SetNamedChildText(entry, "SERVER_TITLE", product.title);
		CogUtil.SetNamedChildText(entry, "SERVER_DESCRIPTION", product.description);
		var purchaseButton = (CogPurchaseButton)CogUtil.GetComponentOnNamedChild(entry, "SERVER_PURCHASE_BUTTON", "CogPurchaseButton");
		if(purchaseButton != null)
		{
			purchaseButton.SetProduct(product);
		}
		
		return entry;
	}

	/// <summary>
	/// Ownership may have changed, so the avatar lists are rebuilt if the Avatars page is showing.
	/// </summary>
	protected override void OnChecklistUpdated(Dictionary<string,object> notificationData)
	{
		base.OnChecklistUpdated(notificationData);
		if(_selectedTopProductGroup == CogNetwork.EProductGroup.AVATARS)
		{
			RefreshAvatars();
		}
	}

	#region Avatars
	
	/// <summary>
	/// Marks the top group as AVATARS so RefreshProducts leaves these areas alone. Owned avatars
	/// fill the top close area and unowned ones the bottom far area, and each "none" label shows
	/// when its area ends up empty.
	/// </summary>
	private void RefreshAvatars()
	{
		_selectedTopProductGroup = CogNetwork.EProductGroup.AVATARS;
		_topDragAreaClose.RemoveAllEntries();
		_topDragAreaFar.RemoveAllEntries();
		_bottomDragAreaFar.RemoveAllEntries();
		
		foreach(var avatarData in CogChecklistController.Instance.GetAvatars(SelectedFactions()))
		{
			if(avatarData.Value.owned)
			{
				AddOwnedAvatar(avatarData.Key, avatarData.Value);
			}
			else
			{
				AddUnownedAvatar(avatarData.Key, avatarData.Value);
			}
		}
		
		_avatarsContent.FindChild("NoOwnedLabel").gameObject.SetActive(_topDragAreaClose.GetObjectsForActiveGroup().Count == 0);
		_avatarsContent.FindChild("NoneInStoreLabel").gameObject.SetActive(_bottomDragAreaFar.GetObjectsForActiveGroup().Count == 0);
	}
	
	/// <summary>
	/// Gives each of the four filters a default of on the first time through, then maps each
	/// enabled filter to a faction: Gold to STONEHOLD, Emerald to BRIARWOOD, Amethyst to EMBERCULT
	/// and None to NONE. With every filter on, all four factions are returned; turning Gold off
	/// leaves three.
	/// </summary>
	private List<CogNetwork.EFactionId> SelectedFactions()
	{
		List<CogNetwork.EFactionId> factions = new List<CogNetwork.EFactionId>();
		if (!_avatarFilterStates.ContainsKey(CogConstants.ResourceType.Gold))
		{ _avatarFilterStates[CogConstants.ResourceType.Gold] = true; }
		if (!_avatarFilterStates.ContainsKey(CogConstants.ResourceType.Emerald))
		{ _avatarFilterStates[CogConstants.ResourceType.Emerald] = true; }
		if (!_avatarFilterStates.ContainsKey(CogConstants.ResourceType.Amethyst))
		{ _avatarFilterStates[CogConstants.ResourceType.Amethyst] = true; }
		if (!_avatarFilterStates.ContainsKey(CogConstants.ResourceType.None))
		{ _avatarFilterStates[CogConstants.ResourceType.None] = true; }

		if (_avatarFilterStates[CogConstants.ResourceType.Gold])
			factions.Add(CogNetwork.EFactionId.STONEHOLD);
		if (_avatarFilterStates[CogConstants.ResourceType.Emerald])
			factions.Add(CogNetwork.EFactionId.BRIARWOOD);
		if (_avatarFilterStates[CogConstants.ResourceType.Amethyst])
			factions.Add(CogNetwork.EFactionId.EMBERCULT);
		if (_avatarFilterStates[CogConstants.ResourceType.None])
			factions.Add(CogNetwork.EFactionId.NONE);
		return factions;
	}
	
	private void AddOwnedAvatar(string name, CogChecklistItem.AvatarData data)
	{
		AddAvatar (name, data, "Menus/Store/OwnedAvatar", _topDragAreaClose);
	}
	
	private void AddUnownedAvatar(string name, CogChecklistItem.AvatarData data)
	{
		AddAvatar (name, data, "Menus/Store/UnownedAvatar", _bottomDragAreaFar);
	}
	
	/// <summary>
	/// Sorts the area after each addition, so the final order comes from Sort rather than from the
	/// checklist order.
	/// </summary>
	private void AddAvatar(string name, CogChecklistItem.AvatarData data, string file, CogDragArea dragArea)
	{
		var go = CogAssetController.LoadResource(file, string.Empty, true);
		GameObject avatar = GameObject.Instantiate(go) as GameObject;
		
		dragArea.AddEntry(avatar, CogDragArea.DEFAULT_GROUP);
		var dragEntry = avatar.GetComponent<CogAvatarDragEntry>();
		dragEntry.Setup(name, data);
		dragArea.Sort();
	}
	
	private void OnGoldFilterPressed(CogButton source)
	{
		OnFilterPressed(CogConstants.ResourceType.Gold, source, "filter_btn_middle");
	}
	
	private void OnEmeraldFilterPressed(CogButton source)
	{
		OnFilterPressed(CogConstants.ResourceType.Emerald, source, "filter_btn_left");
	}

	private void OnAmethystFilterPressed(CogButton source)
	{
		OnFilterPressed(CogConstants.ResourceType.Amethyst, source, "filter_btn_middle");
	}

	private void OnNeutralFilterPressed(CogButton source)
	{
		OnFilterPressed(CogConstants.ResourceType.None, source, "filter_btn_right");
	}

	/// <summary>
	/// Flips the stored state, updates the button look and rebuilds the lists. The key must already
	/// exist; SelectedFactions guarantees this once RefreshAvatars has run.
	/// </summary>
	private void OnFilterPressed(CogConstants.ResourceType resourceType, CogButton sourceButton, string spriteName)
	{
		_avatarFilterStates[resourceType] = !_avatarFilterStates[resourceType];
		UpdateFilterImage(_avatarFilterStates[resourceType], resourceType, sourceButton, spriteName);
		RefreshAvatars();
	}
	
	/// <summary>
	/// An enabled filter is fully opaque and uses the "_selected" sprite variant, for example
	/// "filter_btn_left_selected"; a disabled one drops to 30% opacity and uses the base sprite
	/// name.
	/// </summary>
	private void UpdateFilterImage(bool selected, CogConstants.ResourceType resourceType, CogButton sourceButton, string spriteName)
	{
		
		var sprite = sourceButton.gameObject.GetComponent<tk2dBaseSprite>();
		var alpha = selected ? 1f : 0.3f;
		CogUtil.SetToOpacity(sprite, alpha);
		var selectedStr = selected ? "_selected" : string.Empty;
		sprite.spriteId = sprite.GetSpriteIdByName(spriteName + selectedStr);
	}
	#endregion

	#region Gifts
	/// <summary>
	/// Shows the loading content until the entitlements arrive. Setting the top group to
	/// ENTITLEMENTS both blocks RefreshProducts and lets OnEntitlementsReceived check that this
	/// page is still the active one.
	/// </summary>
	private void RefreshGifts()
	{
		_giftsContent.FindChild("LoadingContent").gameObject.SetActive(true);
		_giftsContent.FindChild("NoGiftsContentTop").gameObject.SetActive(false);
		_giftsContent.FindChild("NoGiftsContentBottom").gameObject.SetActive(false);

		_selectedTopProductGroup = CogNetwork.EProductGroup.ENTITLEMENTS;
		CogStoreController.Instance.RequestEntitlements();
	}
	
	private void OnEntitlementsReceived(Dictionary<string,object> notificationData)
	{
		// Ignores replies that arrive after the user has moved to another page.
		if(_selectedTopProductGroup != CogNetwork.EProductGroup.ENTITLEMENTS) return;
		
		_showingSelectableProducts.Clear();
		_topDragAreaClose.RemoveAllEntries();
		_topDragAreaFar.RemoveAllEntries();
		unfulfilledGifts.Clear();
		
		List<CogEntitlement> entitlements = CogStoreController.Instance.GetEntitlements();
		foreach(var entitlement in entitlements)
		{
			AddEntitlementToDragArea(entitlement, _topDragAreaFar);
		}
		
		// The first gift is selected and the "no gifts" labels are hidden only when at least one
		// selectable gift was added.
		bool hasGifts = _showingSelectableProducts.Count > 0;

		if(hasGifts)
			_showingSelectableProducts[0].SelectThis();

		_giftsContent.FindChild("LoadingContent").gameObject.SetActive(false);
		_giftsContent.FindChild("NoGiftsContentTop").gameObject.SetActive(!hasGifts);
		_giftsContent.FindChild("NoGiftsContentBottom").gameObject.SetActive(!hasGifts);
	}
	
	private GameObject AddEntitlementToDragArea(CogEntitlement entitlement, CogDragArea dragArea)
	{
		GameObject entry = SetupPrefabForProduct(entitlement.product);
		if(entry == null) return null;
		
		var selectableObj = entry.GetComponent<CogDraggableSelectableObject>();
		if(selectableObj != null)
		{
			_showingSelectableProducts.Add(selectableObj);
			selectableObj.AddSelectedData("group", CogNetwork.EProductGroup.ENTITLEMENTS);
			selectableObj.AddSelectedData("entitlement", entitlement);
			selectableObj.AddSelectedData("product", entitlement.product);
		}
		
		dragArea.AddEntry(entry, CogDragArea.DEFAULT_GROUP);
		// Entitlement ids are the keys here, so each id must be unique within one reply;
		// Dictionary.Add throws on a repeated key.
		unfulfilledGifts.Add(entitlement.id, selectableObj);

		return entry;
	}
	
	/// <summary>
	/// Arms the fulfillment button with this entitlement and ShowFulfillmentComplete as the
	/// callback.
	/// </summary>
	private void OnEntitlementSelected(Dictionary<string, object> notificationData)
	{
		_selectedProduct = (CogProduct)notificationData["product"];
		RefreshProductDetails(_selectedProduct);
		_fulfillmentButton.SetEntitlement((CogEntitlement)notificationData["entitlement"], ShowFulfillmentComplete);
	}
	
	/// <summary>
	/// Removes the gift entry for every entitlement id the pack reports as consumed, then clears
	/// the details and the button. The empty-gifts label is shown when the far top area has no
	/// entries left. Finally the pack's contents are shown as wrapped cards in the bottom close
	/// area.
	/// </summary>
	public void ShowFulfillmentComplete(CogFulfillmentPack purchasedPack)
	{
		foreach (var entitlementId in purchasedPack.entitlementIds)
		{
			foreach (var pair in unfulfilledGifts)
			{
				if(entitlementId == pair.Key)
					pair.Value.RemoveEntry();
			}
		}

		RefreshProductDetails(null);

		_fulfillmentButton.SetEntitlement(null);

		if (_topDragAreaFar.GetObjectsForActiveGroup().Count == 0)
			_giftsContent.FindChild("NoGiftsContentTop").gameObject.SetActive(true);
		ShowFulfillmentsOnDragArea(purchasedPack, _bottomDragAreaClose);
	}
	#endregion

	/// <summary>
	/// Always answers true to the base controller's balance-change query for this screen.
	/// </summary>
	protected override bool ShouldCheckForBalanceChange()
	{
		return true;
	}
	#endregion
}
