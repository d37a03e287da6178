using UnityEngine;
using System;
using SmoothMoves;
using CogNetwork;
using CogNetwork.GameService;
using System.Collections.Generic;

public class CogCurrentGameListingController : CogDraggableObject 
{
    private CogButton _playButton;

    public Game GameInfo { get; protected set; }

    public bool Completed { get; protected set; }

    public CogConstants.GameType gameType { get { return (CogConstants.GameType)GameInfo.gameType.id; } }

    private GameObject _loadingModal;
    private GameObject _forfeitController;

    public bool Queued = false;

    public bool Won = false;


    // Keep track of the notifiaction we intercept so we can access it later
    private Dictionary<string, object> _loadedGameNotification;

    /// <summary>
    /// Use this for initialization.
    /// </summary>
    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Use this for early initialization.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogOnForfeit", OnForfeit);
    }
    
    #region Populate

    public void PopulateGameListing(Game game, bool ranked, bool completed)
    {
        _playButton = CogTransform.FindChild("CurrentContent").FindChild("PlayButton").GetComponent<CogButton>();
        _playButton.ButtonPressedEvent += OnPlayPressed;

        GameInfo = game;

        Won = game.won;
        Completed = completed;

        // Set the Game Date Created
        SetDateCreated(game.dateCreated);

        // Set the Timestamp
        SetTimeSinceTurnTaken(game.dateModified);

        // Set Opponets Displayed Avatar
        ((CogAvatarDisplay)GetComponentInChildren(typeof(CogAvatarDisplay))).SetupWithAvatarId(GameInfo.avatarId);

        // Get the Opponent's Name
        CogTextMesh opponentName = CogTransform.FindChild("OpponentLabel").GetComponent<CogTextMesh>();

        if (GameInfo.opponent == null)
            opponentName.SetPreParsedText("UNKNOWN");
        else
            opponentName.SetPreParsedText(GameInfo.opponent);

        if (!ranked)
        {
            CogTransform.FindChild("RankedBanner").gameObject.SetActive(false);
        } 
        else 
        {
            CogTransform.FindChild("CompletedContent").FindChild("DefeatContent").FindChild("PlayButton").gameObject.SetActive(false);
        }

        if(gameType == CogConstants.GameType.Bot)
        {
            CogTransform.FindChild("CurrentContent").FindChild("PlayButton").gameObject.SetActive(true);
            CogTransform.FindChild("CurrentContent").FindChild("WaitingLabel").gameObject.SetActive(false);
        }
        else
        {
            CogTransform.FindChild("CurrentContent").FindChild("PlayButton").gameObject.SetActive(GameInfo.currentTurn);
            CogTransform.FindChild("CurrentContent").FindChild("WaitingLabel").gameObject.SetActive(!GameInfo.currentTurn);
        }

        CogTransform.FindChild("TimedIcon").gameObject.SetActive(game.gameType.id == 102 || game.gameType.id == 101);

        if (!completed)
        {
            CogTransform.FindChild("CompletedContent").gameObject.SetActive(false);

            CogTransform.FindChild("CurrentContent").FindChild("TurnCount").GetComponent<CogTextMesh>().SetText("current.Turn", LocalizationSettings.LanguageFiles.Menus, GameInfo.turns + 1);

            if(game.status == 1)
            {
                CogTransform.FindChild("CurrentContent").FindChild("ForfeitButton").GetComponent<CogButton>().ButtonPressedEvent += OnForfeitButton;
            }
            else
            {
                CogTransform.FindChild("CurrentContent").FindChild("ForfeitButton").gameObject.SetActive(false);
            }
        }
        else
        {
            CogTransform.FindChild("CurrentContent").gameObject.SetActive(false);

            if (Won) 
            {
                GameObject winBanner = CogTransform.FindChild("CompletedContent").FindChild("DefeatContent").gameObject;
                winBanner.SetActive(false);
                CogTextMesh winResultDate = winBanner.transform.FindChild("ResultBanner").FindChild("ResultDate").GetComponent<CogTextMesh>();
                winResultDate.SetText("" + game.dateModified,LocalizationSettings.LanguageFiles.Game);
            } 
            else 
            {
                GameObject lossBanner = CogTransform.FindChild("CompletedContent").FindChild("VictoryContent").gameObject;
                lossBanner.SetActive(false);
                CogTextMesh lossResultDate = lossBanner.transform.FindChild("ResultBanner").FindChild("ResultDate").GetComponent<CogTextMesh>();
                lossResultDate.SetText("" + game.dateModified, LocalizationSettings.LanguageFiles.Game);
            }
        }

        // Fetch the goal's level if it is not loaded yet.
        if (game.goal != null && game.goal.contentId != null && CogDataManager.GetLevel((long)game.goal.contentId) == null)
        {
            List<long> ids = new List<long>();
            ids.Add((long)game.goal.contentId);
            CogDataManager.Fetch(new List<long>(ids));
        }


    }

    public void SetQueued()
    {
        Queued = true;
        CogTransform.FindChild("CurrentContent").FindChild("ForfeitButton").GetComponent<CogButton>().ButtonPressedEvent += OnLeaveQueue;
    }

    public void UpdateGameListing(int gameTurn, bool currentTurn, long dateModified)
    {
        GameInfo.currentTurn = currentTurn;

        CogTransform.FindChild("CurrentContent").FindChild("TurnCount").GetComponent<CogTextMesh>().SetText("current.Turn", LocalizationSettings.LanguageFiles.Menus, gameTurn + 1);
        CogTransform.FindChild("CurrentContent").FindChild("PlayButton").gameObject.SetActive(currentTurn);
        CogTransform.FindChild("CurrentContent").FindChild("WaitingLabel").gameObject.SetActive(!currentTurn);

        if(dateModified != -1L)
            SetTimeSinceTurnTaken(dateModified);
    }

    /// <summary>
    /// Sets the date since the game was created.
    /// </summary>
    /// <param name="dateCreated">Date created.</param>
    private void SetDateCreated(long dateCreated)
    {
        CogTextMesh dateLabel = gameObject.transform.FindChild("Date").GetComponent<CogTextMesh>();

        dateLabel.SetPreParsedText(CogUtil.DateToTimePassed("created ", dateCreated));
    }

    /// <summary>
    /// Sets the time since last turn, or how long since a game was completed
    /// </summary>
    /// <param name="timeTurnWasTaken">Time turn was taken.</param>
    private void SetTimeSinceTurnTaken(long timeTurnWasTaken)
    {
        if(Completed)
        {
            string completedContentName = "DefeatContent";

            if(Won)
            {
                completedContentName = "VictoryContent";
            }

            CogTextMesh resultsDateLabel = gameObject.transform.FindChild("CompletedContent").FindChild(completedContentName).FindChild("ResultBanner").FindChild("ResultDate").GetComponent<CogTextMesh>();
            resultsDateLabel.SetPreParsedText(CogUtil.DateToCompletedText(timeTurnWasTaken));
        }
        else
        {
            CogTextMesh turnTakenLabel = gameObject.transform.FindChild("CurrentContent").FindChild("LastTurnLabel").GetComponent<CogTextMesh>();
            turnTakenLabel.SetPreParsedText(CogUtil.DateToTimePassed("last turn ", timeTurnWasTaken));
            CogUtil.SetToOpacity(turnTakenLabel, 123);
        }

    }

    #endregion
    
    #region Button events

    private void OnPlayPressed(CogButton source)
    {
        _loadingModal = CogWindowController.Instance.OpenWindow("Menus/Dialogs/LoadingGameDialog", true, false);
        CogLoadGameDialog loadingModal = _loadingModal.AddComponent<CogLoadGameDialog>();
        loadingModal.GameId = GameInfo.gameId;
    }

    protected GameObject GetGameOverModal()
    {
        GameObject modal = GameObject.Find("GameOverModal");

        if (modal == null)
        {
            modal = GameObject.Find("GameOverModal(Clone)");
        }
        return modal;
    }

    private void OnForfeitButton(CogButton source)
    {
        _forfeitController = CogWindowController.Instance.OpenWindow("Menus/CurrentGames/ForfeitDialog", true, false);
        CogForfeitController forfeitController = (CogForfeitController)(_forfeitController.GetComponent(typeof(CogForfeitController)));
        forfeitController.GameInfo = GameInfo;
    }

    private void OnLeaveQueue(CogButton source)
    {
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogLeftMatchmaker", OnMatchmakerLeft);

        _loadingModal = CogWindowController.Instance.DisplayOKDialog(string.Empty, "Leaving queue, please wait...", null, true, true);

        CogNetwork.MatchmakingService.LeaveMatchmakerRequest request = new CogNetwork.MatchmakingService.LeaveMatchmakerRequest();
        request.gameTypeId = 1L;
        CogNetworkController.Instance.Send(request);
    }

    private void OnMatchmakerLeft(Dictionary<string, object> notificationData)
    {
        bool success = (bool)(notificationData["success"]);

        string message = string.Empty;
        string title = string.Empty;

        if (success)
        {
            title = "Success";
            message = "You have successfully left the queue";
        }
        else
        {
            title = "Error";
            message = (string)(notificationData["error"]);
        }

        if (_loadingModal != null)
            CogWindowController.Instance.CloseWindow(_loadingModal);

        _loadingModal = null;

        //Show the Leaving Matchmaker dialog...
        CogWindowController.Instance.DisplayOKDialog(title, message, "OK", false, false);

        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogLeftMatchmaker", OnMatchmakerLeft);

        CogNotificationController.Instance.SendNotification("cogRefreshCurrentGames");
    }

    private void OnForfeit(Dictionary<string, object> notificationData)
    {
        if (notificationData.ContainsKey("GameInfo") && notificationData["GameInfo"].Equals(GameInfo))
        {
            CogNotificationController.Instance.SendNotification("cogRefreshCurrentGames");
        }
    }

    #endregion

    public override int CompareTo(CogDraggableObject obj)
    {
        if (obj is CogCallToActionGameListingController)
            return 1;

        if (obj is CogCurrentGameListingController)
        {
            CogCurrentGameListingController other = obj as CogCurrentGameListingController;

            if (Completed && other.Completed)
                return -1 * GameInfo.dateCreated.CompareTo(other.GameInfo.dateCreated);

            if (GameInfo != null && GameInfo.currentTurn && (other.GameInfo == null || !other.GameInfo.currentTurn))
                return -1;

            if ((GameInfo == null || !GameInfo.currentTurn) && other.GameInfo != null && other.GameInfo.currentTurn)
                return 1;

            if (Queued && !other.Queued)
                return -1;


            if (Queued && other.Queued)
                return 0;

            if (other.Queued && !Queued)
                return 1;

            if (GameInfo.dateModified > other.GameInfo.dateModified)
                return 1;
            else if (GameInfo.dateModified == other.GameInfo.dateModified)
                return 0;
        }
        else if (obj is CogChallengeGameListingController)
        {
            if (Queued)
                return 1;

            if (!GameInfo.currentTurn)
                return 1;
        }

        return -1;
    }
}
