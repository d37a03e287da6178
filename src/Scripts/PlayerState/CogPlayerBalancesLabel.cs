/*
 * Shows the player's coin and crystal totals in two child text meshes, and hides the whole object
 * while balances are not retrieved or after logout. Awake caches the meshes. Start subscribes to
 * login, logout and balance notifications, then requests a refresh whose result arrives through
 * cogBalancesRetrieved.
 */
using System.Collections.Generic;
using UnityEngine;


public class CogPlayerBalancesLabel : CogMonoBehaviour {
	CogTextMesh coinsMesh;
	CogTextMesh crystalsMesh;

	protected override void Awake() {
		base.Awake();

		coinsMesh = CogTransform.FindChild("Coins").FindChild("CoinAmount").GetComponent<CogTextMesh>();
		crystalsMesh = CogTransform.FindChild("Crystals").FindChild("CrystalAmount").GetComponent<CogTextMesh>();
	}

	protected override void Start() {
		base.Start();

		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedIn", OnUserLoggedIn);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedOut", OnUserLoggedOut);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogBalancesRetrieved", OnBalancesRetrieved);

		// Requested after subscribing, so a cogBalancesRetrieved sent during this call is still
		// heard.
		CogPlayerController.RequestBalanceRefresh();
	}

	private void OnUserLoggedIn(Dictionary<string, object> notificationData) {
		// The handler ignores its argument and reads the balances from CogPlayerController, so
		// null is passed.
		OnBalancesRetrieved(null);
	}

	private void OnUserLoggedOut(Dictionary<string, object> notificationData) {
		UpdateCurrencies(false, 0, 0);
	}

	private void OnBalancesRetrieved(Dictionary<string, object> notificationData) {
		UpdateCurrencies(CogPlayerController.Instance.BalancesRetrieved, CogPlayerController.Instance.GetTotalCoins(), CogPlayerController.Instance.GetTotalCrystals());
	}

	private void UpdateCurrencies(bool show, int coins = 0, int crystals = 0) {
		// Deactivating the object hides both amounts; the texts are still written, so they are
		// current when the object is shown again.
		gameObject.SetActive(show);

		coinsMesh.SetPreParsedText(CogUtil.GetFormattedString(coins));
		crystalsMesh.SetPreParsedText(CogUtil.GetFormattedString(crystals));
	}

	protected override void OnDestroy() {
		base.OnDestroy();

		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedIn", OnUserLoggedIn);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedOut", OnUserLoggedOut);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogBalancesRetrieved", OnBalancesRetrieved);
	}
}
