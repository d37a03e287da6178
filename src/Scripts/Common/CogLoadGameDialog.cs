/*
 * Loading window that fetches one game by GameId and routes it by status. Update sends a single
 * GetGameRequest once GameId is set, guarded by _loadingGame. OnGameRetrieved ignores responses
 * for other games and loads playable games through the game manager. For pending-forfeit games it
 * either shows the game-over modal directly at turn 0, or asks the player through a forfeit modal
 * whether to join or skip. OnLoadingMap updates the progress label.
 */
using UnityEngine;
using System.Collections.Generic;
using CogNetwork.GameService;
using CogNetwork;

public class CogLoadGameDialog : CogMonoBehaviour {
    /// <summary>
    /// Nothing is requested until this has a value, so it can be set after the window is created.
    /// </summary>
    public long? GameId;

    /// <summary>
    /// Set once the request is sent. Responses arriving while it is false are ignored, and the skip
    /// path resets it.
    /// </summary>
    private bool _loadingGame = false;
    private GameObject _showForfeitModal;
    private CogGameOverModalController _gameOverModalController;
    /// <summary>
    /// Held between showing the forfeit modal and the player's answer, then cleared.
    /// </summary>
    private Dictionary<string, object> _loadedGameNotification;
    private CogTextMesh _messageLabel;

    protected override void Awake()
    {
        base.Awake();
        this._messageLabel = (CogTextMesh)CogTransform.FindChild("DialogBox").FindChild("MessageLabel").GetComponent<CogTextMesh>();
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGameRetrieved", new CogNotificationController.RespondingFunc(OnGameRetrieved));
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogLoadingMap", new CogNotificationController.RespondingFunc(OnLoadingMap));
    }

    protected override void Start()
    {
        base.Start();
        this._messageLabel.SetText("loadingGame", LocalizationSettings.LanguageFiles.Game);
    }

    private void OnGameRetrieved(Dictionary<string,object> notificationData)
    {
        if (!this._loadingGame)
        {
            return;
        }

        // A response without a "gameId" key passes this filter.
        if (notificationData.ContainsKey("gameId") && (long)notificationData["gameId"] != this.GameId.Value)
        {
            return;
        }

        bool success = (bool)notificationData["success"];
        if (success)
        {
            bool currentTurn = (bool)notificationData["currentTurn"];
            // The status arrives as an int and is cast to the enum.
            EGameStatus status = (EGameStatus)((int)notificationData["status"]);
            int gameTurn = (int)notificationData["gameTurn"];

            // A pending forfeit at turn 0 skips the question and goes straight to game over. Later
            // turns ask the player.
            if (status == EGameStatus.PENDING_FORFEITED)
            {
                if (gameTurn == 0)
                {
                    ShowGameOverModalForfeit(notificationData);
                }
                else
                {
                    _loadedGameNotification = notificationData;
                    _showForfeitModal = CogWindowController.Instance.OpenWindow("Menus/CurrentGames/ShowForfeitGame", true, true);
                    _showForfeitModal.transform.FindChild("Blocker/NoButton").GetComponent<CogButton>().ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(OnSkipForfeitGame);
                    _showForfeitModal.transform.FindChild("Blocker/YesButton").GetComponent<CogButton>().ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(OnJoinForfeitGame);
                }


            }
            else if (status == EGameStatus.OPEN || (status == EGameStatus.PENDING_CLOSED && currentTurn))
            {
                // Reached for open games, or for pending-closed games when it is this player's
                // turn. Any other status is only logged and the window stays open.
                Debug.Log("Loading into game " + GameId);
                this._messageLabel.SetText("loadingDeck", LocalizationSettings.LanguageFiles.Game);
                CogGameManager.Instance.LoadGameFromRetrievalNotification(notificationData);
            }
            else
            {
                Debug.LogWarning("Invalid game status: " + status);
            }

        }
        else
        {
            // The error text falls back from "error" to "status" to this default. It is only
            // logged, and the window stays open.
            string errorMessage = "UnknownError";
            if (notificationData.ContainsKey("error") && notificationData["error"] != null)
            {
                errorMessage = (string)notificationData["error"];
            }
            else if (notificationData.ContainsKey("status") && notificationData["status"] != null)
            {
                errorMessage = (string)notificationData["status"];
            }

            Debug.LogError("[ERROR] Retrieving Game on Current Game Listing: " + errorMessage);

        }
    }

    private void OnLoadingMap(Dictionary<string, object> notificationData)
    {
        this._messageLabel.SetText("loadingMapScene", LocalizationSettings.LanguageFiles.Game);
    }

    /// <summary>
    /// First sends an open-games list request. It then reuses a game-over modal found by name, or
    /// opens one, and reports the forfeit.
    /// </summary>
    private void ShowGameOverModalForfeit(Dictionary<string, object> notificationData)
    {
        GameListRequest request = new GameListRequest()
        {
            open = true
        };
        CogNetworkController.Instance.Send(request);

        if (_gameOverModalController == null)
        {
            //create and initialize Game Over Modal   
            GameObject gameOverGameObject = GetGameOverModal();
            if (gameOverGameObject == null)
            {
                gameOverGameObject = CogWindowController.Instance.OpenWindow("Menus/EndGame/GameOverModal", true, true);
            }
            _gameOverModalController = gameOverGameObject.GetComponent<CogGameOverModalController>();
        }



        // When a winner is given and it is not this player, this player's id is passed. Otherwise
        // (no winner key, a null winner, or this player as winner) the opponent's id is passed.
        if (notificationData.ContainsKey("winnerId") && notificationData["winnerId"] != null && (long)notificationData["winnerId"] != CogPlayerController.Instance.Player.UserId)
        {
            _gameOverModalController.GameOverViaForfeit(this.GameId.Value, CogPlayerController.Instance.Player.UserId, (string)notificationData["opponentName"],
                (int)notificationData["gameTurn"]);
        }
        else
        {
            _gameOverModalController.GameOverViaForfeit(this.GameId.Value, (long)notificationData["opponentUserId"], (string)notificationData["opponentName"],
                (int)notificationData["gameTurn"]);
        }

    }

    /// <summary>
    /// Shows game over for the saved notification, closes the forfeit modal, clears the loading
    /// state and closes this window.
    /// </summary>
    private void OnSkipForfeitGame(CogButton source)
    {
        if (this._loadedGameNotification != null)
        {
            ShowGameOverModalForfeit(this._loadedGameNotification);
            CloseShowForfeit();
            _loadedGameNotification = null;
            _loadingGame = false;
            CogWindowController.Instance.CloseWindow(this.gameObject);
        }

    }

    /// <summary>
    /// Loads the saved game despite its forfeit status, then closes the forfeit modal and this
    /// window.
    /// </summary>
    private void OnJoinForfeitGame(CogButton source)
    {
        if (this._loadedGameNotification != null)
        {
            CogGameManager.Instance.LoadGameFromRetrievalNotification(this._loadedGameNotification);
            CloseShowForfeit();
            _loadedGameNotification = null;
            this._messageLabel.SetText("loadingGame", LocalizationSettings.LanguageFiles.Game);
            CogWindowController.Instance.CloseWindow(this.gameObject);
        }

    }


    /// <summary>
    /// Clearing the field after DestroyImmediate makes a second call do nothing.
    /// </summary>
    private void CloseShowForfeit()
    {
        if (this._showForfeitModal != null)
        {
            DestroyImmediate(this._showForfeitModal);
            this._showForfeitModal = null;
        }
    }

    /// <summary>
    /// Also tries the "(Clone)" name that Unity gives to instantiated copies.
    /// </summary>
    protected GameObject GetGameOverModal()
    {
        GameObject gameOverGameObject = GameObject.Find("GameOverModal");
        if (gameOverGameObject == null)
        {
            gameOverGameObject = GameObject.Find("GameOverModal(Clone)");
        }

        return gameOverGameObject;
    }

    /// <summary>
    /// Runs every frame, but the flag limits it to one request while _loadingGame stays true. The
    /// ordinal of -1 is passed as is.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (!_loadingGame && GameId != null)
        {
            _loadingGame = true;
            CogNetworkController.Instance.Send(new GetGameRequest()
            {
                gameId = this.GameId.Value,
                ordinal = -1,
                clientVersion = "1.0.10"
            });
        }
    }

    /// <summary>
    /// Removes both subscriptions made in Awake.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameRetrieved", new CogNotificationController.RespondingFunc(OnGameRetrieved));
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogLoadingMap", new CogNotificationController.RespondingFunc(OnLoadingMap));
    }
}
