/*
 * Shows the rewards from one or more fulfillments as wrapped cards that the player unwraps one by
 * one. Populate builds a CogFulfillmentPack, reports its XP and gold totals to an optional
 * game-over modal and calls ReadPack. ReadPack fetches any card data that is missing and waits for
 * the content notifications, or calls ShowPrizes at once. ShowPrizes builds one card per item,
 * attribute and currency, adds them to the drag area and counts them. Each unwrap notification
 * lowers that count and adds XP and gold after a delay, and the OK button is shown once the count
 * reaches zero. Selection notifications update the outcome label and a recipe-progress label for
 * component cards.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using CogNetwork.Shared;
using CogNetwork;
using Holoville.HOTween;

public class CogLootTray : CogMonoBehaviour
{
    public GameObject backgroundObject;
    /// <summary>
    /// When this is null, the general reward totals and the tutorial prompts are skipped.
    /// </summary>
    public CogGameOverModalController GameOverModalController;	// optional - if this loot is post game,
                                                                // assigning this allows the rewards from the game to
                                                                // be included in this view.

    private CogScale9TransformBehavior _background;
    private List<CogWrappedCardController> _rewards;
    private CogFulfillmentPack _pack;
    /// <summary>
    /// These are the ids reported missing by CheckPack, rechecked once the fetch completes.
    /// </summary>
    private List<long> _allMissingIds;
    /// <summary>
    /// While this is true, ShowPrizes does nothing, so the cards are built only once the fetch has
    /// succeeded or failed.
    /// </summary>
    private bool _waitingForItems;
    /// <summary>
    /// This counts down per unwrap notification, and the OK button appears when it reaches zero.
    /// </summary>
    private int _remainingCards;
    private GameObject okButtonObject;
    private CogDragArea myDragArea;
    private bool componentSelected = false;
    private long selectedComponentId;
    /// <summary>
    /// Only item rewards are kept here, for the checklist tutorial checks; attribute and currency
    /// rewards are not.
    /// </summary>
    private List<CogItemData> _rewardItems = new List<CogItemData>();

    // post game values
    private int xpEarned = 0;
    /// <summary>
    /// These running totals start from the pack's amounts in Populate and grow as cards are
    /// unwrapped.
    /// </summary>
    private int goldEarned = 0;

    /// <summary>
    /// Once set by HideOkButton, this stops ShowOk from fading in and enabling the OK button.
    /// </summary>
    private bool _hidingOkay;

    /// <summary>
    /// HOTween animates this property by its name in OpenWide. It reads 0 and ignores writes when
    /// there is no background.
    /// </summary>
    public float BackgroundScaleX
    {
        get
        {
            return (_background != null ? _background.localScale.x : 0.0f);
        }
        set
        {
            if (_background != null)
            {
                _background.SetLocalScaleX(value);
            }
        }
    }

    public bool WaitingOnData
    {
        get
        {
            return _waitingForItems;
        }
    }

    public CogDragArea DragArea
    {
        get
        {
            return myDragArea;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        if (backgroundObject != null)
        {
            _background = backgroundObject.GetComponent<CogScale9TransformBehavior>();
        }

        okButtonObject = CogTransform.parent.FindChild("OkButton").gameObject;
        myDragArea = GetComponent<CogDragArea>();
    }

    protected override void Start()
    {
        base.Start();
        // The OK button starts dimmed and stays so until ShowOk fades it and enables it.
        CogUtil.SetRecursiveOpacity(okButtonObject, 0.4f);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogCardUnwrapped", OnUnWrapped);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDragObjectSelected", OnDragObjectSelected);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "CogRecipeDetailsAvailable", OnRecipeDetailsAvailable);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogChecklistUpdated", OnChecklistUpdated);
    }

    /// <summary>
    /// Resetting componentSelected makes RefreshComponentDisplay blank the recipe label.
    /// </summary>
    public void Clear()
    {
        if (myDragArea != null)
        {
            myDragArea.RemoveAllEntries();
        }
        // Ingredient tracking is reset
        componentSelected = false;
        RefreshComponentDisplay();
    }
    
    public void Populate(List<Fulfillment> fulfillments)
    {
        // A null or empty list leaves the tray untouched, including the redeeming label.
        if (null == fulfillments || fulfillments.Count <= 0)
        {
            return;
        }
        CogTransform.parent.FindChild("RedeemingLabel").gameObject.SetActive(false);

        // Pack data read
        _pack = new CogFulfillmentPack(fulfillments);

        // XP and Gold
        xpEarned = _pack.AttributeAmount(false);
        goldEarned = _pack.CurrencyAmount(CogNetwork.ECurrencyType.GOLD_COIN, false);
        if (GameOverModalController != null)
        {
            GameOverModalController.SetGeneralRewards(xpEarned, goldEarned);
        }
        ReadPack();
    }

    private void ReadPack()
    {
        // All per-pack state is reset here, so a repeated Populate replaces the earlier rewards
        // rather than adding to them.
        _waitingForItems = false;
        _rewards = new List<CogWrappedCardController>();
        _rewardItems = new List<CogItemData>();
        _remainingCards = 0;

        _allMissingIds = CheckPack();

        if (_allMissingIds.Count > 0)
        {
            // remove the listeners for retrieved content to prevent multiple sets of prize rewards
            CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
            CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentRequestFailed", OnContentFailed);
            // wait while we download the missing items
            CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
            CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentRequestFailed", OnContentFailed);

            _waitingForItems = true;
            CogDataManager.Fetch(_allMissingIds);
        }
        else
        {
            ShowPrizes();
        }
    }

    // This function should be called directly or after _waitingForItems == false
    private void ShowPrizes()
    {
	    if (!_waitingForItems)
        {
            BuildPack();

            // No rewards goes straight to the OK button. More than three widens the background: 4
            // or 5 cards scale it to 1.5, 6 or more to 1.72.
            int count = _rewards.Count;
            if (count == 0)
            {
	            NoRewards();
                return;
            }
            else if (count > 3)
            {
                OpenWide(count);
            }

            foreach (var reward in _rewards)
            {
                if (myDragArea != null)
                {
                    myDragArea.AddEntry(reward.gameObject);
                }
            }
            // The countdown starts at the number of cards actually built, which can be lower than
            // the pack's item count when card data is still missing.
            _remainingCards = _rewards.Count;
            DisplayUnwrapOutput();
        }
        else
        {
            Debug.LogWarning("[mg] Still loading. Won't show prizes");
        }
    }

    private void OpenWide(int count)
    {
        // This tweens BackgroundScaleX over 0.3 seconds.
        HOTween.To(this, 0.3f, "BackgroundScaleX", (float)(count > 5 ? 1.72f : 1.5f));
    }

    /// <summary>
    /// Returns the valid item ids that have no cached card data. The list is empty when _pack is
    /// null, so ReadPack then goes straight to ShowPrizes, which logs the null pack again.
    /// </summary>
    private List<long> CheckPack()
    {
        List<long> missingIds = new List<long>();
        if (_pack == null)
        {
            CogUtil.LogError("Null or 0 Packs for LootTray");
            return missingIds;
        }

        foreach (var reward in _pack.GetItems(true))
        {
            if (reward.id > -1)
            {
                var cardItem = CogDataManager.GetCardData(reward.id);
                if (null == cardItem)
                {
                    missingIds.Add(reward.id);                        
                }
            }
            else
            {
                CogUtil.LogError("Invalid Item ID while reading Pack in LootTray");
            }
        }
        return missingIds;
    }

    private void BuildPack()
    {
        if (_pack == null)
        {
            CogUtil.LogError("Null or 0 Packs for LootTray");
            return;
        }

        // Items, then attributes, then currencies is the order of the cards in _rewards and in the
        // drag area. Items still lacking data are logged and skipped.
        foreach (var reward in _pack.GetItems(true))
        {
            if (reward.id > -1)
            {
                var cardItem = CogDataManager.GetCardData(reward.id);
                if (null != cardItem)
                {
                    // The card shows promoted rarity when the reward carries any notifyType.
                    AddPrize(cardItem, null, null, reward.notifyType != null);
                }
                else
                {
                    Debug.LogError("[ERROR] Still missing Reward item: " + reward.id);
                }
            }
            else
            {
                CogUtil.LogError("Invalid Item ID while reading Pack in LootTray");
            }
        }
        foreach (var reward in _pack.GetAttributes(true))
        {
            AddPrize(null, reward, null);
        }
        foreach (var reward in _pack.GetCurrencies(true))
        {
            AddPrize(null, null, reward);
        }
    }

    /// <summary>
    /// Each call passes one of item, attribute or currency, and the others are null. _rewards must
    /// already exist, since it is created in ReadPack. The card is created inactive, and the method
    /// returns null if the prefab cannot be created.
    /// </summary>
    public GameObject AddPrize(CogItemData item, CogAttribute attribute, CogCurrency currency, bool promotedRarity = false)
    {
        GameObject rewardCardObject = (GameObject)Instantiate(Resources.Load("Menus/Store/Fulfillments/WrappedCard"));
        if (rewardCardObject == null)
        {
            Debug.LogError("[ERROR] Could not create card object for: " + item + " " + attribute + " " + currency);
            return null;
        }

        var rewardCard = rewardCardObject.GetComponent<CogWrappedCardController>();
        rewardCard.SetupCard(item, attribute, currency, promotedRarity);
        _rewards.Add(rewardCard);

        if (item != null)
        {
            _rewardItems.Add(item);
        }

        rewardCardObject.SetActive(false);
        return rewardCardObject;
    }

    private void OnContentReceived(Dictionary<string, object> notificationData)
    {
        // The handlers are one-shot: both are removed so a later content notification does not
        // rebuild the prizes.
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentRequestFailed", OnContentFailed);
        CogTransform.parent.FindChild("RedeemingLabel").gameObject.SetActive(false);
        // Ensure that all items are now available
        foreach (var missingId in _allMissingIds)
        {
            var cardItem = CogDataManager.GetCardData(missingId);
            if (null == cardItem)
            {
                CogUtil.LogError("Still missing ID even after Fetch. Loot Tray: " + missingId);
            }
        }

        // After loading new card content it is necessary to refresh recipe logic to show any new recipes
        CogChecklistController.Refresh();
        CogRecipeController.Instance.GetRecipes();

        // Information was found. Don't be waiting for it any more and show prizes
        _waitingForItems = false;
        ShowPrizes();
    }
    
    private void OnChecklistUpdated(Dictionary<string, object> notificationData)
    {
        // Tutorials are only set when a game-over modal is assigned and the game is not timed.
        if (_rewardItems == null || GameOverModalController == null)
        {
            return;
        }

        if (CogGameManager.Instance.TimedGame)
        {
            return;
        }

        foreach (var reward in _rewardItems)
        {
            if (reward != null && reward is CogCardData && CogDataUtil.IsTypeAnyCard(reward.CardType))
            {
                if (CogCombatController.Instance != null)
                {
                    CogUnitData myCharacter = CogCombatController.Instance.LocalPlayer.hero.UnitData;
                    CogCardData card = (CogCardData)reward;
                    // A card flagged as extra prompts the Fusion tutorial; otherwise, a card the
                    // local hero can use prompts the Deck tutorial.
                    if (CogChecklistController.Instance.IsCardExtra(reward.id))
                    {
                        GameOverModalController.SetTutorial(CogGameOverModalController.TutorialType.Fusion);
                    }
                    else if (CogInventoryManager.Instance.CanUse(myCharacter, card))
                    {
                        GameOverModalController.SetTutorial(CogGameOverModalController.TutorialType.Deck);
                    }
                }
            }
        }
    }

    private void OnUnWrapped(Dictionary<string, object> notificationData)
    {
        CogWrappedCardController rewardCard = (CogWrappedCardController)notificationData["WrappedCard"];
        if (rewardCard != null)
        {
            // When the last card is unwrapped, ShowOk runs 1.5 seconds later.
            _remainingCards--;
            if (_remainingCards == 0)
            {
                // A slight delay after opening is done allows the player to see the reward.
                Invoke("ShowOk", 1.5f);
            }

            int xpAmount = rewardCard.GetXpAmount();
            int goldAmount = rewardCard.GetGoldAmount();
            if (xpAmount > 0 || goldAmount > 0)
            {
                // Only cards that carry XP or gold update the totals.
                StartCoroutine(AddGeneralRewards(xpAmount, goldAmount));
            }
        }
    }

    /// <summary>
    /// After a 1.2 second wait, the amounts are added to the running totals and the modal is
    /// updated. For example, 50 XP from Populate plus a 20 XP card becomes 70.
    /// </summary>
    private IEnumerator AddGeneralRewards(int xp, int gold)
    {
        yield return new WaitForSeconds(1.2f);

        // XP and Gold
        xpEarned += xp;
        goldEarned += gold;
        if (GameOverModalController != null)
        {
            GameOverModalController.SetGeneralRewards(xpEarned, goldEarned);
        }
    }

    private void OnContentFailed(Dictionary<string, object> notificationData)
    {
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentRequestFailed", OnContentFailed);

        CogTransform.parent.FindChild("RedeemingLabel").gameObject.SetActive(false);

        var error = (string)notificationData["error"];
        CogWindowController.Instance.DisplayOKDialog("Error", error, "OK", false, false);

        // Even after a failed fetch, the prizes whose data is available are still shown; missing
        // items are skipped by BuildPack.
        if (_waitingForItems)
        {
            _waitingForItems = false;
            ShowPrizes();
        }
    }

    /// <summary>
    /// This path skips the unwrap countdown, so the OK button appears right away.
    /// </summary>
    protected void NoRewards()
    {
        CogTransform.parent.FindChild("SlotBackground").gameObject.SetActive(false);
        ShowOk();
    }

    protected void ShowOk()
    {
        // The redeeming label is hidden even when the OK button is suppressed.
        CogTransform.parent.FindChild("RedeemingLabel").gameObject.SetActive(false);
        
        if (_hidingOkay)
        {
            return;
        }

        CogUtil.FadeRecursive(okButtonObject, 0.2f, 1.0f, 0.0f);
        okButtonObject.GetComponent<CogButton>().SetEnabled(true, false);
    }

    private void OnDragObjectSelected(Dictionary<string, object> notificationData)
    {
        // Check for Ingredient tracking; switch to display Components if selected
        componentSelected = false;

        if (notificationData.ContainsKey("itemData"))
        {
            CogItemData item = (CogItemData)notificationData["itemData"];

            // An item is always reported as a quantity of 1, giving "+1 " followed by its display
            // name.
            DisplayOutput(1, item.DisplayName);

            // Check for Ingredients
            if (item.CardType == CogConstants.CardType.Component)
            {
                selectedComponentId = item.id;
                componentSelected = true;
            }
        }
        else if (notificationData.ContainsKey("itemAttribute"))
        {
            CogAttribute attribute = (CogAttribute)notificationData["itemAttribute"];
            DisplayOutput(attribute.amount, attribute.xpName);
        }
        else if (notificationData.ContainsKey("itemCurrency"))
        {
            CogCurrency currency = (CogCurrency)notificationData["itemCurrency"];
            DisplayOutput(currency.amount, currency.name);
        }
        RefreshComponentDisplay();
    }

    private void DisplayOutput(int amount, string displayName)
    {
        // For example, an amount of 5 gives "+5 " followed by the name.
        DisplayOutput("+" + amount + " " + displayName);
    }

    private void DisplayUnwrapOutput()
    {
        CogTransform.parent.FindChild("RedeemingLabel").gameObject.SetActive(false);
        CogTransform.parent.FindChild("OutcomeLabel").gameObject.SetActive(true);
        CogTextMesh thisMesh = CogTransform.parent.FindChild("OutcomeLabel").GetComponent<CogTextMesh>();
        thisMesh.SetText("endgame.Unwrap", LocalizationSettings.LanguageFiles.Menus);
    }

    private void DisplayOutput(string message = null)
    {
        CogTransform.parent.FindChild("RedeemingLabel").gameObject.SetActive(false);
        CogTransform.parent.FindChild("OutcomeLabel").gameObject.SetActive(true);
        CogTextMesh thisMesh = CogTransform.parent.FindChild("OutcomeLabel").GetComponent<CogTextMesh>();
        thisMesh.SetPreParsedText(message);
    }

    /// <summary>
    /// Recipe data can arrive after a component was selected, so the label is recomputed here.
    /// </summary>
    private void OnRecipeDetailsAvailable(Dictionary<string, object> notificationData)
    {
        RefreshComponentDisplay();
    }

    private void RefreshComponentDisplay()
    {
        if (!componentSelected)
        {
            SetRecipeText(string.Empty);
            return;
        }

        // A random recipe using the selected component is chosen, and the label is blank when it
        // has no name.
        long recipeId = CogRecipeController.Instance.GetRandomRecipeWithComponent(selectedComponentId);
        string recipeName = CogRecipeController.Instance.RecipeName(recipeId);
        if (recipeName == null)
        {
            SetRecipeText(string.Empty);
            return;
        }

        // Do a crafting prompt
        int owned = CogRecipeController.Instance.RecipeComponentsOwned(recipeId, selectedComponentId);
        int total = CogRecipeController.Instance.RecipeComponentsTotal(recipeId);
        // When every component is owned in a post-game view, the Craft tutorial is shown once per
        // recipe. The recipe id is recorded in the "cogRecipePromptsShown" save list so it never
        // prompts again.
        if (owned == total && GameOverModalController != null)
        {
            if (!CogUtil.SaveDataListContainsLong("cogRecipePromptsShown", recipeId))
            {
                CogUtil.AddToSaveDataList_long("cogRecipePromptsShown", recipeId);
                GameOverModalController.SetTutorial(CogGameOverModalController.TutorialType.Craft);
            }
        }
        
        // For example, 3 owned out of 4 reads "3 of 4 Components Acquired to Craft " followed by
        // the recipe name.
        string recipeReportLabel = owned.ToString() + " of " + total.ToString() + " Components Acquired to Craft " + recipeName;
        SetRecipeText(recipeReportLabel);
    }

    private void SetRecipeText(string displayText)
    {
        CogTextMesh thisMesh = CogTransform.parent.FindChild("RecipeLabel").GetComponent<CogTextMesh>();
        thisMesh.SetPreParsedText(displayText);
    }

    public void HideOkButton()
    {
        _hidingOkay = true;
        okButtonObject.SetActive(false);
    }

    protected override void OnDestroy()
    {
        // All six handlers are removed, including the two content handlers that are only
        // registered while a fetch is pending.
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogCardUnwrapped", OnUnWrapped);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentRequestFailed", OnContentFailed);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDragObjectSelected", OnDragObjectSelected);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "CogRecipeDetailsAvailable", OnRecipeDetailsAvailable);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogChecklistUpdated", OnChecklistUpdated);
        base.OnDestroy();
    }
}
