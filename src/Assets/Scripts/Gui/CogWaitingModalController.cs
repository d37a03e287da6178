/*
 * Drives the modal shown after a player submits a turn and waits for the opponent. ShowSubmitting
 * shows the submitting view. Show switches to the waiting view, starts notification fetching and
 * requests the list of open games. Server replies arrive through notification listeners, which are
 * registered in Start and removed in OnDestroy. The games-list handler picks the least recently
 * modified game where it is the player's turn and keeps the others as fallbacks. The Next Game
 * button requests that game, and the retrieval handler either loads it or moves to the next
 * fallback. For timed games, a countdown starts when the Assault phase is reached. Update
 * refreshes the countdown and the "last turn" label every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using CogNetwork;
using CogNetwork.Shared;
using CogNetwork.GameService;
using CogNetwork.Core;
using Pathfinding.Serialization.JsonFx;

public class CogWaitingModalController : CogMonoBehaviour
{
    private const float InitialFetchInterval = 60.0f;
    private const float FetchInterval = 5.0f;

    private CogButton _menuMenuButton;
    private CogButton _nextGameButton;
    /// <summary>
    /// Local time recorded by Show; UpdateTimeSinceTurnEnded measures elapsed minutes from it.
    /// </summary>
    private DateTime timeTurnEnded;
    private CogTextMesh _timeLabel;

    /// <summary>
    /// Fallback games sorted oldest-modified first, not including _nextGame; OnGameRetrieved takes
    /// from the front.
    /// </summary>
    private List<Game> _availableGames;
    private Game _nextGame;
    /// <summary>
    /// Set while a Next Game request is pending; OnGameRetrieved ignores retrievals unless this is
    /// set and the game id matches _nextGame.
    /// </summary>
    private bool _fetchingNextGame;

    private CogTextMesh _timedLabel;
    private GameObject _timerObject;
    private CogTextMesh _timerMinutesLabel, _timerSecondsLabel;
    /// <summary>
    /// Countdown end time in Unix milliseconds; 0 means no countdown has started, which
    /// UpdateTurnTimer checks.
    /// </summary>
    private long _timerFinishedTime;
    /// <summary>
    /// Once true, OnGameUpdatesReceived stops parsing actions for the Assault switch.
    /// </summary>
    private bool _timerShown = false;

    private GameObject _submittingContent, _waitingContent;
    private GameObject _loadingModal;

    private Transform _waitHelpLabel;
    private CogButton _waitHelpButton;
    private tk2dSprite _waitHelpIcon;

    /// <summary>
    /// Looks up child objects by fixed hierarchy paths and wires the button handlers; a path that
    /// doesn't match the prefab throws here.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this._menuMenuButton = this.CogTransform.FindChild("Background/WaitingContent").FindChild("MainMenuButton").FindChild("MainMenuBtn").GetComponent<CogButton>();
        this._nextGameButton = this.CogTransform.FindChild("Background/WaitingContent").FindChild("NextGameButton").FindChild("NextGameBtn").GetComponent<CogButton>();
        this._timeLabel = this.CogTransform.FindChild("Background/WaitingContent").FindChild("LastTurnLabel").GetComponent<CogTextMesh>();

        this._timedLabel = this.CogTransform.FindChild("Background/WaitingContent/TimedLabel").GetComponent<CogTextMesh>();
        this._timerObject = this.CogTransform.FindChild("Background/WaitingContent/Timer").gameObject;
        this._timerMinutesLabel = this.CogTransform.FindChild("Background/WaitingContent/Timer/MinutesLabel").GetComponent<CogTextMesh>();
        this._timerSecondsLabel = this.CogTransform.FindChild("Background/WaitingContent/Timer/SecondsLabel").GetComponent<CogTextMesh>();

        this._submittingContent = this.CogTransform.FindChild("Background/SubmittingContent").gameObject;
        this._waitingContent = this.CogTransform.FindChild("Background/WaitingContent").gameObject;

        this._menuMenuButton.ButtonPressedEvent += OnMainMenu;
        this._nextGameButton.ButtonPressedEvent += OnNextGame;

        this._availableGames = new List<Game>();

        this._waitHelpLabel = this.CogTransform.FindChild("WaitHelpModal");
        this._waitHelpButton = this.CogTransform.Find("Background/WaitingContent/HelpButton").GetComponent<CogButton>();
        this._waitHelpIcon = this.CogTransform.Find("Background/WaitingContent/HelpButton").GetComponent<tk2dSprite>();
        this._waitHelpButton.ButtonPressedEvent += OnWaitHelpButtonPressed;
    }

    /// <summary>
    /// These listeners are removed in OnDestroy with the same names and handlers.
    /// </summary>
    protected override void Start()
    {
        base.Start();
		
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGameOver", OnGameEnded);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGameRetrieved", OnGameRetrieved);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNotificationTurnsEnded", OnTurnEnded);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGamesListRetrieved", OnRetrievedGamesList);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNotificationGameUpdatesReceieved", OnGameUpdatesReceived);
    }

    /// <summary>
    /// Hides the help and main menu buttons; ShowExit can show the main menu button again later.
    /// </summary>
    public void ShowSubmitting()
    {
        this.gameObject.SetActive(true);
        this._timerObject.SetActive(false);
        this._submittingContent.SetActive(true);
        this._waitingContent.SetActive(false);

        this._waitHelpButton.gameObject.SetActive(false);
        this._menuMenuButton.gameObject.SetActive(false);
    }

    public void Show()
    {
        this._waitingContent.SetActive(true);
        this._submittingContent.SetActive(false);

        // Clears any earlier candidate games before a fresh list request refills them.
        this.ResetNextGameInfo();
        this.gameObject.SetActive(true);
        
        CogNetworkNotificationManager.Instance.StartFetchingNotifications(null);

        // Timed games hide the Next Game button and show the timed label until the countdown
        // starts.
        if (CogGameManager.Instance.TimedGame)
        {
            this._nextGameButton.gameObject.SetActive(false);
            this._timedLabel.gameObject.SetActive(true);
            this._timedLabel.SetText("empty", LocalizationSettings.LanguageFiles.Game);
            this._timerShown = false;
        }

        this.timeTurnEnded = DateTime.Now;

        GameListRequest req = new GameListRequest();
        req.open = true;
        CogNetworkController.Instance.Send(req);
    }

    /// <summary>
    /// Switches the content back to the waiting view, so the next activation starts in a consistent
    /// state.
    /// </summary>
    public void Hide()
    {
        this._waitingContent.SetActive(true);
        this._submittingContent.SetActive(false);

        this.gameObject.SetActive(false);
        if (CogGameManager.Instance.TimedGame)
        {
            this.HideTimedInfo();
        }
        this.ResetNextGameInfo();
    }

    /// <summary>
    /// Finish time is now plus GameTimerLength seconds, in Unix milliseconds. A length of 120 gives
    /// now + 120,000 ms.
    /// </summary>
    private void ShowTimer()
    {
        this._timerShown = true;
        this._timedLabel.gameObject.SetActive(false);
        this._timerFinishedTime = (long)(DateTime.UtcNow.AddSeconds(CogGameManager.Instance.GameTimerLength) - new DateTime(1970, 1, 1)).TotalMilliseconds;
        this._timerObject.SetActive(true);
    }

    private void HideTimedInfo()
    {
        this._timerObject.SetActive(false);
        this._timedLabel.gameObject.SetActive(false);
        this._timerFinishedTime = 0;
        this.CancelInvoke("ShowTimer");
    }

    /// <summary>
    /// Acts only during the Assault phase. The countdown starts only when the timer is hidden and
    /// no finish time is set, so an expired countdown is not restarted. When time runs out, the
    /// label switches to waiting for the server.
    /// </summary>
    private void UpdateTurnTimer()
    {
        if(CogGamePhaseController.Instance.currentPhase == CogGamePhaseController.Phase.Assault)
        {
            if(!this._timerObject.activeSelf && this._timerFinishedTime == 0)
            {
                this.ShowTimer();
            }
            long currentTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
            // Long division by 1000 truncates to whole seconds. For example, 95,400 ms left gives
            // 95 s, shown as 1 minute and "35".
            float timeDiff = (this._timerFinishedTime - currentTime) / 1000;
            int minutes = Mathf.Max((int)(timeDiff / 60), 0);
            int seconds = Mathf.Max((int)(timeDiff % 60), 0);
            if(timeDiff <= 0)
            {
                this._timerObject.SetActive(false);
                this._timedLabel.gameObject.SetActive(true);
                this._timedLabel.SetText("timed.WaitingServer", LocalizationSettings.LanguageFiles.Game);
            }
            else
            {
                this._timerMinutesLabel.SetPreParsedText(minutes.ToString());
                // "D2" pads seconds to two digits, so 5 shows as "05".
                this._timerSecondsLabel.SetPreParsedText(seconds.ToString("D2"));
            }
        }
        else if(this._timerObject.activeSelf)
        {
            this.HideTimedInfo();
        }
    }

    private void UpdateTimeSinceTurnEnded()
    {
        TimeSpan timeDiff = DateTime.Now.Subtract(this.timeTurnEnded);
        // TimeSpan.Minutes is the minutes component (0–59), not total minutes; exactly one minute
        // uses the singular text key.
        if(timeDiff.Minutes == 1)
        {
            this._timeLabel.SetText("waiting.LastTurn1MinAgo", LocalizationSettings.LanguageFiles.Menus);
        }
        else
        {
            this._timeLabel.SetText("waiting.LastTurnTime", LocalizationSettings.LanguageFiles.Menus, timeDiff.Minutes);
        }
    }

    public void FetchCurrentGame()
    {
        CogGamePhaseController.Instance.FetchCurrentGame();
    }

    /// <summary>
    /// Handles retrieval of the pending next game. If it is the player's turn with status 1, the
    /// game loads. Otherwise the next fallback is taken and requested again. With no fallbacks
    /// left, the loading modal is removed, a dialog is shown, the button is disabled and the list
    /// is requested again.
    /// </summary>
    private void OnGameRetrieved(Dictionary<string, System.Object> notificationData)
    {
        if((bool)notificationData["success"])
        {
            Debug.Log("Retrieved turn");
            if(this._fetchingNextGame && (long)notificationData["gameId"] == this._nextGame.gameId)
            {
                if((bool)notificationData["currentTurn"] && (int)notificationData["status"] == 1)
                {
                    CogGameManager.Instance.LoadGameFromRetrievalNotification(notificationData);
                }
                else if(this._availableGames.Count > 0)
                {
                    this._nextGame = this._availableGames[0];
                    this._availableGames.RemoveAt(0);
                    OnNextGame(null);
                }
                else
                {
                    this._fetchingNextGame = false;
                    if(this._loadingModal != null)
                    {
                        UnityEngine.Object.Destroy(this._loadingModal);
                        this._loadingModal = null;
                    }
                    CogWindowController.Instance.DisplayOKDialog("Unable to Join", "Unable to join next game", "OK", false);
                    this._nextGameButton.SetEnabled(false);
                    GameListRequest req = new GameListRequest();
                    req.open = true;
                    CogNetworkController.Instance.Send(req);
                }
            }
        }
        else
        {
            if(this._loadingModal != null)
            {
                UnityEngine.Object.Destroy(this._loadingModal);
                this._loadingModal = null;
            }
            // The error text comes from "error" if present, otherwise from "status", otherwise
            // "UnknownError".
            string error = "UnknownError";
            if(notificationData.ContainsKey("error") && notificationData["error"] != null)
            {
                error = (string)notificationData["error"];
            }
            else if(notificationData.ContainsKey("status") && notificationData["status"] != null)
            {
                error = notificationData["status"].ToString();
            }
            CogWindowController.Instance.DisplayOKDialog("Error", "An error occurred trying to retrieve your game. Error: " + error);
            this._nextGameButton.SetEnabled(false);
        }
    }

    /// <summary>
    /// Clears the shared next-game state used by the list and retrieval handlers.
    /// </summary>
    private void ResetNextGameInfo()
    {
        this._nextGame = null;
        this._availableGames.Clear();
        this._fetchingNextGame = false;
    }

    /// <summary>
    /// Rebuilds the candidates, skipping the current game, games where it isn't the player's turn,
    /// games that aren't open, and tutorials. _nextGame isn't cleared first, so an existing earlier
    /// choice is kept. For example, modification times t3, t1 and t2 give _nextGame t1 and
    /// fallbacks [t2, t3].
    /// </summary>
    private void OnRetrievedGamesList(Dictionary<string, System.Object> notificationData)
    {
        this._availableGames.Clear();
        if(!(bool)notificationData["success"])
        {
            string error = "UnknownError";
            if(notificationData.ContainsKey("error") && notificationData["error"] != null)
            {
                error = (string)notificationData["error"];
            }
            else if(notificationData.ContainsKey("status") && notificationData["status"] != null)
            {
                error = (string)notificationData["status"];
            }
            CogWindowController.Instance.DisplayOKDialog("Error", "An error occurred trying to retrieve your games. Error: " + error);
            return;
        }
        if(notificationData["games"] != null && ((List<Game>)notificationData["games"]).Count > 0)
        {
            List<Game> games = (List<Game>)notificationData["games"];
            foreach(Game g in games)
            {
                if(g.gameId != CogGameManager.Instance.GameId 
                    && g.currentTurn 
                    && g.status == (int)EGameStatus.OPEN
                    && g.gameType.id != (int)CogConstants.GameType.Tutorial)
                {
                    this._availableGames.Add(g);
                    if(this._nextGame == null || (this._nextGame != null && g.dateModified < this._nextGame.dateModified))
                    {
                        this._nextGame = g;
                    }
                }
            }
            this._availableGames.Sort((Game g1, Game g2) =>
            {
                return g1.dateModified.CompareTo(g2.dateModified);
            });
            if(this._nextGame != null)
            {
                this._availableGames.Remove(_nextGame);
                // The button is enabled only when a next game exists; nothing here disables it.
                this._nextGameButton.SetEnabled(true);
            }
        }
    }

    /// <summary>
    /// A turn ending in another game may make that game playable. A new list is requested only when
    /// no next game is chosen. If any ended turn belongs to the current game, nothing is requested.
    /// </summary>
    private void OnTurnEnded(Dictionary<string, System.Object> notificationData)
    {
        List<EndTurnNotification> ends = (List<EndTurnNotification>)notificationData["turnsEnded"];
        foreach(EndTurnNotification e in ends)
        {
            //if the current game has an ending turn, we don't care
            if(e.gameId == CogGameManager.Instance.GameId)
            {
                return;
            }
        }
        if(this._nextGame == null)
        {
            GameListRequest req = new GameListRequest();
            req.open = true;
            CogNetworkController.Instance.Send(req);
        }
    }

    private void OnGameEnded(Dictionary<string, object> notificationData)
    {
        this.HideTimedInfo();
    }

    /// <summary>
    /// Parses the current game's activity strings in order. A switch-phase action to Assault starts
    /// the countdown. The reader settings are built once and reused for every action.
    /// </summary>
    private void OnGameUpdatesReceived(Dictionary<string, System.Object> notificationData)
    {
        if(!this._timerShown)
        {
            List<GameUpdateNotification> updates = (List<GameUpdateNotification>)notificationData["gameUpdates"];

            JsonReaderSettings readerSettings = new JsonReaderSettings();
            readerSettings.AddTypeConverter(new VectorConverter());
            readerSettings.AddTypeConverter(new CogSerializableActionConverter());
            foreach(GameUpdateNotification g in updates)
            {
                if(g.gameId == CogGameManager.Instance.GameId)
                {
                    //loop through actions in order
                    foreach(string a in g.lastActivity)
                    {
                        JsonReader r = new JsonReader(a, readerSettings);
                        CogSerializableAction action = (CogSerializableAction)r.Deserialize(typeof(CogSerializableAction));
                        if(action.ActionType == CogSerializableAction.CogActionType.SwitchPhase.ToString())
                        {
                            CogSerializableSwitchPhaseAction switchPhase = action as CogSerializableSwitchPhaseAction;
                            if(switchPhase.Phase == (int)CogGamePhaseController.Phase.Assault)
                            {
                                this.ShowTimer();
                            }
                        }
                    }
                }
            }
        }
    }

    public void ShowExit()
    {
        this._menuMenuButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Also called from OnGameRetrieved with a null source to try a fallback. The loading modal is
    /// created only once, so retries reuse it. The ordinal is one less than the turn count, so 5
    /// turns gives ordinal 4.
    /// </summary>
    private void OnNextGame(CogButton source)
    {
        if(this._nextGame != null)
        {
            this._fetchingNextGame = true;
            if(this._loadingModal == null)
            {
                this._loadingModal = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Gui/LoadingGameModal"));
                this._loadingModal.transform.FindChild("Background")
                    .FindChild("MessageLabel").GetComponent<CogTextMesh>().SetText("loadingGame", LocalizationSettings.LanguageFiles.Game);
            }
            GetGameRequest req = new GetGameRequest();
            req.gameId = this._nextGame.gameId;
            req.ordinal = this._nextGame.turns - 1;
            req.clientVersion = "1.0.10";
            CogNetworkController.Instance.Send(req);
        }
    }

    private void OnMainMenu(CogButton source)
    {
        CogWindowController.GoToMenuPage(CogWindowController.Menus.CurrentGames);
    }

    /// <summary>
    /// Toggles the help panel and swaps the button sprite to match its new state.
    /// </summary>
    private void OnWaitHelpButtonPressed(CogButton source)
    {
        if (this._waitHelpLabel.gameObject.activeSelf)
        {
            this._waitHelpLabel.gameObject.SetActive(false);
            this._waitHelpIcon.spriteId = this._waitHelpIcon.GetSpriteIdByName("help_btn");
        }
        else
        {
            this._waitHelpLabel.gameObject.SetActive(true);
            this._waitHelpIcon.spriteId = this._waitHelpIcon.GetSpriteIdByName("help_close_btn");
        }
    }

    protected override void Update()
    {
        base.Update();
        // The countdown updates only in timed games; the elapsed-time label updates every frame.
        if(CogGameManager.Instance.TimedGame)
        {
            this.UpdateTurnTimer();
        }
        this.UpdateTimeSinceTurnEnded();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameOver", OnGameEnded);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameRetrieved", OnGameRetrieved);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNotificationTurnsEnded", OnTurnEnded);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGamesListRetrieved", OnRetrievedGamesList);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNotificationGameUpdatesReceieved", OnGameUpdatesReceived);
    }
}
