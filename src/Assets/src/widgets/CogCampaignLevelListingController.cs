/*
 * Drives one campaign level entry in a level list by adjusting the inherited play button, a
 * restart button and lock overlays according to whether the level is active, completed or has a
 * game in progress. Pressing play without a stored game opens bot deck selection for the level,
 * and with one it asks the server for that game's state. Restarting sends a forfeit request for
 * the stored game and waits for a forfeit notification. Both server exchanges register a
 * notification listener before sending and unregister it from the response handler, with a modal
 * dialog shown in between.
 */
using UnityEngine;
using CogNetwork.GameService;

public class CogCampaignLevelListingController : CogTutorialGameListingController {
	private bool _loadingGame;
	private GameObject _loadingModal;
	private CogButton _restartButton;
	private GameObject _forfeitingModal;

	protected override void Awake() {
		base.Awake();
		
		// Awake expects a child named RestartButton with a CogButton; pressing it runs
		// OnRestartLevel.
		_restartButton = CogTransform.FindChild("RestartButton").GetComponent<CogButton>();
		_restartButton.ButtonPressedEvent += OnRestartLevel;
	}

	public override void PopulateGameListing(CogLevelData data, bool completed, bool active, Game game) {
		base.PopulateGameListing(data, completed, active, game);

		// Only unfinished levels are relabelled Play here; completed ones keep the label the base
		// listing gave them.
		if (!completed) {
			_playButton.transform.FindChild("PlayLabel").GetComponent<CogTextMesh>().SetText("current.SinglePlayer.Play", LocalizationSettings.LanguageFiles.Menus);
		}

		if (active) {
			CogTransform.FindChild("BackgroundFade").gameObject.SetActive(false);
			CogTransform.FindChild("LockedLabel").gameObject.SetActive(false);
			// A game in progress changes Play to Resume and is the only case where restarting is
			// enabled.
			if (game != null) {
				_playButton.transform.FindChild("PlayLabel").GetComponent<CogTextMesh>().SetText("current.Campaign.Resume", LocalizationSettings.LanguageFiles.Menus);
				_restartButton.SetEnabled(true);
			} else {
				_restartButton.SetEnabled(false);
				// A completed level with no game in progress gets the blue button sprite, if the
				// play button has a sliced sprite.
				if (completed) {
					tk2dSlicedSprite buttonSprite = _playButton.GetComponent<tk2dSlicedSprite>();
					if (buttonSprite != null) {
						buttonSprite.spriteId = buttonSprite.GetSpriteIdByName("common_btn_blue");
					}
				}
			}
		} else {
			// Inactive levels hide both buttons and leave the fade and locked label visible.
			_playButton.gameObject.SetActive(false);
			_restartButton.gameObject.SetActive(false);
		}
	}
	
	protected override void OnPlayButton(CogButton source) {
		// With no stored game, play starts a new bot game through skirmish deck selection for this
		// level; otherwise the existing game is loaded.
		if (_game == null) {
			CogGameManager.Instance.CurrentGameType = CogConstants.GameType.Bot;
			CogHeroSelectionController.DeckSelectionType deckSelection = CogHeroSelectionController.DeckSelectionType.Skirmish;
			GameObject deckSelectDialog = CogWindowController.Instance.OpenWindow("Menus/DeckSelection/DeckSelection", false, false);
			CogHeroSelectionController deckSelectController = deckSelectDialog.GetComponent<CogHeroSelectionController>();
			
			deckSelectController.SetDeckSelectionType(deckSelection, _levelData);
		} else {
			SendGetGameRequest();
		}
	}
	
	private void OnRestartLevel(CogButton source) {
		if (_game != null) {
			// Listening starts before the request is sent so the reply cannot arrive unheard;
			// OnGameForfeited removes the listener whatever the outcome.
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGameForfeited", OnGameForfeited);

			ForfeitGameRequest request = new ForfeitGameRequest();
			request.gameId = _game.gameId;

			CogNetwork.CogNetworkController.Instance.Send(request);

			_forfeitingModal = CogWindowController.Instance.OpenWindow("Menus/Dialogs/LoadingDialog", true, true);
			_forfeitingModal.transform.FindChild("DialogBox/MessageLabel").GetComponent<CogTextMesh>().SetText("current.SinglePlayer.Forfeiting", LocalizationSettings.LanguageFiles.Menus);
		}
	}
	
	private void OnGameForfeited(System.Collections.Generic.Dictionary<string, object> notificationData) {
		bool success = (bool)notificationData["success"];

		// The forfeiting dialog closes on both success and failure.
		CogWindowController.Instance.CloseWindow(_forfeitingModal);
		_forfeitingModal = null;
		
		if (success) {
			// Clearing the game makes the next Play press open deck selection instead of resuming.
			_game = null;
			if (!_completed) {
				_playButton.transform.FindChild("PlayLabel").GetComponent<CogTextMesh>().SetText("current.SinglePlayer.Play", LocalizationSettings.LanguageFiles.Menus);
			} else {
				_playButton.transform.FindChild("PlayLabel").GetComponent<CogTextMesh>().SetText("current.SinglePlayer.Replay", LocalizationSettings.LanguageFiles.Menus);
			}
			_restartButton.SetEnabled(false);
		} else {
			CogWindowController.Instance.DisplayOKDialog("Error", (string)notificationData["error"], "Okay");
		}

		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameForfeited", OnGameForfeited);
	}

	private void SendGetGameRequest() {
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGameRetrieved", OnGameRetrieved);
		// This flag marks the retrieval as requested here; OnGameRetrieved ignores replies that
		// arrive while it is false.
		_loadingGame = true;
		_loadingModal = (GameObject)Instantiate(Resources.Load("Gui/LoadingGameModal"));
		_loadingModal.transform.FindChild("Background").FindChild("MessageLabel").GetComponent<CogTextMesh>().SetText("loadingGame", LocalizationSettings.LanguageFiles.Game);

		GetGameRequest request = new GetGameRequest();
		request.gameId = _game.gameId;
		// The ordinal is one less than the turn count, so a game with 5 turns asks for ordinal 4.
		request.ordinal = _game.turns - 1;
		request.clientVersion = "1.0.10";

		CogNetwork.CogNetworkController.Instance.Send(request);
	}

	private void OnGameRetrieved(System.Collections.Generic.Dictionary<string, object> notificationData) {
		// If the game was cleared, for instance by a forfeit, the reply is dropped and listening
		// stops.
		if (_game == null) {
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameRetrieved", OnGameRetrieved);
			return;
		}

		bool success = (bool)notificationData["success"];

		if (success) {
			// A successful reply for another game is ignored and the listener stays registered for
			// this game's reply.
			if (notificationData.ContainsKey("gameId") && (long)notificationData["gameId"] != _game.gameId) {
				return;
			}
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameRetrieved", OnGameRetrieved);

			if (!_loadingGame) {
				return;
			}
			
			// Only an OPEN game is loaded, by passing the whole notification on; any other status
			// removes the loading modal and leaves the game unloaded.
			CogNetwork.EGameStatus status = (CogNetwork.EGameStatus)(int)notificationData["status"];
			if (status == CogNetwork.EGameStatus.OPEN) {
				Debug.Log("Loading into game " + _game.gameId);
				CogGameManager.Instance.LoadGameFromRetrievalNotification(notificationData);
			} else {
				if (_loadingModal != null) {
					DestroyImmediate(_loadingModal);		
				}
				_loadingModal = null;
				Debug.Log("invalid status " + status);
			}
		} else {
			// The response may belong to a retrieve request for a different game
			if ((long)notificationData["gameId"] != _game.gameId) {
				return;
			}
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameRetrieved", OnGameRetrieved);
	
			if (!_loadingGame) {
				// We only process non-successful responses that came from requests we generate.  Otherwise, the
				// response could be a stale response that the server is just sending us for a different reason.
				return;
			}

			// The message comes from "error" if present, then from "status", and falls back to
			// UnknownError.
			string error = "UnknownError";

			if (notificationData.ContainsKey("error") && notificationData["error"] != null) {
				error = (string)notificationData["error"];
			} else if (notificationData.ContainsKey("status") && notificationData["status"] != null) {
				error = (string)notificationData["status"];
			}

			Debug.LogError("[ERROR] Retrieving Game on Current Game Listing: " + error);
			if (_loadingModal != null) {
				DestroyImmediate(_loadingModal);
			}
			_loadingModal = null;
			// Resetting the flag makes later unsolicited failure replies be ignored.
			_loadingGame = false;
		}
	}
}
