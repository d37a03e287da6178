/*
 * Refreshes the player's balances when the app comes back to the foreground, but only if a
 * subclass overrides ShouldCheckForBalanceChange to return true. If a purchase website was opened
 * since the last check, it also opens a wallet modal in its "updating" state. Start subscribes to
 * two notifications. OnBalancesRetrieved reads the added coin and crystal counts and schedules
 * ShowBalancesRefreshed, so the modal stays up at least MIN_BALANCE_MODAL_TIME seconds.
 * ShowBalancesRefreshed either fills in the gained amounts or closes the modal, and OnDestroy
 * removes both listeners.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogBalanceSensitiveMenuController : CogMonoBehaviour
{
    /// <summary>
    /// Set by the "cogPurchaseWebsiteOpened" notification and cleared on the next foreground check.
    /// It decides whether that check opens the modal or refreshes silently.
    /// </summary>
    protected bool visitedPurchaseWebsite;
	
	/// <summary>
	/// While this is non-null, OnApplicationFocus starts no new refresh. OnBalancesRetrieved also
	/// ignores results unless a modal is held here.
	/// </summary>
	protected GameObject _balanceRefreshModal;
	/// <summary>
	/// Uses realtimeSinceStartup, which ignores Time.timeScale, so a paused game does not stretch
	/// the minimum modal time.
	/// </summary>
	protected float _balanceRefreshStartTime;
	private const float MIN_BALANCE_MODAL_TIME = 1.0f;
	protected int _coinsAddedOnBalanceRefresh;
	protected int _crystalsAddedOnBalanceRefresh;
	
	protected override void Start()
	{
		base.Start();

        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogPurchaseWebsiteOpened", OnPurchaseWebsiteOpened);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogBalancesRetrieved", OnBalancesRetrieved);
	}
	
	protected void OnPurchaseWebsiteOpened(Dictionary<string, object> notificationData)
	{
		visitedPurchaseWebsite = true;
	}
	
	protected void OnApplicationFocus(bool foregrounded)
	{
		// The refresh request goes out on every qualifying foreground, even without a website
		// visit. Only the modal depends on visitedPurchaseWebsite.
		if (foregrounded && ShouldCheckForBalanceChange() && _balanceRefreshModal == null)
		{
			if (visitedPurchaseWebsite)
			{
				visitedPurchaseWebsite = false;
				
				_balanceRefreshStartTime = Time.realtimeSinceStartup;
				
				_balanceRefreshModal = CogWindowController.Instance.OpenWindow(CogWindowController.Modals.WalletUpdated);
				// Opens in the "updating" state. ShowBalancesRefreshed swaps these two panels once
				// the results arrive.
				_balanceRefreshModal.transform.FindChild("DialogBox").FindChild("UpdatingContent").gameObject.SetActive(true);
				_balanceRefreshModal.transform.FindChild("DialogBox").FindChild("UpdatedContent").gameObject.SetActive(false);
			}
			
			CogPlayerController.RequestBalanceRefresh();
		}
	}
	
	protected void OnBalancesRetrieved(Dictionary<string, object> notificationData)
	{
		if (_balanceRefreshModal != null)
		{
			// The payload must hold both keys as boxed ints. A missing key throws
			// KeyNotFoundException and a different boxed type throws InvalidCastException.
			_coinsAddedOnBalanceRefresh = (int)notificationData["coinsAdded"];
			_crystalsAddedOnBalanceRefresh = (int)notificationData["crystalsAdded"];
			
			float timeSinceStarted = Time.realtimeSinceStartup - _balanceRefreshStartTime;
			// Pads the wait up to one second. If results arrive 0.3 s after the modal opened,
			// delay is 0.7 s; after 1.5 s, delay is 0.
			float delay = (timeSinceStarted < MIN_BALANCE_MODAL_TIME) ? MIN_BALANCE_MODAL_TIME - timeSinceStarted : 0.0f;
			
			// Invoke finds the method by its string name on this component, so renaming
			// ShowBalancesRefreshed breaks this call silently.
			Invoke("ShowBalancesRefreshed", delay);
		}
	}
	
	protected void ShowBalancesRefreshed()
	{
		// If neither amount is positive, the modal just closes and no gains are shown.
		if (_coinsAddedOnBalanceRefresh > 0 || _crystalsAddedOnBalanceRefresh > 0)
		{
			CogEventController.Instance.DispatchEvent("Purchase.BalanceRefresh", _coinsAddedOnBalanceRefresh.ToString(), _crystalsAddedOnBalanceRefresh.ToString());

			//refresh balance modal, and show these numbers
			_balanceRefreshModal.transform.FindChild("DialogBox").FindChild("UpdatedContent").FindChild("Coins").FindChild("Label").GetComponent<CogTextMesh>().SetPreParsedText("+ " + _coinsAddedOnBalanceRefresh.ToString());
			_balanceRefreshModal.transform.FindChild("DialogBox").FindChild("UpdatedContent").FindChild("Crystals").FindChild("Label").GetComponent<CogTextMesh>().SetPreParsedText("+ " + _crystalsAddedOnBalanceRefresh.ToString());
			_balanceRefreshModal.transform.FindChild("DialogBox").FindChild("UpdatingContent").gameObject.SetActive(false);
			_balanceRefreshModal.transform.FindChild("DialogBox").FindChild("UpdatedContent").gameObject.SetActive(true);
			
			// The purchase dialog is closed only when something was actually added.
			CogStoreController.Instance.ClosePurchaseDialog();
		}
		else
		{
			//close modal
			CogWindowController.Instance.CloseWindow(_balanceRefreshModal);
		}
	}

    /// <summary>
    /// If true, will refresh balances and show a modal when app is foregrounded
    /// </summary>
    protected virtual bool ShouldCheckForBalanceChange()
    {
        // The default opts out, so the foreground refresh never runs unless a subclass overrides
        // this.
        return false;
    }
    
    protected override void OnDestroy()
    {
        // Mirrors the two subscriptions made in Start.
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogPurchaseWebsiteOpened", OnPurchaseWebsiteOpened);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogBalancesRetrieved", OnBalancesRetrieved);

        base.OnDestroy();
    }
}
