/*
 * Drives the end-of-game and end-of-turn modal: game-over entry points record who won, build
 * either an end-game or an acknowledge request, and show the outcome panel. Winners may pick a
 * reward crate or a discounted pack before the request is sent, while losers submit at once; the
 * server's reply arrives as a "cogGameEnded" notification and leads to the loot tray or a
 * no-rewards panel. Turn submissions share the same panels, with automatic resends on failure.
 * Closing the modal may open a pending tutorial screen, return to a menu, or resume a bot game's
 * turn cycle.
 */
using System;
using System.Collections.Generic;
using CogAvatar;
using CogNetwork;
using CogNetwork.GameService;
using CogNetwork.RewardService;
using CogNetwork.Shared;
using CogStore;
using Holoville.HOTween;
using UnityEngine;

public class CogGameOverModalController : CogMonoBehaviour
{
	/// <summary>
	/// Members are ordered None, Craft, Deck, Fusion, and SetTutorial relies on that order to keep
	/// only the highest pending tutorial.
	/// </summary>
	public enum TutorialType
	{
		None,
		Craft,
		Deck,
		Fusion
	}

	/// <summary>
	/// Reward product ids; SetLoserRewards and OnCrateButton write literal values equal to these
	/// rather than reading the constants, so editing a constant here alone does not change what is
	/// sent.
	/// </summary>
	public const long endTurnRewardId = 4001L;

	public const long endGameWinnerRewardId = 4003L;

	public const long endGameLoserRewardId = 4004L;

	public const long endGameLoserSpecialRewardId = 4005L;

	public const long endGameWinnerQuickRewardId = 50003L;

	public const long endGameLoserQuickRewardId = 4003L;

	private CogLootTray _lootTray;

	/// <summary>
	/// True when someone forfeited; it picks the forfeit label text and decides whether the failure
	/// panel's exit button navigates away or destroys the modal.
	/// </summary>
	private bool _gameForfeited;

	private bool _localWon;

	/// <summary>
	/// Records which request type _gameOverRequest holds: true for AcknowledgeGameRequest, false
	/// for EndGameRequest. Every cast of _gameOverRequest depends on this matching the last Setup
	/// call.
	/// </summary>
	private bool _gameAlreadyOver;

	private int _completedTurns;

	private Pack _rewardPack;

	private CogProduct discountedProduct;

	/// <summary>
	/// Non-null while a game-over is being handled; the game-over entry points return early when it
	/// is set, and it is cleared only when the server reports success.
	/// </summary>
	private CogMessage _gameOverRequest;

	/// <summary>
	/// Kept so a failed turn submission can be resent automatically or from the retry button;
	/// cleared once the turn succeeds.
	/// </summary>
	private SubmitTurnRequest _lastTurnRequested;

	/// <summary>
	/// The same value appears as a literal in SetDiscountedProduct and OnDiscountedPack.
	/// </summary>
	private const long discountedProductId = 61L;

	private int _submitRetryCount;

	/// <summary>
	/// Automatic resends allowed per turn, so a turn gets at most three sends before the failure
	/// panel appears.
	/// </summary>
	private int _submitRetryCountMax = 2;

	/// <summary>
	/// Set when end-turn rewards are shown, so Close knows to clear RewardsModalOpen on the
	/// serialization controller.
	/// </summary>
	private bool _delayingPlayback;

	private Transform _successContent;

	private Transform _failureContent;

	private Transform _loadingContent;

	private Transform _gameOverContent;

	private Transform _tutorialContent;

	private Transform _rewardChoices;

	private Transform _submittingGameLabel;

	private Transform _background;

	private GameObject _blocker;

	private TutorialType _currentTutorial;

	/// <summary>
	/// Child objects are found by name, so renaming any of them in the scene hierarchy breaks this
	/// lookup. The loot tray gets a back-reference to this controller, the buttons and the three
	/// notifications are wired, and the modal starts hidden before the discounted pack display and
	/// a balance refresh are set up.
	/// </summary>
	protected override void Awake()
	{
		_successContent = CogTransform.FindChild("SuccessContent");
		_failureContent = CogTransform.FindChild("FailureContent");
		_loadingContent = CogTransform.FindChild("LoadingContent");
		_gameOverContent = CogTransform.FindChild("GameOverContent");
		_tutorialContent = CogTransform.FindChild("TutorialContent");
		_rewardChoices = _gameOverContent.FindChild("RewardChoices");
		_submittingGameLabel = _gameOverContent.FindChild("SubmittingLabel");
		_background = CogTransform.FindChild("Background");
		_blocker = CogTransform.FindChild("Blocker").gameObject;
		_lootTray = _successContent.FindChild("LootTray").FindChild("Loot").FindChild("SlotContent")
			.GetComponent<CogLootTray>();
		_lootTray.GameOverModalController = this;
		_successContent.FindChild("LootTray").FindChild("Loot").FindChild("OkButton")
			.GetComponent<CogButton>()
			.ButtonPressedEvent += OnClose;
		_successContent.FindChild("NoRewards").GetComponent<CogButton>().ButtonPressedEvent += OnClose;
		_failureContent.FindChild("ExitButton").GetComponent<CogButton>().ButtonPressedEvent += OnExit;
		_failureContent.FindChild("RetryButton").GetComponent<CogButton>().ButtonPressedEvent += OnRetry;
		_rewardChoices.FindChild("CrateButton").GetComponent<CogButton>().ButtonPressedEvent += OnCrateButton;
		_rewardChoices.FindChild("DeluxeSet").GetComponent<CogButton>().ButtonPressedEvent += OnDiscountedPack;
		_tutorialContent.FindChild("GoButton").GetComponent<CogButton>().ButtonPressedEvent += OnTutorialConfirm;
		_tutorialContent.FindChild("DontGoButton").GetComponent<CogButton>().ButtonPressedEvent += OnTutorialCancel;
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGameEnded", OnGameEnded);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogProductsRetrieved", OnProductsRetrieved);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogBalancesRetrieved", OnBalancesRetrieved);
		Hide();
		SetDiscountedProduct();
		CogPlayerController.RequestBalanceRefresh();
		base.Awake();
	}

	public void GameOverViaWinner(CogCombatPlayerController winner, bool opponentForfeited = false)
	{
		// A second game-over call while one is pending is ignored, so the request is built and
		// sent only once.
		if (_gameOverRequest != null)
		{
			return;
		}
		_gameForfeited = opponentForfeited;
		// Falls back to playerOne when there is no local player.
		CogCombatPlayerController localPlayer = CogCombatController.Instance.LocalPlayer ?? CogCombatController.Instance.playerOne;
		_localWon = winner == localPlayer;
		_completedTurns = CogGamePhaseController.Instance.GetCompletedGameTurns;
		// When the game is no longer open, or a realtime replay is playing it back, the server
		// already knows the result, so the client only acknowledges it instead of reporting the
		// end.
		if (CogGameManager.Instance.GameStatus != EGameStatus.OPEN || (CogGameManager.Instance.RealtimePlayback && CogGamePhaseController.Instance != null && CogGamePhaseController.Instance.InPlayback))
		{
			SetupAcknowledgeRequest(CogGameManager.Instance.GameId);
		}
		else
		{
			SetupEndGameRequest(winner.UserId);
		}
		// Must run after a Setup call, because SetLoserRewards casts _gameOverRequest according to
		// _gameAlreadyOver.
		SetLoserRewards(CogCombatController.Instance.GetEnemyPlayer(winner));
		CogCombatPlayerController enemyPlayer = CogCombatController.Instance.GetEnemyPlayer(localPlayer);
		SetupGameOverDisplay(enemyPlayer.UserId, enemyPlayer.Username, 1.5f);
	}

	/// <summary>
	/// Used when the result comes from a forfeit, which the server already knows about, so it
	/// always builds an acknowledge request. The local player wins unless the forfeiter's id is the
	/// local user's.
	/// </summary>
	public void GameOverViaForfeit(long gameId, long forfeiterId, string opponentName, int completedTurns)
	{
		if (_gameOverRequest != null)
		{
			return;
		}
		_completedTurns = completedTurns;
		SetupAcknowledgeRequest(gameId);
		_gameForfeited = true;
		if (forfeiterId != CogPlayerController.Instance.Player.UserId)
		{
			_localWon = true;
		}
		else
		{
			_localWon = false;
		}
		SetupGameOverDisplay(forfeiterId, opponentName);
	}

	/// <summary>
	/// In bot games the winner id is sent only when the local player won, and null otherwise. This
	/// path has no pending-request guard, sets no loser products, and passes -1 as the opponent id
	/// for the avatar.
	/// </summary>
	public void BotGameOver(CogCombatPlayerController winner)
	{
		_gameForfeited = false;
		_localWon = winner.UserId == CogCombatController.Instance.LocalPlayer.UserId;
		long? winnerId = ((!_localWon) ? null : ((long?)winner.UserId));
		SetupEndGameRequest(winnerId);
		CogCombatPlayerController playerTwo = CogCombatController.Instance.playerTwo;
		SetupGameOverDisplay(-1L, playerTwo.Username, 1.5f);
	}

	/// <summary>
	/// Snapshots the serialized game state and delta at the moment of the call, so it must run
	/// after the final move has been applied.
	/// </summary>
	private void SetupEndGameRequest(long? winnerId)
	{
		_gameAlreadyOver = false;
		_gameOverRequest = new EndGameRequest();
		((EndGameRequest)_gameOverRequest).gameId = CogGameManager.Instance.GameId;
		((EndGameRequest)_gameOverRequest).gameState = CogCombatSerializationController.Instance.GetSerializedGameState();
		((EndGameRequest)_gameOverRequest).gameDelta = CogCombatSerializationController.Instance.GetSerializedGameDelta();
		((EndGameRequest)_gameOverRequest).winnerId = winnerId;
	}

	private void SetupAcknowledgeRequest(long gameId)
	{
		_gameAlreadyOver = true;
		_gameOverRequest = new AcknowledgeGameRequest();
		((AcknowledgeGameRequest)_gameOverRequest).gameId = gameId;
		((AcknowledgeGameRequest)_gameOverRequest).clientVersion = "1.0.10";
	}

	/// <summary>
	/// The opponent label's own TextMesh text serves as a template, and its "#Opponent#" token is
	/// replaced with the name. With a positive delay, DisplayGameOver runs later through Invoke by
	/// method name, so renaming that method silently breaks the delayed path.
	/// </summary>
	private void SetupGameOverDisplay(long opponentId, string opponentName, float delay = 0f)
	{
		CogAvatarDisplay avatarDisplay = _gameOverContent.FindChild("Header").FindChild("AvatarContent").FindChild("DisplayAvatar")
			.GetComponent<CogAvatarDisplay>();
		avatarDisplay.SetupWithPlayer(opponentId);
		CogTextMesh opponentLabel = _gameOverContent.FindChild("Header").FindChild("OpponentLabel2").GetComponent<CogTextMesh>();
		string text = _gameOverContent.FindChild("Header").FindChild("OpponentLabel2").GetComponent<TextMesh>()
			.text;
		opponentLabel.SetPreParsedText(text.Replace("#Opponent#", opponentName));
		if (_localWon)
		{
			_gameOverContent.FindChild("OutcomeLabel").GetComponent<CogTextMesh>().SetText("endgame.Victorious");
		}
		else
		{
			_gameOverContent.FindChild("OutcomeLabel").GetComponent<CogTextMesh>().SetText("endgame.Defeated");
		}
		_gameOverContent.FindChild("ForfeitedLabel").gameObject.SetActive(_gameForfeited);
		if (_gameForfeited)
		{
			_gameOverContent.FindChild("ForfeitedLabel").GetComponent<CogTextMesh>().SetText((!_localWon) ? "endgame.YouForfeited" : "endgame.OpponentForfeited");
		}
		if (delay > 0f)
		{
			Invoke("DisplayGameOver", delay);
		}
		else
		{
			DisplayGameOver();
		}
	}

	/// <summary>
	/// Winners go to the reward choice, while losers submit straight away with the loser products
	/// already set.
	/// </summary>
	protected void DisplayGameOver()
	{
		ShowContent(_gameOverContent);
		_submittingGameLabel.gameObject.SetActive(false);
		if (_localWon)
		{
			SetWinnerRewards();
		}
		else
		{
			FinalizeRewards();
		}
	}

	/// <summary>
	/// The product is 4003 for RankedQuick games and 4004 otherwise; the list is stored in the
	/// loser field of an end-game request, or in the single product list of an acknowledge request.
	/// </summary>
	private void SetLoserRewards(CogCombatPlayerController loser)
	{
		List<long> list = new List<long>();
		if (CogGameManager.Instance.CurrentGameType == CogConstants.GameType.RankedQuick)
		{
			list.Add(4003L);
		}
		else
		{
			list.Add(4004L);
		}
		if (!_gameAlreadyOver)
		{
			((EndGameRequest)_gameOverRequest).productIdsLoser = list;
		}
		else
		{
			((AcknowledgeGameRequest)_gameOverRequest).productIds = list;
		}
	}

	/// <summary>
	/// The reward choice is skipped for bot games and whenever completed turns do not exceed the
	/// server minimum; with a minimum of 3, a 3-turn game submits at once, while a 4-turn game
	/// shows the choices.
	/// </summary>
	private void SetWinnerRewards()
	{
		if (CogGameManager.Instance.BotGame || CogServerPropertiesController.Instance.GetIntForkey("game.minimumGameTurnsForReward") >= _completedTurns)
		{
			FinalizeRewards();
			return;
		}
		_rewardChoices.gameObject.SetActive(true);
		if (CogGameManager.Instance.CurrentGameType != CogConstants.GameType.RankedQuick)
		{
			_rewardChoices.FindChild("CrateButton/Scaler/CrateDescription/CrateLabel").GetComponent<CogTextMesh>().SetText("endgame.RewardCrate");
		}
		else
		{
			_rewardChoices.FindChild("CrateButton/Scaler/CrateDescription/CrateLabel").GetComponent<CogTextMesh>().SetText("endgame.DeluxeRewardCrate");
		}
	}

	/// <summary>
	/// Called from Awake and again whenever products or balances arrive. Without product 61, a
	/// loading label is shown instead of the deluxe button. With it, the button is enabled only
	/// when the player can afford it, and the get-crystals button appears otherwise. The server
	/// label overrides both label texts only when non-empty.
	/// </summary>
	private void SetDiscountedProduct()
	{
		discountedProduct = CogStoreController.Instance.GetProductInGroup(61L, EProductGroup.PACKS_SPECIAL);
		bool hasDiscountedProduct = discountedProduct != null;
		if (hasDiscountedProduct)
		{
			_rewardChoices.FindChild("DeluxeSet/CostLabel").GetComponent<CogTextMesh>().SetPreParsedText(discountedProduct.GetDisplayCost());
			string text = (string)CogServerPropertiesController.Instance.GetValueForKey("game.discountedPackLabel");
			if (!String.IsNullOrEmpty(text))
			{
				_rewardChoices.FindChild("DeluxeSet/Label").GetComponent<CogTextMesh>().SetPreParsedText(text);
				_rewardChoices.FindChild("DeluxeSet/LabelShadow").GetComponent<CogTextMesh>().SetPreParsedText(text);
			}
			bool playerCanAfford = CogStoreController.Instance.PlayerCanAfford(discountedProduct);
			_rewardChoices.FindChild("DeluxeSet").GetComponent<CogButton>().SetEnabled(playerCanAfford);
			_rewardChoices.FindChild("GetCrystalsButton").gameObject.SetActive(!playerCanAfford);
		}
		else
		{
			_rewardChoices.FindChild("GetCrystalsButton").gameObject.SetActive(false);
		}
		_rewardChoices.FindChild("DeluxeSet").gameObject.SetActive(hasDiscountedProduct);
		_rewardChoices.FindChild("LoadingDiscountLabel").gameObject.SetActive(!hasDiscountedProduct);
	}

	private void OnProductsRetrieved(Dictionary<string, object> notificationData)
	{
		// Only successful retrievals whose group value is 8 refresh the display.
		if ((bool)notificationData["success"] && (int)notificationData["group"] == 8)
		{
			SetDiscountedProduct();
		}
	}

	/// <summary>
	/// A RankedQuick win requests product 50003, and any other game type requests 4003; the choice
	/// then triggers submission.
	/// </summary>
	private void OnCrateButton(CogButton source)
	{
		List<long> list = new List<long>();
		list.Add((CogGameManager.Instance.CurrentGameType != CogConstants.GameType.RankedQuick) ? 4003 : 50003);
		if (!_gameAlreadyOver)
		{
			((EndGameRequest)_gameOverRequest).productIdsWinner = list;
		}
		else
		{
			((AcknowledgeGameRequest)_gameOverRequest).productIds = list;
		}
		FinalizeRewards();
	}

	private void OnDiscountedPack(CogButton source)
	{
		List<long> list = new List<long>();
		list.Add(61L);
		if (!_gameAlreadyOver)
		{
			((EndGameRequest)_gameOverRequest).productIdsWinner = list;
		}
		else
		{
			((AcknowledgeGameRequest)_gameOverRequest).productIds = list;
		}
		FinalizeRewards();
	}

	/// <summary>
	/// Hides the choice buttons, shows the submitting label, then sends the request.
	/// </summary>
	private void FinalizeRewards()
	{
		_rewardChoices.gameObject.SetActive(false);
		_submittingGameLabel.gameObject.SetActive(true);
		SubmitEndGameRequest();
	}

	/// <summary>
	/// Sending discards any pending tutorial, so only SetTutorial calls made after this point can
	/// affect what Close shows.
	/// </summary>
	public void SubmitEndGameRequest()
	{
		_submitRetryCount = 0;
		_currentTutorial = TutorialType.None;
		CogNetworkController.Instance.Send(_gameOverRequest);
	}

	private void OnGameEnded(Dictionary<string, object> notificationData)
	{
		if ((bool)notificationData["success"])
		{
			OnGameEndedSuccess(notificationData);
		}
		else
		{
			OnGameEndedFailure(notificationData);
		}
	}

	private void OnGameEndedSuccess(Dictionary<string, object> notificationData)
	{
		// Clearing the request re-enables the game-over entry points. The success panel is turned
		// on without hiding the game-over panel and the end-turn header is hidden; when there is
		// no "fulfillments" entry or the list is empty, the no-rewards view is shown.
		_gameOverRequest = null;
		_submittingGameLabel.gameObject.SetActive(false);
		_successContent.gameObject.SetActive(true);
		_successContent.FindChild("EndTurnHeader").gameObject.SetActive(false);
		List<Fulfillment> list = ((!notificationData.ContainsKey("fulfillments")) ? null : ((List<Fulfillment>)notificationData["fulfillments"]));
		if (list != null && list.Count > 0)
		{
			ShowFulfillments(list);
		}
		else
		{
			HandleNoRewards();
		}
	}

	/// <summary>
	/// Forfeited games label the exit button Cancel, because OnExit then destroys the modal instead
	/// of leaving the game.
	/// </summary>
	private void OnGameEndedFailure(Dictionary<string, object> notificationData)
	{
		CogTextMesh component = _failureContent.FindChild("ExitButton").FindChild("Label").GetComponent<CogTextMesh>();
		if (!_gameForfeited)
		{
			component.SetText("common.Exit");
		}
		else
		{
			component.SetText("common.Cancel");
		}
		ShowContent(_failureContent);
	}

	public void SetTurnSubmitted(bool success, List<Fulfillment> fulfillments)
	{
		if (success)
		{
			SetTurnSubmittedSuccess(fulfillments);
		}
		else
		{
			SetTurnSubmittedFailure();
		}
	}

	/// <summary>
	/// Turn rewards reuse the success panel with the end-turn header showing the opponent and hold
	/// replay playback through RewardsModalOpen until Close. With no rewards, a success message
	/// shows and Close runs after 1.25 seconds through Invoke by name.
	/// </summary>
	public void SetTurnSubmittedSuccess(List<Fulfillment> fulfillments)
	{
		_lastTurnRequested = null;
		if (fulfillments.Count > 0)
		{
			ShowContent(_successContent);
			CogCombatPlayerController otherPlayer = CogCombatUtil.GetOtherPlayer(CogCombatController.Instance.LocalPlayer);
			_successContent.FindChild("EndTurnHeader").FindChild("AvatarContent").FindChild("DisplayAvatar")
				.GetComponent<CogAvatarDisplay>()
				.SetupWithPlayer(otherPlayer.UserId);
			_successContent.FindChild("EndTurnHeader").FindChild("OpponentLabel2").GetComponent<CogTextMesh>()
				.SetPreParsedText(otherPlayer.Username);
			_successContent.FindChild("EndTurnHeader").gameObject.SetActive(true);
			_delayingPlayback = true;
			CogCombatSerializationController.Instance.RewardsModalOpen = true;
			ShowFulfillments(fulfillments);
		}
		else
		{
			CogTextMesh component = _loadingContent.FindChild("Label").GetComponent<CogTextMesh>();
			component.SetText("endgame.TurnSubmittedSuccess");
			Invoke("Close", 1.25f);
		}
	}

	public void SetTurnSubmittedFailure()
	{
		// Resends happen while the counter is below the maximum: failures one and two each resend,
		// and failure three shows the failure panel. The panel also appears at once when there is
		// no stored turn request.
		if (_submitRetryCount >= _submitRetryCountMax || _lastTurnRequested == null)
		{
			ShowContent(_failureContent);
			return;
		}
		_loadingContent.gameObject.SetActive(true);
		_submitRetryCount++;
		CogNetworkController.Instance.Send(_lastTurnRequested);
	}

	public void ShowSubmittingTurn(SubmitTurnRequest request)
	{
		_lastTurnRequested = request;
		_submitRetryCount = 0;
		// Timed and bot games use the combat GUI's own indicator; other games show the loading
		// panel with a fade on the blocker.
		if (CogGameManager.Instance.TimedGame || CogGameManager.Instance.BotGame)
		{
			CogCombatGuiController.Instance.ShowTimedSubmitting();
		}
		else
		{
			ShowContent(_loadingContent, true);
		}
	}

	/// <summary>
	/// HideContent runs first, so only one panel is visible at a time and the loot tray is emptied
	/// each time.
	/// </summary>
	private void ShowContent(Transform content, bool fade = false)
	{
		HideContent();
		_blocker.SetActive(true);
		content.gameObject.SetActive(true);
		_background.gameObject.SetActive(true);
		if (fade)
		{
			CogUtil.FadeRecursive(_blocker, 0.35f, 1f, 0f);
		}
	}

	public void Hide()
	{
		HideContent();
		// Fades the blocker with all-zero timing arguments before deactivating it.
		CogUtil.Fade(_blocker, 0f, 0f, 0f, null, null, "_Color");
		_blocker.SetActive(false);
	}

	private void HideContent()
	{
		_lootTray.Clear();
		_background.gameObject.SetActive(false);
		_successContent.gameObject.SetActive(false);
		_loadingContent.gameObject.SetActive(false);
		_failureContent.gameObject.SetActive(false);
		_gameOverContent.gameObject.SetActive(false);
		_tutorialContent.gameObject.SetActive(false);
	}

	/// <summary>
	/// Hides the no-rewards view and shows the slot area. Calling SetGeneralRewards with defaults
	/// hides the experience and gold row, and the tray is filled only when the list is non-empty.
	/// </summary>
	private void ShowFulfillments(List<Fulfillment> fulfillments)
	{
		_successContent.FindChild("NoRewards").gameObject.SetActive(false);
		_successContent.FindChild("LootTray").FindChild("Loot").FindChild("RedeemingLabel")
			.gameObject.SetActive(true);
		_successContent.FindChild("LootTray").FindChild("Loot").FindChild("SlotContent")
			.gameObject.SetActive(true);
		SetGeneralRewards();
		if (fulfillments != null && fulfillments.Count > 0)
		{
			_lootTray.Populate(fulfillments);
		}
		else
		{
			CogWindowController.Instance.DisplayOKDialog("ERROR", "Invalid entitlement id", "OK", false);
		}
	}

	/// <summary>
	/// When both amounts are zero, the row is hidden. Otherwise each amount is shown with a "+"
	/// prefix using CogUtil formatting, so exp 150 with gold 0 still shows both labels.
	/// </summary>
	public void SetGeneralRewards(int expEarned = 0, int goldEarned = 0)
	{
		Transform transform = _successContent.FindChild("GeneralRewards");
		if (expEarned == 0 && goldEarned == 0)
		{
			transform.gameObject.SetActive(false);
			return;
		}
		transform.gameObject.SetActive(true);
		transform.FindChild("Exp").FindChild("AmountLabel").GetComponent<CogTextMesh>()
			.SetPreParsedText("+" + CogUtil.GetFormattedString(expEarned));
		transform.FindChild("Currency").FindChild("Label").GetComponent<CogTextMesh>()
			.SetPreParsedText("+" + CogUtil.GetFormattedString(goldEarned));
	}

	private void HandleNoRewards()
	{
		_successContent.FindChild("GeneralRewards").gameObject.SetActive(false);
		_successContent.FindChild("LootTray").gameObject.SetActive(false);
		_successContent.FindChild("NoRewards").gameObject.SetActive(true);
	}

	/// <summary>
	/// A stored turn request takes priority over a pending game-over request; with neither, the
	/// button does nothing. The retry counter is not reset here.
	/// </summary>
	private void OnRetry(CogButton source)
	{
		if (_lastTurnRequested != null)
		{
			ShowContent(_loadingContent);
			CogNetworkController.Instance.Send(_lastTurnRequested);
		}
		else if (_gameOverRequest != null)
		{
			ShowContent(_gameOverContent);
			CogNetworkController.Instance.Send(_gameOverRequest);
		}
	}

	private void OnExit(CogButton source)
	{
		if (!_gameForfeited)
		{
			CogWindowController.GoToMenuPage(CogWindowController.Menus.CurrentGames);
		}
		else
		{
			CogUtil.DestroyWithNotification(base.gameObject, true);
		}
	}

	/// <summary>
	/// Only raises the pending tutorial: Craft followed by Deck leaves Deck, while Fusion followed
	/// by Craft stays Fusion.
	/// </summary>
	public void SetTutorial(TutorialType newType)
	{
		if (newType > _currentTutorial)
		{
			_currentTutorial = newType;
		}
	}

	/// <summary>
	/// The loot tray's OK button and the no-rewards button both come here; a pending tutorial is
	/// offered before closing.
	/// </summary>
	private void OnClose(CogButton source)
	{
		if (_currentTutorial == TutorialType.None)
		{
			Close();
		}
		else
		{
			ShowTutorialInfo();
		}
	}

	private void ShowTutorialInfo()
	{
		_successContent.gameObject.SetActive(false);
		// Deck is the default text, and Craft and Fusion override it; with None this method is not
		// reached from OnClose.
		string text = "endgame.DeckTutorial";
		if (_currentTutorial == TutorialType.Craft)
		{
			text = "endgame.ComponentTutorial";
		}
		else if (_currentTutorial == TutorialType.Fusion)
		{
			text = "endgame.FuseTutorial";
		}
		_tutorialContent.FindChild("TutorialLabel").GetComponent<CogTextMesh>().SetText(text);
		_tutorialContent.gameObject.SetActive(true);
	}

	private void OnTutorialCancel(CogButton source)
	{
		Close();
	}

	private void OnTutorialConfirm(CogButton source)
	{
		switch (_currentTutorial)
		{
		case TutorialType.Deck:
			CogWindowController.GoToMenuPage(CogWindowController.Menus.DeckManagement);
			break;
		case TutorialType.Craft:
			CogWindowController.GoToMenuPage(CogWindowController.Menus.ComponentCrafting);
			break;
		case TutorialType.Fusion:
			CogWindowController.GoToMenuPage(CogWindowController.Menus.CardFusion);
			break;
		default:
			Close();
			break;
		}
	}

	/// <summary>
	/// After a finished game, bot games open the campaign view and timed games return to the
	/// current games list, and neither hides the modal. Otherwise the modal hides, releases any
	/// playback hold, and restarts a waiting bot game's next turn.
	/// </summary>
	private void Close()
	{
		_currentTutorial = TutorialType.None;
		if (CogCombatController.Instance != null && CogCombatController.Instance.IsGameOver())
		{
			if (CogGameManager.Instance.BotGame)
			{
				LoadCampaignDetails();
				return;
			}
			if (CogGameManager.Instance.TimedGame)
			{
				CogWindowController.GoToMenuPage(CogWindowController.Menus.CurrentGames);
				return;
			}
		}
		Hide();
		if (_delayingPlayback)
		{
			CogCombatSerializationController.Instance.RewardsModalOpen = false;
		}
		if (CogGameManager.Instance.BotGame && CogGamePhaseController.Instance.currentPhase == CogGamePhaseController.Phase.Waiting)
		{
			CogGamePhaseController.Instance.SetupNewTurn();
			CogGamePhaseController.Instance.StartNextPhase();
		}
	}

	private void LoadCampaignDetails()
	{
		// Stays -1 when there is no goal, no content id, or no matching level or campaign.
		int campaignNumber = -1;
		if (CogGameManager.Instance.Goal != null && CogGameManager.Instance.Goal.contentId.HasValue)
		{
			CogLevelData level = CogDataManager.GetLevel(CogGameManager.Instance.Goal.contentId.Value);
			if (level != null)
			{
				CogCampaignData campaign = CogDataManager.GetCampaign(level.CampaignId);
				if (campaign != null)
				{
					campaignNumber = campaign.Number;
				}
			}
		}
		CogWindowController.GoToMenuPage(CogWindowController.Menus.CurrentGames, 4, campaignNumber);
	}

	/// <summary>
	/// Releases the playback hold in case the modal is destroyed while open, and removes the three
	/// listeners added in Awake.
	/// </summary>
	protected override void OnDestroy()
	{
		if (CogCombatSerializationController.Instance != null)
		{
			CogCombatSerializationController.Instance.RewardsModalOpen = false;
		}
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameEnded", OnGameEnded);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogProductsRetrieved", OnProductsRetrieved);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogBalancesRetrieved", OnBalancesRetrieved);
		base.OnDestroy();
	}

	/// <summary>
	/// Refreshes balances on return to the foreground; the reply reaches OnBalancesRetrieved, which
	/// re-checks whether the discounted pack is affordable.
	/// </summary>
	protected void OnApplicationFocus(bool foregrounded)
	{
		if (foregrounded)
		{
			CogPlayerController.RequestBalanceRefresh();
		}
	}

	protected void OnBalancesRetrieved(Dictionary<string, object> notificationData)
	{
		SetDiscountedProduct();
	}
}
