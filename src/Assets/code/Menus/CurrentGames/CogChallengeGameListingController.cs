using UnityEngine;
using SmoothMoves;
using CogNetwork;
using CogNetwork.GameService;
using System.Collections.Generic;

public class CogChallengeGameListingController : CogDraggableObject
{
    public Challenge GameInfo { get; protected set; }

    // Keep track of the game we are loading when retrieving the game.
    private long _gameId;

    private GameObject _loadingModal;

    // Use for initialization
    protected override void Start()
    {
        base.Start();

        CogButton acceptButton = CogTransform.FindChild("CurrentContent").FindChild("AcceptButton").GetComponent<CogButton>();
        acceptButton.ButtonPressedEvent += OnAcceptPressed;

        CogButton declineButton = CogTransform.FindChild("CurrentContent").FindChild("DeclineButton").GetComponent<CogButton>();
        declineButton.ButtonPressedEvent += OnDeclinePressed;
    }

    protected override void Awake()
    {
        base.Awake();

        // receive callbacks for game retrieval
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGameRetrieved", OnGameRetrieved);

        // receive notification when challenge is accepted.
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogChallengeAccepted", OnChallengeAccepted);
    }

    public void PopulateGameListing(Challenge challenge)
    {
        GameInfo = challenge;

        ((CogAvatarDisplay)GetComponentInChildren(typeof(CogAvatarDisplay))).SetupWithAvatarId(GameInfo.avatarId);

        //Get the Opponent's Name
        CogTextMesh opponentName = CogTransform.FindChild("OpponentLabel").GetComponent<CogTextMesh>();

        if (GameInfo.opponent == null)
            opponentName.SetPreParsedText("UNKNOWN");
        else
            opponentName.SetPreParsedText(GameInfo.opponent);

        CogButton declineButton = CogTransform.FindChild("CurrentContent").FindChild("AcceptButton").GetComponent<CogButton>();

        if (challenge != null && challenge.gameType != null && challenge.gameType.id == 102)
        {
            CogTransform.FindChild("ChallengeLabel").gameObject.SetActive(false);
            CogTransform.FindChild("TimedChallengeLabel").gameObject.SetActive(true);
        }

        declineButton.gameObject.SetActive(!challenge.creator);
    }

    #region Button Events

    private void OnAcceptPressed(CogButton source)
    {
        CogGameManager.Instance.GameId = GameInfo.id;

        GameObject deckPopup = CogWindowController.Instance.OpenWindow("Menus/DeckSelection/DeckSelection", false, false);
        CogHeroSelectionController deckSelectionController = deckPopup.GetComponent<CogHeroSelectionController>();
        deckSelectionController.SetDeckSelectionType(CogHeroSelectionController.DeckSelectionType.ChallengeAccept);
    }

    private void OnDeclinePressed(CogButton source)
    {
        if (GameInfo.creator)
            CogGameQueueController.Instance.RescindChallenge(GameInfo.id);
        else
            CogGameQueueController.Instance.DeclineChallenge(GameInfo.id);
    }

    #endregion

    #region Event listeners

    // wait for Challenge acceptance attempt
    private void OnChallengeAccepted(Dictionary<string, object> notificationData)
    {
        bool retrieveGame = true;

        if ((bool)(notificationData["success"]) && (long)notificationData["challengeId"] == GameInfo.id)
        {
            // check we were given a reference to the game, that it was the current turn player.
            if (notificationData["gameId"] != null && (long)notificationData["gameId"] > 0 && (GameInfo.gameType.id == 102 || (bool?)notificationData["currentTurn"] == retrieveGame))
            {
                _loadingModal = (GameObject)Instantiate(Resources.Load("Gui/LoadingGameModal"));

                // set modal text to be loading game
                _loadingModal.transform.FindChild("Background").FindChild("MessageLabel").GetComponent<CogTextMesh>().SetText("loadingGame", LocalizationSettings.LanguageFiles.Game);

                // hold onto the game id
                _gameId = (long)notificationData["gameId"];

                GetGameRequest request = new GetGameRequest();
                request.gameId = _gameId;
                request.ordinal = -1;
                request.clientVersion = "1.0.10";

                CogNetworkController.Instance.Send(request);
            }
            else
            {
                myDragArea.RemoveEntry(this, true);
                CogNotificationController.Instance.SendNotification("cogRefreshCurrentGames");
            }
        }

        // else ignore this notification
    }

    // wait for game waiter
    private void OnGameRetrieved(Dictionary<string, object> notificationData)
    {
        
        if ((bool)(notificationData["success"]))
        {
            // ignore game retrieved notifications that are not from this resource
            if ((long)notificationData["gameId"] != _gameId)
                return;

            bool activeGame = (bool)(notificationData["currentTurn"]);
            EGameStatus gameStatus = (EGameStatus)((int)notificationData["status"]);

            // ignore message if it's a pending
            if (gameStatus == EGameStatus.OPEN && !activeGame)
            {
                return;
            }

            if (gameStatus == EGameStatus.OPEN || (gameStatus == EGameStatus.PENDING_CLOSED && activeGame))
            {
                // load the game
                Debug.Log("Loading into game " + _gameId);
                CogGameManager.Instance.LoadGameFromRetrievalNotification(notificationData);
            }
            else
            {
                // kill the loading game modal
                if (_loadingModal != null)
                    DestroyImmediate(_loadingModal);

                _loadingModal = null;

                Debug.Log("invalid status " + gameStatus);
            }
        }
        else
        {
            // ignore game retrieved notifications that are not from this resource
            if ((long)notificationData["gameId"] != _gameId)
                return;

            string error = "UnknownError";

            if (notificationData.ContainsKey("error") && notificationData["error"] != null)
            {
                error = (string)notificationData["error"];
            }
            else if (notificationData.ContainsKey("status") && notificationData["status"] != null)
            {
                error = (string)notificationData["status"];
            }
            
            // display an error
            Debug.LogError("[ERROR] Retrieving Game on Current Game Listing: " + error);

            // kill the loading game modal
            if (_loadingModal != null)
                DestroyImmediate(_loadingModal);

            _loadingModal = null;
        }
    }

    public override int CompareTo(CogDraggableObject obj)
    {
        if (obj is CogCallToActionGameListingController)
            return 1;

        if (obj is CogChallengeGameListingController)
        {
            CogChallengeGameListingController other = obj as CogChallengeGameListingController;

            if (GameInfo.dateCreated > other.GameInfo.dateCreated)
                return 1;
            else if (GameInfo.dateCreated == other.GameInfo.dateCreated)
                return 0;
        }
        else if (obj is CogCurrentGameListingController)
        {
            CogCurrentGameListingController other = obj as CogCurrentGameListingController;

            if (other.Queued)
                return -1;

            if (other.GameInfo.currentTurn)
                return 1;
        }

        return -1;
    }

    #endregion

    #region Clean up

    // Clean up member variables when object is destroyed.
    protected override void OnDestroy()
    {
        base.OnDestroy();

        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameRetrieved", OnGameRetrieved);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogChallengeAccepted", OnChallengeAccepted);
    }

    #endregion
}
