/*
 * Runs the card checklist menu: three faction tabs, five lists of checklist rows (heroes,
 * soldiers, spells, enhancements and totems) and a detail panel for the selected card. Showing a
 * faction clears the selection, rebuilds all five lists from CogChecklistController, then picks a
 * default card. Rows report selection through the cogCardListEntrySelected notification, which
 * OnEntrySelected passes to SelectCard. SelectCard fades out the old detail, sets the action
 * buttons and, through Invoke, builds the new detail once the fade is done. The last selected card
 * id per faction is remembered, and checklist notifications rebuild either one list or the whole
 * faction.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogCardListMenuController : CogBalanceSensitiveMenuController {
	/// <summary>
	/// Vertical step between rows, so rows sit at y 0, -38, -76 and so on.
	/// </summary>
	private const int ENTRY_OFFSET = -38;
	private const string selectedBannerStoneHold = "banner_sm_stone";
	private const string selectedBannerEmbercult = "banner_sm_ember";
	private const string selectedBannerBriarwood = "banner_sm_briar";
	private const string unselectedBannerStoneHold = "banner_sm_stone_unselected";
	private const string unselectedBannerEmbercult = "banner_sm_ember_unselected";
	private const string unselectedBannerBriarwood = "banner_sm_briar_unselected";
	public GameObject EntryPrefab;
	private List<GameObject> heroEntries = new List<GameObject>();
	private List<GameObject> soldierEntries = new List<GameObject>();
	private List<GameObject> spellEntries = new List<GameObject>();
	private List<GameObject> enhancementEntries = new List<GameObject>();
	private List<GameObject> totemEntries = new List<GameObject>();
	private CogNetwork.EFactionId selectedFaction = CogNetwork.EFactionId.STONEHOLD;
	private Transform heroListTransform;
	private Transform soldierListTransform;
	private Transform spellListTransform;
	private Transform enhancementListTransform;
	private Transform totemListTransform;
	/// <summary>
	/// Running y position for the next row. It is shared by all five lists and reset at the start
	/// of each RefreshList, so lists must be built one at a time.
	/// </summary>
	private int currentOffset;
	private tk2dSprite stoneholdBanner;
	private tk2dSprite embercultBanner;
	private tk2dSprite briarwoodBanner;
	private CogCardData selectedData;
	private GameObject selectedCard;
	private Transform selectedCardTransform;
	private CogPurchaseDeckButton purchaseDeckButton;
	private CogLoadPrefabButton selectedLinkButton;
	private CogTextMesh selectedLinkDescription;
	private CogTextMesh selectedDescription;
	private GameObject noSelectedCardIndicator;
	/// <summary>
	/// Card id last selected in each faction. Only non-null selections are stored, and
	/// SelectDefaultCard tries this id first.
	/// </summary>
	private Dictionary<CogNetwork.EFactionId, long> lastSelected = new Dictionary<CogNetwork.EFactionId, long>();

	protected override void Awake () {
		base.Awake ();
		CogStoreController.Instance.RequestProducts(CogNetwork.EProductGroup.HERO_DECKS);
		// Registers this menu with the checklist controller; OnDestroy clears it again.
		CogChecklistController.Instance.checklistMenu = this;
		heroListTransform = CogTransform.FindChild("MainContents").FindChild("Heroes").FindChild("List");
		soldierListTransform = CogTransform.FindChild("MainContents").FindChild("Soldiers").FindChild("List");
		spellListTransform = CogTransform.FindChild("MainContents").FindChild("Spells").FindChild("List");
		enhancementListTransform = CogTransform.FindChild("MainContents").FindChild("Enhancements").FindChild("List");
		totemListTransform = CogTransform.FindChild("MainContents").FindChild("Totems").FindChild("List");
		CogTransform.FindChild("Tabs").FindChild("Banners").FindChild("Stonehold").GetComponent<CogButton>().ButtonPressedEvent += OnStoneholdButtonPressed;
		CogTransform.FindChild("Tabs").FindChild("Banners").FindChild("Embercult").GetComponent<CogButton>().ButtonPressedEvent += OnEmbercultButtonPressed;
		CogTransform.FindChild("Tabs").FindChild("Banners").FindChild("Briarwood").GetComponent<CogButton>().ButtonPressedEvent += OnBriarwoodButtonPressed;
		stoneholdBanner = CogTransform.FindChild("Tabs").FindChild("Banners").FindChild("Stonehold").GetComponent<tk2dSprite>();
		embercultBanner = CogTransform.FindChild("Tabs").FindChild("Banners").FindChild("Embercult").GetComponent<tk2dSprite>();
		briarwoodBanner = CogTransform.FindChild("Tabs").FindChild("Banners").FindChild("Briarwood").GetComponent<tk2dSprite>();
		selectedCardTransform = CogTransform.FindChild("Selected").FindChild("SelectedContent").FindChild("SelectedCard");
		purchaseDeckButton = CogTransform.FindChild("Selected").FindChild("SelectedContent").FindChild("Buttons").FindChild("PurchaseDeckButton").GetComponent<CogPurchaseDeckButton>();
		selectedLinkButton = CogTransform.FindChild("Selected").FindChild("SelectedContent").FindChild("Buttons").FindChild("LinkButton").GetComponent<CogLoadPrefabButton>();
		selectedLinkDescription = selectedLinkButton.transform.FindChild("Scaler").FindChild("Label").GetComponent<CogTextMesh>();
		selectedDescription = CogTransform.FindChild("Selected").FindChild("SelectedContent").FindChild("Description").GetComponent<CogTextMesh>();
		noSelectedCardIndicator = CogTransform.FindChild("Selected").FindChild("SelectedContent").FindChild("SelectedCard").FindChild("NoSelection").gameObject;
		// The indicator starts transparent; ShowNoSelection reveals it and SelectCard fades it
		// out.
		CogUtil.SetRecursiveOpacity(noSelectedCardIndicator, 0.0f);
	}
	
	protected override void Start () {
		base.Start ();
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogChecklistUpdated", OnChecklistUpdated);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogChecklistContentUpdated", OnChecklistContentUpdated);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogCardListEntrySelected", OnEntrySelected);
		// The player's favorite faction is the tab shown first.
		selectedFaction = CogPlayerController.Instance.Player.favoriteFaction;
		ShowSelectedFaction();
		UpdateButtons();
	}

	protected override bool ShouldCheckForBalanceChange() {
		return true;
	}

	private void OnStoneholdButtonPressed(CogButton source) {
		SelectFaction(CogNetwork.EFactionId.STONEHOLD);
	}

	private void OnEmbercultButtonPressed(CogButton source) {
		SelectFaction(CogNetwork.EFactionId.EMBERCULT);
	}

	private void OnBriarwoodButtonPressed(CogButton source) {
		SelectFaction(CogNetwork.EFactionId.BRIARWOOD);
	}

	private void SelectFaction(CogNetwork.EFactionId newSelection) {
		selectedFaction = newSelection;
		ShowSelectedFaction();
	}

	private void OnChecklistUpdated(Dictionary<string, object> notificationData) {
		ShowSelectedFaction();
	}

	private void OnChecklistContentUpdated(Dictionary<string, object> notificationData) {
		// Both values must be boxed ints, because unboxing any other type throws
		// InvalidCastException.
		CogNetwork.EFactionId faction = (CogNetwork.EFactionId)((int)notificationData["faction"]);
		CogNetwork.EContentType cardType = (CogNetwork.EContentType)((int)notificationData["cardType"]);
		// Updates for a faction that is not on screen are ignored; that faction's lists are
		// rebuilt when it is shown.
		if (faction != selectedFaction) {
			return;
		}
		ShowFactionCardType(faction, cardType, true);
		// A list that was loading may now hold a card to select, so a default is picked only while
		// nothing is selected.
		if (selectedData == null) {
			SelectDefaultCard();
		}
	}

	protected void ShowSelectedFaction() {
		// Clearing first means the default selection below goes through even when it picks the
		// same card again. It also schedules ShowNoSelection, which a following SelectCard
		// cancels.
		SelectCard(null);
		stoneholdBanner.spriteId = stoneholdBanner.GetSpriteIdByName((selectedFaction == CogNetwork.EFactionId.STONEHOLD) ? selectedBannerStoneHold : unselectedBannerStoneHold);
		embercultBanner.spriteId = embercultBanner.GetSpriteIdByName((selectedFaction == CogNetwork.EFactionId.EMBERCULT) ? selectedBannerEmbercult : unselectedBannerEmbercult);
		briarwoodBanner.spriteId = briarwoodBanner.GetSpriteIdByName((selectedFaction == CogNetwork.EFactionId.BRIARWOOD) ? selectedBannerBriarwood : unselectedBannerBriarwood);
		// Whether the faction's data has arrived decides the text of an empty list's placeholder:
		// "cardList.None" when retrieved, "common.Loading" otherwise.
		bool retrieved = CogChecklistController.Instance.FactionRetrieved(selectedFaction);
		ShowFactionCardType(selectedFaction, CogNetwork.EContentType.HERO, retrieved);
		ShowFactionCardType(selectedFaction, CogNetwork.EContentType.SOLIDER, retrieved);
		ShowFactionCardType(selectedFaction, CogNetwork.EContentType.SPELL, retrieved);
		ShowFactionCardType(selectedFaction, CogNetwork.EContentType.ENHANCEMENT, retrieved);
		ShowFactionCardType(selectedFaction, CogNetwork.EContentType.TOTEM, retrieved);
		SelectDefaultCard();
	}

	private void ShowFactionCardType(CogNetwork.EFactionId faction, CogNetwork.EContentType cardType, bool retrieved) {
		if (cardType == CogNetwork.EContentType.HERO) {
			RefreshList(heroListTransform, heroEntries, CogChecklistController.Instance.GetFactionHeroes(faction), retrieved);
		}
		if (cardType == CogNetwork.EContentType.SOLIDER) {
			RefreshList(soldierListTransform, soldierEntries, CogChecklistController.Instance.GetFactionSoldiers(faction), retrieved);
		}
		if (cardType == CogNetwork.EContentType.SPELL) {
			RefreshList(spellListTransform, spellEntries, CogChecklistController.Instance.GetFactionSpells(faction), retrieved);
		}
		if (cardType == CogNetwork.EContentType.ENHANCEMENT) {
			RefreshList(enhancementListTransform, enhancementEntries, CogChecklistController.Instance.GetFactionEnhancements(faction), retrieved);
		}
		if (cardType == CogNetwork.EContentType.TOTEM) {
			RefreshList(totemListTransform, totemEntries, CogChecklistController.Instance.GetFactionTotems(faction), retrieved);
		}
	}

	/// <summary>
	/// Falls back in this order: this faction's last selected card, then the player's favorite
	/// hero, then the first hero row. If that first row is a placeholder, its SelectThis does
	/// nothing and the selection stays empty.
	/// </summary>
	private void SelectDefaultCard() {
		bool selected = false;
		if (lastSelected.ContainsKey(selectedFaction)) {
			selected = SelectCardFromLists(lastSelected[selectedFaction]);
		}
		long? favoriteHeroId = CogPlayerController.Instance.Player.favoriteHero;
		if (!selected && favoriteHeroId.HasValue) {
			selected = SelectCardFromLists(favoriteHeroId.Value);
		}
		if (!selected && (heroEntries.Count > 0)) {
			heroEntries[0].GetComponent<CogCardListEntryController>().SelectThis();
		}
	}

	/// <summary>
	/// Searches heroes, soldiers, spells, enhancements and totems in that order and selects the
	/// first row whose card id matches. Returns false when no row matches.
	/// </summary>
	private bool SelectCardFromLists(long cardId) {
		bool selected = false;
		selected = SelectCardFromList(cardId, heroEntries);
		if (!selected) {
			selected = SelectCardFromList(cardId, soldierEntries);
		}
		if (!selected) {
			selected = SelectCardFromList(cardId, spellEntries);
		}
		if (!selected) {
			selected = SelectCardFromList(cardId, enhancementEntries);
		}
		if (!selected) {
			selected = SelectCardFromList(cardId, totemEntries);
		}
		return selected;
	}

	private bool SelectCardFromList(long cardId, List<GameObject> cardList) {
		foreach (GameObject card in cardList) {
			CogCardListEntryController entry = card.GetComponent<CogCardListEntryController>();
			if ((entry.CardData != null) && (entry.CardData.id == cardId)) {
				entry.SelectThis();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Destroys and replaces every row of one list. An empty item list gets a single placeholder
	/// row, so the section is never blank.
	/// </summary>
	protected void RefreshList(Transform parentTransform, List<GameObject> activeList, List<CogChecklistItem> newItems, bool retrieved) {
		foreach (GameObject entry in activeList) {
			Destroy(entry);
		}
		activeList.Clear();
		currentOffset = 0;
		if (newItems.Count == 0) {
			activeList.Add(AddEntry(parentTransform, null, retrieved ? "cardList.None" : "common.Loading"));
		}
		foreach (CogChecklistItem newItem in newItems) {
			activeList.Add(AddEntry(parentTransform, newItem));
		}
	}

	/// <summary>
	/// Each row is placed at currentOffset, which then drops by 38, so three items land at y 0, -38
	/// and -76.
	/// </summary>
	protected GameObject AddEntry(Transform parentTransform, CogChecklistItem newItem, string labelKey = "") {
		GameObject entry = (GameObject)Instantiate(EntryPrefab);
		CogCardListEntryController entryScript = entry.GetComponent<CogCardListEntryController>();
		CogScaleTransformBehavior entryScale = entry.GetComponent<CogScaleTransformBehavior>();
		entryScript.Setup(newItem, labelKey);
		entryScale.SetParent(parentTransform);
		entryScale.SetLocalPositionY(currentOffset);
		currentOffset += ENTRY_OFFSET;
		return entry;
	}

	/// <summary>
	/// The payload is read with as, so data that is not CogCardData becomes null and clears the
	/// selection.
	/// </summary>
	private void OnEntrySelected(Dictionary<string, object> notificationData) {
		CogCardData data = notificationData["data"] as CogCardData;
		SelectCard(data);
	}

	/// <summary>
	/// Selecting the current card again is ignored. Otherwise the old content fades over 0.2 s and
	/// the new content appears after that, or at once when there was nothing to fade.
	/// </summary>
	private void SelectCard(CogCardData data) {
		if (data == selectedData) {
			return;
		}
		float fadeTime = 0.0f;
		// A null selectedData means the no-selection indicator is the content being replaced, so
		// it is faded out.
		if (selectedData == null) {
			CogUtil.Fade(noSelectedCardIndicator, 0.2f, 0.0f, 0.0f, null, null, "_Color");
			fadeTime = 0.2f;
		}
		if (selectedCard != null) {
			CogUtil.FadeAndDestroy(selectedCard.GetComponent<CogMonoBehaviour>(), 0.2f);
			fadeTime = 0.2f;
		}
		selectedData = data;
		if (selectedData != null) {
			lastSelected[selectedFaction] = selectedData.id;
		}
		UpdateButtons();
		// Cancelling both pending calls stops a quick run of selections from building stale
		// content, leaving only this call's Invoke pending.
		CancelInvoke("BuildSelectedCard");
		CancelInvoke("ShowNoSelection");
		if (selectedData != null) {
			Invoke("BuildSelectedCard", fadeTime);
		}
		else {
			Invoke("ShowNoSelection", fadeTime);
		}
	}

	private void UpdateButtons() {
		if (selectedData == null) {
			purchaseDeckButton.gameObject.SetActive(false);
			selectedLinkButton.gameObject.SetActive(false);
		}
		else {
			// Heroes get the deck purchase button and other cards get the link button. The link
			// target is checked in order: cards IsCardExtra reports go to fusion, exotic cards to
			// crafting, unowned cards to the store, and any other card to fusion.
			bool isHero = (selectedData.CardType == CogConstants.CardType.Hero);
			purchaseDeckButton.gameObject.SetActive(isHero);
			selectedLinkButton.gameObject.SetActive(!isHero);
			if (isHero) {
				purchaseDeckButton.SetHero(selectedData, HeroPurchasedHandler, true, "cardCheckList.Deck");
			}
			else if (CogChecklistController.Instance.IsCardExtra(selectedData.id)) {
				selectedLinkButton.targetWindow = CogWindowController.Menus.CardFusion;
				selectedLinkDescription.SetText("cardCheckList.Fusion", LocalizationSettings.LanguageFiles.Menus);
			}
			else if (selectedData.Rarity == CogConstants.CardRarity.Exotic) {
				selectedLinkButton.targetWindow = CogWindowController.Menus.ComponentCrafting;
				selectedLinkDescription.SetText("cardCheckList.Crafting", LocalizationSettings.LanguageFiles.Menus);
			}
			else if (!CogChecklistController.Instance.IsCardOwned(selectedData.id)) {
				selectedLinkButton.targetWindow = CogWindowController.Menus.Store;
				selectedLinkDescription.SetText("cardCheckList.Store", LocalizationSettings.LanguageFiles.Menus);
			}
			else {
				selectedLinkButton.targetWindow = CogWindowController.Menus.CardFusion;
				selectedLinkDescription.SetText("cardCheckList.Fusion", LocalizationSettings.LanguageFiles.Menus);
			}
		}
	}

	private void ShowNoSelection() {
		CogUtil.SetRecursiveOpacity(noSelectedCardIndicator, 1.0f);
		selectedDescription.SetText("cardList.ProTipsTip", LocalizationSettings.LanguageFiles.Menus);
	}

	/// <summary>
	/// Runs through Invoke, so it reads selectedData at call time, which holds the latest
	/// selection.
	/// </summary>
	private void BuildSelectedCard() {
		selectedCard = CogCardGUIController.BuildCard(selectedData, false, true);
		CogDeckMenuUtil.PrepareLargeCardAsSmall(selectedCard, selectedCardTransform);
		selectedDescription.SetPreParsedText(selectedData.ProTip);
	}

	/// <summary>
	/// After a deck purchase the checklist is refreshed and the faction is redrawn, which clears
	/// and then reselects a card.
	/// </summary>
	protected void HeroPurchasedHandler(CogFulfillmentPack purchasedPack) {
		CogChecklistController.Refresh();
		ShowSelectedFaction();
	}

	protected override void OnDestroy () {
		// Guarded because Instance can be null at this point.
		if (CogChecklistController.Instance != null) {
			CogChecklistController.Instance.checklistMenu = null;
		}
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogChecklistUpdated", OnChecklistUpdated);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogChecklistContentUpdated", OnChecklistContentUpdated);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogCardListEntrySelected", OnEntrySelected);
		base.OnDestroy();
	}
}
