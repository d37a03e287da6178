/*
 * Drives a horizontal prize spinner whose child items are wrapped within a fixed-width viewport.
 * StartSpin sends an entitlement fulfillment request and starts every item spinning. The
 * fulfillment notification then picks the first pack of the first fulfillment and keeps any extra
 * packs in _remainingPacks. ReadPack maps the pack to a reward category, fetching card data first
 * if it is missing, then SetPrize computes each item's stop position and StopSpin is invoked after
 * a delay. SpinFinished offers a spin-again button while extra packs remain, and each press
 * replays the flow without a new request.
 */
using System.Collections.Generic;
using UnityEngine;
using CogNetwork.Shared;
using CogNetwork;
using Holoville.HOTween;

public class CogLootSpinner : CogMonoBehaviour
{
    private List<CogSpinnerItem> _rewards;
    private Pack _rewardPack;
    private List<Pack> _remainingPacks = new List<Pack>();
    private CogButton _spinAgainButton;
    
    public Vector2 CenterPosition = Vector2.zero;
    public float XPositionDifference = 100f;
    public float ViewportWidth = 800f;
    public int VisibleItems = 3;

    protected override void Awake()
    {
        base.Awake();
        
        // Sorting uses CogSpinnerItem's own comparison, so list indices follow that order;
        // SetPrize relies on those indices to lay items out.
        _rewards = new List<CogSpinnerItem>(CogTransform.GetComponentsInChildren<CogSpinnerItem>(true));
        _rewards.Sort();

        _spinAgainButton = CogTransform.parent.FindChild("SpinButton").GetComponent<CogButton>();
        _spinAgainButton.ButtonPressedEvent += OnSpinAgain;
    }

    protected override void Start()
    {
        base.Start();

        var rightLimit = CenterPosition.x + ViewportWidth / 2.0f;
        var leftLimit = CenterPosition.x - ViewportWidth / 2.0f;
        // With the defaults (center 0, spacing 100, width 800, 3 visible), the limits are 400 and
        // -400 and Floor(1.5) = 1 gives an offset of 100, passed along with its negation.
        var initialOffset = CenterPosition.x + XPositionDifference * Mathf.Floor(VisibleItems / 2.0f);
        foreach (var item in _rewards)
        {
            item.SetViewingInfo(rightLimit, leftLimit, ViewportWidth, initialOffset, -1.0f * initialOffset, XPositionDifference);
            item.Spinner = this;
        }

        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyFulfillmentReceived", OnFulfillment);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentRequestFailed", OnContentFailed);
    }

    /// <summary>
    /// An entitlement of -1 skips the network request, so only the spin animation restarts;
    /// OnSpinAgain uses this because its packs came from an earlier fulfillment.
    /// </summary>
    public void StartSpin(long entitlement)
    {
        if (entitlement != -1)
        {
            var request = new FulfillEntitlementRequest();
            var ids = new List<long>();
            ids.Add(entitlement);
            request.entitlementIds = ids;
            CogNetworkController.Instance.Send(request);
        }

        // Rebuilds the item list if it is still unset, so the loop below never runs on a null
        // list.
        if (null == _rewards)
        {
            _rewards = new List<CogSpinnerItem>(CogTransform.GetComponentsInChildren<CogSpinnerItem>(true));
            _rewards.Sort();
        }

        foreach (var item in _rewards)
        {
            item.StartSpin();
        }
    }

    /// <summary>
    /// Every item whose category matches receives the pack, and the last match becomes the one
    /// centered. A null pack is passed on the failure paths, with GoldCoins as the category to land
    /// on.
    /// </summary>
    public void SetPrize(CogConstants.RewardCrateCategories category, Pack rewardPack)
    {
        CogSpinnerItem foundItem = null;
        // set the pack for the item in the list that has the matching reward information
        foreach (var item in _rewards)
        {
            if (category == item.Category)
            {
                foundItem = item;
                item.PrizePack = rewardPack;
            }
        }
        if (null == foundItem)
        {
            Debug.LogWarning("Could not find item with category: " + category + " in the spinner");
            // With no match, the spinner lands on the first item, but no item receives the pack.
            foundItem = _rewards[0];
        }
        int finalIndex = _rewards.IndexOf(foundItem);

        // Positions are offsets from the winning item, wrapped once into [center - width/2, center
        // + width/2). Example with center 0, spacing 100, width 800 and finalIndex 2: ix 7 gives 0
        // - (2-7)*100 = 500, which is at least 400, so it becomes -300; ix 0 gives -200 and stays.
        for (var ix = 0; ix < _rewards.Count; ++ix)
        {
            var item = _rewards[ix];
            var position = this.CenterPosition.x - (finalIndex - ix) * XPositionDifference;
            if (position >= this.CenterPosition.x + (ViewportWidth / 2.0f))
            {
                position -= ViewportWidth;
            }
            if (position < this.CenterPosition.x - (ViewportWidth / 2.0f))
            {
                position += ViewportWidth;
            }
            item.FinalPosition = new Vector2(position, this.CenterPosition.y);
            position += XPositionDifference;
        }
    }

    public void StopSpin()
    {
        foreach (var item in _rewards)
        {
            item.FinalSpin = true;
        }
    }

    public void SpinFinished()
    {
        // Shows the button only while extra packs from the last fulfillment are left, otherwise
        // hides it.
        if (_remainingPacks.Count > 0)
        {
            _spinAgainButton.gameObject.SetActive(true);
            _spinAgainButton.SetEnabled(true, false);
            // The localized text must be set before the count is appended to the underlying
            // TextMesh. For example, two remaining packs add " (2)".
            _spinAgainButton.transform.FindChild("SpinLabel").GetComponent<CogTextMesh>().SetText("endgame.SpinAgain", LocalizationSettings.LanguageFiles.Menus);
            var labelMesh = _spinAgainButton.transform.FindChild("SpinLabel").GetComponent<TextMesh>();
            labelMesh.text += " (" + _remainingPacks.Count + ")";
        }
        else
        {
            _spinAgainButton.gameObject.SetActive(false);
        }
    }

    private void OnSpinAgain(CogButton source)
    {
        _spinAgainButton.SetEnabled(false, false);
        CogTransform.parent.FindChild("RedeemingLabel").gameObject.SetActive(true);
        CogTransform.parent.FindChild("OutcomeLabel").gameObject.SetActive(false);
        // The spin is restarted before the pack is read, so the delayed StopSpin scheduled by
        // ReadPack ends this new spin.
        StartSpin(-1L);
        var nextPack = _remainingPacks[0];
        _remainingPacks.Remove(nextPack);
        // The longer 2 second delay gives the replayed spin time to run before it stops.
        ReadPack(nextPack, 2.0f);
    }


    /// <summary>
    /// Fulfillment was received. Parses the result and sets the prize on the spinner
    /// </summary>
    private void OnFulfillment(Dictionary<string, object> notificationData)
    {
        var fulfillSuccessful = (bool)notificationData["success"];
        if (fulfillSuccessful == true)
        {
            // Only the first fulfillment and its first pack are shown straight away. When there
            // are more packs, the fulfillment's own list is kept, minus that first pack, for later
            // spins.
            var fulfillList = (List<Fulfillment>)notificationData["fulfillments"];
            var fulfillment = fulfillList[0];
            var rewards = fulfillment.packs[0];
            if (fulfillment.packs.Count > 1)
            {
                _remainingPacks = fulfillment.packs;
                _remainingPacks.Remove(rewards);
            }
            else
            {
                Debug.LogError("[ERROR] No packs");
            }
            ReadPack(rewards);
        }
        else
        {
            // On failure the spinner is settled on gold coins with no pack, stopped and its parent
            // hidden before the error dialog is shown.
            SetPrize(CogConstants.RewardCrateCategories.GoldCoins, null);
            StopSpin();
            CogTransform.parent.gameObject.SetActive(false);

            var error = (string)notificationData["error"];
            CogWindowController.Instance.DisplayOKDialog("Error", error, "OK", false, false);
        }
    }

    /// <summary>
    /// Determines what type of prize packet was received 
    /// Check to see if the content this item is needs to be downloaded
    /// </summary>
    /// <param name='rewards'>
    /// Reward info (rewards).
    /// </param>
    private void ReadPack(Pack rewards, float stopDelay = 1.0f)
    {
        // Card is the category used when the pack has no items, attributes or currencies.
        // Otherwise the first of these non-empty lists, checked in that order, decides the
        // category.
        var rewardCategory = CogConstants.RewardCrateCategories.Card;
        if (rewards.items.Count > 0)
        {
            var item = CogDataManager.GetCardData(rewards.items[0].id);
            if (null == item)
            {
                // check to see if this item needs to be downloaded
                var needsRetrieved = new List<long>();
                needsRetrieved.Add(rewards.items[0].id);
                // The pack is stored so OnContentReceived can finish the prize after the fetch.
                // That path stops after a fixed 1 second, so stopDelay is not carried through it.
                _rewardPack = rewards;
                CogDataManager.Fetch(needsRetrieved);
                return;
            }
            else
            {
                rewardCategory = GetRewardCrateCategoryForItem(item.CardType);
            }
        }
        else if (rewards.attributes.Count > 0)
        {
            rewardCategory = CogConstants.RewardCrateCategories.Exp;
        }
        else if (rewards.currencies.Count > 0)
        {
            rewardCategory = CogConstants.RewardCrateCategories.GoldCoins;
        }
        SetPrize(rewardCategory, rewards);
        // Unity calls StopSpin by name once stopDelay seconds have passed.
        Invoke("StopSpin", stopDelay);
    }

    /// <summary>
    /// Called when the item has been received
    /// </summary>
    private void OnContentReceived(Dictionary<string, object> notificationData)
    {
        if (null != _rewardPack)
        {
            // This completes the deferred ReadPack path, reading the first item of the stored pack
            // now that its card data should be cached.
            var item = CogDataManager.GetCardData(_rewardPack.items[0].id);
            var rewardCategory = GetRewardCrateCategoryForItem(item.CardType);
            SetPrize(rewardCategory, _rewardPack);
            Invoke("StopSpin", 1.0f);
        }
        else
        {
            Debug.LogError("[bjo] Reward pack is null");
        }
    }

    private void OnContentFailed(Dictionary<string, object> notificationData)
    {
        var error = (string)notificationData["error"];
        CogWindowController.Instance.DisplayOKDialog("Error", error, "OK", false, false);
        // This is the same settle-and-hide sequence as a failed fulfillment, with the dialog shown
        // first.
        SetPrize(CogConstants.RewardCrateCategories.GoldCoins, null);
        StopSpin();
        CogTransform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Component cards map to the Component category; every other card type maps to Card.
    /// </summary>
    private CogConstants.RewardCrateCategories GetRewardCrateCategoryForItem(CogConstants.CardType type)
    {
        CogConstants.RewardCrateCategories category;
        if (type == CogConstants.CardType.Component)
        {
            category = CogConstants.RewardCrateCategories.Component;
        }
        else
        {
            category = CogConstants.RewardCrateCategories.Card;
        }
        return category;
    }

    protected override void OnDestroy()
    {
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentRequestFailed", OnContentFailed);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyFulfillmentReceived", OnFulfillment);
        base.OnDestroy();
    }
}
