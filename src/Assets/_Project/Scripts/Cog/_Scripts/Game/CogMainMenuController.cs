/*
 * Runs the main menu screen. It listens for login, profile, balance, game-list and card
 * notifications, and from them updates the profile banner, the currency labels, the new-cards
 * indicator and a badge counting games and challenges that need the player. Start registers the
 * listeners, logs in from saved data or treats an existing session as logged in, caches the badge
 * objects and picks a faction background. OnDestroy removes every listener this class may have
 * added. Game and challenge ids are gathered in two lists whose combined size drives the badge,
 * and _bannerShowing makes the badge slide in only once.
 */
using UnityEngine;
using CogNetwork;
using System.Collections.Generic;
using CogNetwork.MatchmakingService;

public class CogMainMenuController : CogMonoBehaviour {
	
	/// <summary>
	/// The loading dialog opened during authentication; ClearLoading or a new authentication closes
	/// it and sets this back to null.
	/// </summary>
	private GameObject _loadingDialog;
	
	private tk2dSprite notifyIcon;
	
	private GameObject newCardsNotify;
	private CogTextMesh newCardsText;

	/// <summary>
	/// Ids are only ever added in this class, so Contains checks keep out duplicates and the badge
	/// count never goes down.
	/// </summary>
	private List<long> _trackedMatches = new List<long>();
	private List<long> _trackedChallenges = new List<long>();
	/// <summary>
	/// Guards the slide-in so the badge moves only the first time the count goes above zero.
	/// </summary>
	private bool _bannerShowing = false;

	protected override void Start(){
		base.Start();
		
		CogCommonController.Instance.SetTargetFPS();
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogUserAuthenticating",ShowAuthentication);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogUserLoggedIn",OnUserLoggedIn);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogUserLoggedOut",OnUserLoggedOut);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogBalancesRetrieved",OnBalancesRetrieved);
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogProfileUpdated",OnProfileUpdated);

		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"QUIT", OnQuitPressed );
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogGamesListRetrieved", OnRetrievedGamesList);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogCardsListRetrieved", OnCardsUpdated);
		
		// The quit button is hidden; quitting arrives through the "QUIT" notification instead.
		var quitButton = CogTransform.FindChild("QuitButton");
		if(quitButton != null){
			quitButton.gameObject.SetActive(false);
		}

		ClearLoading();
		
		// With a live session, the logged-in handler runs directly with null data, which it does
		// not read.
		if(!CogSession.IsLoggedIn()) {
			AutoLogin();
		} else {
			OnUserLoggedIn(null);
		}
		
		// Cached for UpdateBannerCount and OnCardsUpdated; the badge starts hidden until a count
		// arrives.
		notifyIcon = CogTransform.FindChild("Buttons/Notify").GetComponent<tk2dSprite>();
		notifyIcon.gameObject.SetActive(false);

		newCardsNotify = CogTransform.FindChild("Buttons/CardsButton/NewCardsIndicator").gameObject;
		newCardsText = newCardsNotify.transform.FindChild("Label").GetComponent<CogTextMesh>();
		
		//Hide Lobby Chat Graphics
		if(CogLobbyChatGUIController.Instance != null){
			CogLobbyChatGUIController.Instance.ShowTab();
			CogLobbyChatGUIController.Instance.Close();
		}
	
		// pick a random faction background
		var artType = "mm_embercult";
		// Range with int arguments excludes the upper bound, so r is 1, 2 or 3: 1 gives briarwood,
		// 2 gives stonehold and 3 keeps embercult.
		var r = UnityEngine.Random.Range(1, 4);
		if(r == 1) {
			artType = "mm_briarwood";
		} else if(r == 2) {
			artType = "mm_stonehold";
		}
		
		var artLeftSprite = CogTransform.FindChild("FactionArt/FactionArtLeft").GetComponent<tk2dSprite>();
		artLeftSprite.spriteId = artLeftSprite.GetSpriteIdByName(artType);
	}

	private void AutoLogin() {
		// When a saved password exists, a login is requested with the last username; otherwise the
		// menu is put straight into its logged-out state.
		var username = CogSession.GetLastLoginUsername();
		var password = CogUtil.ReadSaveDataString( "cogPassword");
		if( password != null ){
			CogSession.Instance.RequestLogin(username, password, false);
		}else{
			OnUserLoggedOut(null);
		}
		
	}
		
	// handle instantiated window here
	private void ShowAuthentication(Dictionary<string,object> notificationData = null) {
		// Any dialog that is already open is closed first, so only one loading window exists at a
		// time.
		if(_loadingDialog != null) {
			CogWindowController.Instance.CloseWindow(_loadingDialog);
			_loadingDialog = null;
		}
		_loadingDialog = CogWindowController.Instance.OpenWindow("Menus/Dialogs/LoadingDialog", true, true);
		var loadingDialog = (CogLoadingDialog)_loadingDialog.GetComponent("CogLoadingDialog");
		loadingDialog.SetMessage("Logging in...");
	}
	
	private void OnUserLoggedIn(Dictionary<string,object> notificationData){
		ClearLoading();
		
		// Shows the name and rank first, then the currencies from whatever balances the player
		// controller already holds.
		UpdateProfileBanner(true);
		
		OnBalancesRetrieved(null);
		
		CogNetworkController.Instance.Send(CogCurrentGamesMenuController.CreateGameListRequest(EGameListFilter.OPEN,-1));
		
		CogChecklistController.Refresh();
	}
	
	private void OnUserLoggedOut(Dictionary<string,object> notificationData){
		
		ClearLoading();
		
		UpdateProfileBanner(false);

		// When logged out, the balances panel is hidden and both amounts are reset to 0.
		UpdateCurrencies(false,0,0);
		
	}
	
	private void OnProfileUpdated(Dictionary<string,object> notificationData){
		RefreshDivisionIcon(true);
		RefreshRankIcon(true);
	}
	
	private void OnBalancesRetrieved(Dictionary<string,object> notificationData){
		// The panel is shown only once the player controller reports its balances as retrieved;
		// until then it stays hidden.
		UpdateCurrencies(CogPlayerController.Instance.BalancesRetrieved, 
		                 CogPlayerController.Instance.GetTotalCoins(),
		                 CogPlayerController.Instance.GetTotalCrystals());
	}
	
	private void UpdateProfileBanner(bool loggedIn = false){
		UpdatePlayerName(loggedIn);
		RefreshDivisionIcon (loggedIn);
		RefreshRankIcon (loggedIn);
	}
	
	private void UpdatePlayerName(bool loggedIn = false){
		string username = null;
		if(loggedIn){
			username = CogPlayerController.Instance.Player.Username;
		}
		
		var userLabel = CogTransform.FindChild("ProfileInfo/PlayerName/Name").GetComponent<CogTextMesh>();
		var userLabelShadow = CogTransform.FindChild("ProfileInfo/PlayerName/NameShadow").GetComponent<CogTextMesh>();
		
		if(username == null){
			userLabel.SetText("main.NotLoggedIn",LocalizationSettings.LanguageFiles.Menus);
			userLabelShadow.SetText("main.NotLoggedIn",LocalizationSettings.LanguageFiles.Menus);
		} else {
			userLabel.SetPreParsedText(username);
			userLabelShadow.SetPreParsedText(username);
		}
	}
	
	protected void RefreshDivisionIcon(bool loggedIn = false){
		
		// The rank group is shown or hidden with the login state, and RefreshRankIcon repeats
		// this.
		CogTransform.FindChild("ProfileInfo/Rank").gameObject.SetActive(loggedIn);
		
		if (loggedIn){
			// A ranking of 0 or less hides the division icon.
			if(CogPlayerController.Instance.Player.Ranking > 0){
						
				CogTransform.FindChild("ProfileInfo/Rank/DivisionIcon").gameObject.SetActive(true);
				string spriteName = CogUtil.GetDivisionIconFromId(5);
				var divisionIcon = CogTransform.FindChild("ProfileInfo/Rank/DivisionIcon").GetComponent<tk2dSprite>();
				divisionIcon.spriteId = divisionIcon.GetSpriteIdByName(spriteName);
						
			} else {
				CogTransform.FindChild("ProfileInfo/Rank/DivisionIcon").gameObject.SetActive(false);
			}
		} else {			
			CogTransform.FindChild("ProfileInfo/Rank/DivisionIcon").gameObject.SetActive(false);
		}
		
	}
	
	protected void RefreshRankIcon(bool loggedIn = false){
		
		CogTransform.FindChild("ProfileInfo/Rank").gameObject.SetActive(loggedIn);
		
		if (loggedIn){
			
			if(CogPlayerController.Instance.Player.Ranking > 0){
				
				// The sprite name comes from the player's ranking, and the sprite id is resolved
				// from that name.
				string spriteName = CogUtil.GetRankIconFromRank(CogPlayerController.Instance.Player.Ranking);
				var rankIcon = CogTransform.FindChild("ProfileInfo/Rank/RankIcon").GetComponent<tk2dSprite>();
				rankIcon.spriteId = rankIcon.GetSpriteIdByName(spriteName);
			
			} else {
				CogTransform.FindChild("ProfileInfo/Rank/DivisionIcon").gameObject.SetActive(false);
			}
		} else {
			CogTransform.FindChild("ProfileInfo/Rank/DivisionIcon").gameObject.SetActive(false);
		}
		
	}
	
	private void UpdateCurrencies(bool show, int coins = 0, int crystals = 0){
		// The labels are written even when the panel is hidden, so they already hold the right
		// numbers when it is shown.
		Transform currenciesTransform = CogTransform.FindChild("ProfileInfo/Balances");
		currenciesTransform.gameObject.SetActive(show);
		
		CogTextMesh coinLabelObj = currenciesTransform.FindChild("Coins/CoinAmount").GetComponent<CogTextMesh>();
		CogTextMesh crystalLabelObj = currenciesTransform.FindChild("Crystals/CrystalAmount").GetComponent<CogTextMesh>();
		
		coinLabelObj.SetPreParsedText(CogUtil.GetFormattedString(coins));
		crystalLabelObj.SetPreParsedText(CogUtil.GetFormattedString(crystals));

	}
	
	private void ClearLoading() {
		if(_loadingDialog != null) {
			CogWindowController.Instance.CloseWindow(_loadingDialog);
			_loadingDialog = null;
		}
	}
	
	/// <summary>
	/// Expects the data to hold "games" and "challenges" keys; a missing key makes the dictionary
	/// indexer throw.
	/// </summary>
	private void OnRetrievedGamesList(Dictionary<string,object> notificationData){
		
		int count = 0;
		
		//track games
		
		if(notificationData["games"] != null && ((List<CogNetwork.GameService.Game>)notificationData["games"]).Count > 0) {
			foreach(var gameData in (List<CogNetwork.GameService.Game>)notificationData["games"]) {
				// Games of the Test type are never tracked.
				if (gameData.gameType.id == (int)CogConstants.GameType.Test){
					continue;
				}
				
				// Only games where it is the player's turn are tracked, each id at most once.
				if (gameData.currentTurn && !_trackedMatches.Contains(gameData.gameId)){
					_trackedMatches.Add(gameData.gameId);
					count ++;
				}
			}
		}
		
		//track challenges
		if(notificationData["challenges"] != null) {
			foreach(var challenge in (List<CogNetwork.GameService.Challenge>)notificationData["challenges"]) {
				
				// Only challenges the player did not create are tracked.
				if (challenge.creator == false && !_trackedChallenges.Contains(challenge.id)){
					_trackedChallenges.Add(challenge.id);
					count ++;
				}
			}
		}
		
		// The badge is refreshed before the live-game listeners below are registered, and each
		// games-list notification registers them again.
		UpdateBannerCount();
		
		//start watching for messages that will change the banner count
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogNotificationTurnsEnded", OnTurnEnded);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogNotificationMatchesFound", OnMatchesFound);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogNotificationChallengesReceived", OnChallengeReceived);
		
	}
	
	private void OnCardsUpdated(Dictionary<string,object> notificationData){
		// The value is unboxed straight to int, so the data must hold an int under "count"; a
		// count of zero leaves the indicator as it is.
		int count = (int)notificationData["count"];
		
		if (count == 0){
			return;
		}
		
		newCardsText.SetPreParsedText(count.ToString());
			
		CogScaleTransformBehavior scaler = newCardsNotify.GetComponent<CogScaleTransformBehavior>();
		// Slides the indicator 170 units right over 0.2 seconds with no delay, after its label has
		// been set to the count.
		scaler.TweenLocalPosition(scaler.localPosition,new Vector2(scaler.localPosition.x + 170, scaler.localPosition.y),0.2f,0f);		
	}
	
	private void OnLogoutPressed(CogButton source) {
		CogPlayerController.Instance.Logout();
	}
	
	private void OnQuitPressed(Dictionary<string,object> notificationData) {
		UnityEngine.Debug.Log("Closing Application");
		
		Application.Quit();		
	}

	
	private void OnTurnEnded(Dictionary<string,object> notificationData){
	
		// Each ended-turn game id joins the tracked matches unless already present, then the badge
		// is refreshed; found matches and received challenges follow the same pattern with their
		// own keys.
		var list = (List<CogNetwork.GameService.EndTurnNotification>)notificationData["turnsEnded"];
		foreach (var item in list) {
			if (!_trackedMatches.Contains(item.gameId)){
				_trackedMatches.Add(item.gameId);
			}
		}
		
		UpdateBannerCount();
	}
	
	private void OnMatchesFound(Dictionary<string,object> notificationData){
		var list = (List<MatchFoundNotification>)notificationData["matches"];
		foreach (var item in list) {
			if (!_trackedMatches.Contains(item.gameId)){
				_trackedMatches.Add(item.gameId);
			}
		}
		
		UpdateBannerCount();
	}
	
	private void OnChallengeReceived(Dictionary<string,object> notificationData){
		var list = (List<ChallengeReceivedNotification>)notificationData["challenges"];
		foreach (var item in list) {
			// Here challenges are keyed by gameQueueId, while the games list keys them by
			// challenge id, so both kinds of id share one list.
			if (!_trackedChallenges.Contains(item.gameQueueId)){
				_trackedChallenges.Add(item.gameQueueId);
			}
		}
		
		UpdateBannerCount();
	}
	
	private void UpdateBannerCount(){
		
		// Example: 2 tracked matches and 1 tracked challenge give a badge of 3.
		int count = _trackedMatches.Count + _trackedChallenges.Count;
		
		// A zero count leaves the badge untouched; nothing in this class hides it again.
		if (count > 0){
			
			CogTextMesh countLabel = CogTransform.FindChild("Buttons/Notify/NotifyLabel").GetComponent<CogTextMesh>();
			countLabel.SetText(count.ToString(),LocalizationSettings.LanguageFiles.Game);
			
			if (_bannerShowing == false){
				//show the banner
				notifyIcon.gameObject.SetActive(true);
				CogScaleTransformBehavior scaler = CogTransform.FindChild("Buttons/Notify").GetComponent<CogScaleTransformBehavior>();
				// Slides the badge 155 units right over 0.2 seconds, only on the first show.
				scaler.TweenLocalPosition(scaler.localPosition, new Vector2(scaler.localPosition.x + 155f, scaler.localPosition.y), 0.2f, 0f);
				
				_bannerShowing = true;
			}
			
		}
		
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		// Removes every listener that Start or OnRetrievedGamesList may have added, including the
		// three live-game ones, which exist only after a games list has arrived.
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogProfileUpdated",OnProfileUpdated);
		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogUserAuthenticating",ShowAuthentication);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogUserLoggedIn",OnUserLoggedIn);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogUserLoggedOut",OnUserLoggedOut);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogBalancesRetrieved",OnBalancesRetrieved);
		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"QUIT", OnQuitPressed );
		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogGamesListRetrieved", OnRetrievedGamesList);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogCardsListRetrieved", OnCardsUpdated);
		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogNotificationTurnsEnded", OnTurnEnded);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogNotificationMatchesFound", OnMatchesFound);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogNotificationChallengesReceived", OnChallengeReceived);
	}
}
