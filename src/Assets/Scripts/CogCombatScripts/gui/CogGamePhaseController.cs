/*
 * Runs the turn and phase cycle of a combat match. Each turn goes Draw, PlayMine, Assault,
 * HeroResources, and then StartNextTurn hands play to the other player. The class holds the
 * per-turn pools of resources to spend, registered mines and action points, which card, unit and
 * button handlers read and spend. Phase changes are recorded as serializable actions, and at the
 * end of an online turn the state and delta are submitted to the server. Notification handlers
 * react to server replies and websocket messages; queued opponent actions are played back from
 * Update one at a time in ActionNumber order. Listeners are registered in Start and removed in
 * OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CogNetwork;
using CogNetwork.GameService;
using UnityEngine;
using CogAI;
using CogNetwork.Shared;

public class CogGamePhaseController : CogMonoBehaviour
{
    /// <summary>
    /// The values are ordered so NextPhase can advance by adding 1: Waiting (-1) becomes Draw, and
    /// Assault becomes HeroResources. HeroResources is never incremented, because NextPhase ends
    /// the turn from it, so GameOver is only set by GameOver().
    /// </summary>
    public enum Phase
    {
        Waiting = -1,
        Draw = 0,
        PlayMine = 1,
        Assault = 2,
        HeroResources = 3,
        GameOver = 4
    }

    /// <summary>
    /// Action points granted on entering Assault. UseAp takes one for each new move, attack or
    /// interact.
    /// </summary>
    public const int apPerTurn = 10;

    /// <summary>
    /// Banner text set just before SkipPhase, either for an empty deck in Draw or for no
    /// collectable mines in PlayMine. No shown code clears it.
    /// </summary>
    public string reasonSkipped = String.Empty;

    /// <summary>
    /// Per-type pool that cards draw from. A missing key reads as 0 through
    /// GetAmountOfAvailableResources. The dictionary is replaced with an empty one on entering
    /// PlayMine and after CollectLeftoverResources, so resources never carry over between turns.
    /// </summary>
    public Dictionary<CogConstants.ResourceType, int> resourcesToSpend =
        new Dictionary<CogConstants.ResourceType, int>();

    /// <summary>
    /// Mines registered through AddMine this turn, grouped by resource type. The dictionary is
    /// replaced on entering PlayMine and at each turn end.
    /// </summary>
    public Dictionary<CogConstants.ResourceType, List<CogMineController>> mines =
        new Dictionary<CogConstants.ResourceType, List<CogMineController>>();


    /// <summary>
    /// Delay in seconds before a skipped phase advances, after auto-collecting mines, and after
    /// leftover resources go to the hero.
    /// </summary>
    private const float PHASE_WAIT_TIME = 1.5f;

    /// <summary>
    /// In realtime playback, the local player's Assault actions are pushed to the server at most
    /// once per this many seconds.
    /// </summary>
    private const float TurnUpdateFrequency = 7.5f;
    /// <summary>
    /// Singleton reference, assigned in Awake. If more than one instance exists, the last Awake
    /// wins.
    /// </summary>
    private static CogGamePhaseController instance;

    public bool Loading = true;
    public Phase currentPhase;
    /// <summary>
    /// 0 before the first turn. StartNextTurn increments it, so the first played turn is 1.
    /// </summary>
    private int _turn;
    public CogCombatPlayerController activePlayer;
    public CogUnitController lastSelectedUnit;
    /// <summary>
    /// Zeroed on every phase change in NextPhase and set to apPerTurn on entering Assault, so
    /// points never carry past the Assault phase.
    /// </summary>
    public int actionPoints;
    /// <summary>
    /// Reset on entering Assault and incremented by UseCard for Mine cards. Compared against
    /// MineCardsAllowedPerTurn.
    /// </summary>
    public int MinesUsedThisTurn;

    /// <summary>
    /// Batches of opponent actions received over the websocket. Every access in this class takes
    /// _playbackActionLock.
    /// </summary>
    private List<CogPlaybackActions> _playbackActions = new List<CogPlaybackActions>();
    private object _playbackActionLock = new object();

    /// <summary>
    /// True from SkipPhase until the delayed NextPhase runs. While set, StartNextPhase and the Next
    /// button do nothing.
    /// </summary>
    protected bool _skipping;
    /// <summary>
    /// SubmitTurn refuses to send while this is set. It is cleared at every turn end.
    /// </summary>
    private bool _serializedThisTurn;
    private bool _inPlayback;

    /// <summary>
    /// Stamped on entering Assault outside retry mode. SecondsLeftInTurn measures from it.
    /// </summary>
    private float _turnStartTime;

    /// <summary>
    /// Stamped when the local turn is submitted and on each periodic realtime submit. The
    /// timed-game forfeit check in Update counts from it.
    /// </summary>
    private float _lastTurnSubmittedTime;
    /// <summary>
    /// Throttles the opponent-forfeit check in Update to once per 60 seconds.
    /// </summary>
    private float _lastCheckGameTime;
    private float _lastUpdateSubmittedTime;

    /// <summary>
    /// Captured by StartNextPhase. When true, entering Assault keeps the old _turnStartTime, so a
    /// retried turn does not get a fresh timer.
    /// </summary>
    private bool inRetryMode;

    /// <summary>
    /// Allows only one GetGameRequest in flight. It is cleared by every cogGameRetrieved
    /// notification, whether or not the reply is used.
    /// </summary>
    private bool _fetchingGame;
    /// <summary>
    /// While true, OnGameRetrieved ignores replies.
    /// </summary>
    public bool FetchingNewGame;
    /// <summary>
    /// ActionNumber of the next opponent action Update will play. It is reset to 0 each turn.
    /// </summary>
    private int _currentPlaybackAction;

    /** Properties: */
    public static CogGamePhaseController Instance
    {
        get { return instance; }
    }

    public int GetCurrentGameTurn
    {
        get { return _turn; }
    }

    /// <summary>
    /// During playback the current turn counts as finished; otherwise it is still in progress.
    /// Example: _turn 3 gives 2 normally and 3 in playback.
    /// </summary>
    public int GetCompletedGameTurns =>
        InPlayback ? _turn : (_turn - 1);


    public int Turn
    {
        get { return _turn; }
        set { _turn = value; }
    }

    public bool InPlayback
    {
        get { return _inPlayback; }
        set { _inPlayback = value; }
    }

    public bool Skipping
    {
        get { return _skipping; }
    }

    public bool HasAp
    {
        get { return actionPoints > 0; }
    }

    /* ############################################################### */
    protected override void Awake()
    {
        // Assigned in Awake so other objects can reach Instance in their own Start.
        instance = this;
        _turn = 0;
    }

    /* ############################################################### */
    protected override void Start()
    {
        // Each listener registered here has a matching removal in OnDestroy.
        base.Start();

        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGameRetrieved",
            OnGameRetrieved);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNewGameRequested",
            OnNewGameRequested);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNextButtonPressed",
            OnNextPressed);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitPerformAction",
            OnUnitPerformAction);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogTurnSubmitted",
            OnTurnSubmitted);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGameChecked",
            OnGameChecked);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogBotTurnBegin", OnBotTurn);

        // Add Websocket message listeners
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNotificationGameUpdatesReceieved", OnGameUpdatesReceived);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNotificationForfeitsReceived", OnForfeitReceived);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogRequiredDataLoaded", OnRequiredDataLoaded);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNotificationTurnsEnded", OnTurnsEndedNotificationReceived);
    }

    /* ############################################################### */
    private void OnNewGameRequested(Dictionary<string, object> notificationData)
    {
        // With no active player, the next StartNextTurn starts with playerOne.
        Instance.activePlayer = null;
    }

    /* ############################################################### */
    protected override void Update()
    {
        // Update does two things. In realtime playback it either pushes local Assault actions
        // periodically or plays queued opponent actions. In timed games it runs the forfeit check
        // or the turn timeout.
        base.Update();

        // Real-time playback
        if (CogGameManager.Instance.RealtimePlayback)
        {
            if (IsLocalPlayersTurn())
            {
                // Resubmits only during the local player's Assault, and only when
                // TurnUpdateFrequency seconds have passed since the last submit.
                if (currentPhase == Phase.Assault && _lastTurnSubmittedTime + TurnUpdateFrequency < Time.realtimeSinceStartup)
                {
                    _lastTurnSubmittedTime = UnityEngine.Time.realtimeSinceStartup;
                    CogCombatSerializationController.Instance.SubmitActionsToServer();
                }
            }
            else
            {
                bool foundAction = false;
                lock (_playbackActionLock)
                {
                    // Looks for the action whose number equals _currentPlaybackAction, skipping
                    // batches that have not finished loading data and registering assets. If that
                    // number has not arrived yet, nothing plays and the search repeats next frame.
                    // A gap in the numbering therefore holds playback at that number.
                    foreach (CogPlaybackActions playbackAction in _playbackActions)
                    {
                        if (!playbackAction.LoadedData || !playbackAction.RegisteredAssets)
                        {
                            continue;
                        }

                        foreach (CogSerializableAction action in playbackAction.Actions)
                        {
                            if (action.ActionNumber == _currentPlaybackAction)
                            {
                                Debug.Log("Queueing action #" + action.ActionNumber + ": " + action.ActionType);
                                CogCombatSerializationController.Instance.PlaySerializedAction(action);
                                // Removing from the list being iterated is only sound because the
                                // loop breaks right after. At most one action is played per frame.
                                playbackAction.Actions.Remove(action);
                                _currentPlaybackAction++;
                                foundAction = true;
                                break;
                            }
                        }

                        if (foundAction)
                        {
                            break;
                        }
                    }
                }
            }
        }

        // This code checks to see if we're in a timed game
        if (CogGameManager.Instance.TimedGame)
        {
            // If we're in an online game, and it's not our turn, perform a check to see if our opponent can forfeit
            if (!IsLocalPlayersTurn() && CogGameManager.Instance.OnlineGame
                && !CogCombatSerializationController.Instance.RunningSerializedTurn)
            {
                float secondsSinceTurnSubmitted = Time.realtimeSinceStartup - _lastTurnSubmittedTime;
                float secondsSinceCheckGame = Time.realtimeSinceStartup - _lastCheckGameTime;
                // At least 2 minutes have passed since they sent their turn, and it's been at least one minute since we last checked
                if (secondsSinceTurnSubmitted > 120f && secondsSinceCheckGame > 60f)
                {
                    _lastCheckGameTime = Time.realtimeSinceStartup;
                    
                    // Asks the server to check this game and sets forfeitIfExpired.
                    CheckGameRequest req = new CheckGameRequest()
                    {
                        gameId = CogGameManager.Instance.GameId,
                        forfeitIfExpired = true
                    };
                    CogNetworkController.Instance.Send(req);
                }
            }
            // If we're in an online game and it's our turn, see if we're forfeit
            else if (currentPhase == Phase.Assault && SecondsLeftInTurn() <= 0 && !Instance.InPlayback)
            {
                StartNextPhase();
            }
        }
    }

    /* ############################################################### */
    public bool IsLocalPlayersTurn()
    {
        // Test and tutorial games treat every turn as local.
        if(CogGameManager.Instance.TestGame || CogGameManager.Instance.TutorialGame)
        {
            return true;
        }

        if (activePlayer == CogCombatController.Instance.LocalPlayer)
        {
            return true;
        }

        return false;
    }

    public bool IsBotTurn()
    {
        // In a bot game, any turn not held by the local player counts as the bot's, including when
        // activePlayer is null.
        return CogGameManager.Instance.BotGame &&
               activePlayer != CogCombatController.Instance.LocalPlayer;
    }

    /* ############################################################### */
    public void StartNextTurn(bool waitingForNextTurn, bool finishedPlayback = false)
    {
        // Evaluated against the player whose turn is ending. It is true in a bot game when a human
        // turn just ended and playback has not just finished, so the bot's turn opens in Waiting.
        // On the very first turn activePlayer is null, IsBotTurn is true and this is false.
        bool botTurnAdded = CogGameManager.Instance.BotGame && !IsBotTurn() && !finishedPlayback;
        // No active player means the game is starting, so playerOne goes first; otherwise play
        // alternates to the enemy of the current player.
        if (activePlayer == null)
        {
            activePlayer = CogCombatController.Instance.playerOne;
        }
        else
        {
            activePlayer = CogCombatController.Instance.GetEnemyPlayer(activePlayer);
        }

        Debug.Log("Starting next turn. Waiting=" + waitingForNextTurn + ". Active Player is now " + activePlayer.number);

        // Reset retry counts
        CogCombatController.Instance.playerOne.retryModeCount = 0;
        CogCombatController.Instance.playerTwo.retryModeCount = 0;

        // The turn counter is bumped after the active player switches. _turn == 1 is therefore
        // playerOne's opening turn.
        _turn++;
        // Reset our playback index
        _currentPlaybackAction = 0;
        // Queued opponent batches are discarded so leftover actions from the last turn cannot
        // match the reset action numbers.
        ClearPlaybackActions();
        
        // && binds tighter than ||, so this reads (waitingForNextTurn && !IsBotTurn()) ||
        // botTurnAdded. Example: in a bot game after the human's turn, botTurnAdded alone forces
        // Waiting.
        if (waitingForNextTurn && !IsBotTurn() || botTurnAdded)
        {
            currentPhase = Phase.Waiting;

            if (CogGameManager.Instance.RealtimePlayback)
            {
                // Save game state and clear actions
                CogCombatSerializationController.Instance.SerializeCurrentGameState();
                // The true argument is passed only on the first turn of the game.
                CogCombatSerializationController.Instance.SaveRetryGameState(_turn == 1);
            }
        }
        else
        {
            // Draw is entered directly through SetupNewTurn, not NextPhase. The Draw case in
            // NextPhase, with its deck-empty check and activity playback, does not run on this
            // path.
            currentPhase = Phase.Draw;
            SetupNewTurn();
        }
    }

    /* ############################################################### */
    public void SetupNewTurn()
    {
        // The state snapshot and retry point are taken before any action of this turn is recorded,
        // so the recorded actions form the delta from this snapshot.
        CogCombatSerializationController.Instance.SerializeCurrentGameState();
        CogCombatSerializationController.Instance.SaveRetryGameState(_turn == 1);

        // If it's the first or second turn of the game, and the player is local, serialize their decks
        if (CogGameManager.Instance.RealtimePlayback &&
            _turn <= 2 && CogCombatController.Instance.LocalPlayer.number == _turn)
        {
            CogCombatSerializationController.Instance.AddAction(
                new CogSerializableSetDeckAction(CogCombatController.Instance.LocalPlayer));
        }

        CogCombatSerializationController.Instance.AddAction(new CogSerializableSwitchPhaseAction(currentPhase));

        CogNotificationController.Instance.SendNotification("cogActivePlayerChanged");
        CogNotificationController.Instance.SendNotification("cogNewTurnStarted");
    }

    /* ############################################################### */
    public void GameOver()
    {
        // Sets the phase without NextPhase, so no phase-switch action is recorded and action
        // points and the drag lock are left as they were.
        currentPhase = Phase.GameOver;
        CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
    }

    /* ############################################################### */
    public void StartNextPhase(bool isRetryMode = false, bool finishedPlayback = false)
    {
        // Does nothing while a skip is pending. Retry mode first forces Waiting, so NextPhase
        // steps Waiting to Draw and restarts the turn from Draw, unless activePlayer is null,
        // which ends the turn instead.
        if (!_skipping)
        {
            if (isRetryMode)
            {
                currentPhase = Phase.Waiting;
            }

            inRetryMode = isRetryMode;

            NextPhase(finishedPlayback);
        }
    }

    /* ############################################################### */
    void NextPhase()
    {
        // Parameterless overload, because SkipPhase and CollectLeftoverResources call it through
        // Invoke by name, which passes no arguments.
        NextPhase(false);
    }

    /* ############################################################### */
    void NextPhase(bool finishedPlayback)
    {
        Debug.Log("Next Phase starting. Phase was " + currentPhase);
        // Clears a pending skip. This is how the delayed Invoke from SkipPhase re-enables
        // StartNextPhase.
        _skipping = false;
        // If the activeplayer is null, we've been set to the waiting phase: next phase start next turn
        // If we're currently in the heroResources phase: next phase starts next turn
        if (activePlayer == null || currentPhase == Phase.HeroResources)
        {
            CogNotificationController.Instance.SendNotification("cogTurnEnded", null);
            mines = new Dictionary<CogConstants.ResourceType, List<CogMineController>>();
            // When we submit a turn, we want to reset
            if (SubmitTurn())
            {
                CogCombatSerializationController.Instance.ResetLastActionPlayedBack();
            }

            _serializedThisTurn = false;

            // activePlayer is still the player who just finished. The next turn opens in Waiting
            // when this is an online game past turn 0 and the local player just played.
            StartNextTurn(_turn > 0 && CogGameManager.Instance.OnlineGame && activePlayer == CogCombatController.Instance.LocalPlayer, finishedPlayback);
        }
        else
        {
            currentPhase = (Phase) currentPhase + 1;
            // In a timed game, entering Assault outside playback with no recorded activity pushes
            // the actions so far to the server at once.
            if (currentPhase == Phase.Assault && !InPlayback && CogGameManager.Instance.TimedGame &&
                !CogCombatSerializationController.Instance.HasSerializedActivity)
            {
                CogCombatSerializationController.Instance.SubmitActionsToServer();
            }

            if (currentPhase != Phase.Waiting)
            {
                CogCombatSerializationController.Instance.AddAction(new CogSerializableSwitchPhaseAction(currentPhase));
            }
        }

        print("StartNextPhase " + currentPhase);
        actionPoints = 0;

        // The drag area is locked everywhere but the assault phase
        CogCombatGuiController.Instance.dragArea.Locked = currentPhase != Phase.Assault && currentPhase != Phase.Waiting;

        switch (currentPhase)
        {
            case Phase.Waiting:
                // Do nothing. we're waiting for next turn
                break;
            case Phase.Draw:
                // Serialize them into our state for replay later
                if (IsBotTurn() && !_inPlayback)
                {
                    // Only bot actions
                    CogCombatSerializationController.Instance.SerializeCurrentGameState();
                }

                // If recorded activity exists, it is replayed instead of the normal draw flow.
                if(CogCombatSerializationController.Instance.HasSerializedActivity)
                {
                    CogCombatSerializationController.Instance.StartActivityPlayback();
                }
                else
                {
                    // With an empty deck, the skip is scheduled but the draw notifications below
                    // are still sent. NextPhase then follows PHASE_WAIT_TIME later.
                    if (activePlayer.deckController.Deck.Count == 0)
                    {
                        reasonSkipped = "- DECK EMPTY -";
                        SkipPhase();
                    }

                    CogNotificationController.Instance.SendNotification("cogDrawPhaseStarted");
                    // cogAfterInitialDrawPhase is not sent on turn 1.
                    if (_turn > 1)
                    {
                        CogNotificationController.Instance.SendNotification("cogAfterInitialDrawPhase");
                    }
                }

                break;
            case Phase.PlayMine:
                // Both pools are replaced before the two notifications go out. AllMinesAreConsumed
                // runs afterwards, so it sees any mines added during their handling.
                resourcesToSpend = new Dictionary<CogConstants.ResourceType, int>();
                mines = new Dictionary<CogConstants.ResourceType, List<CogMineController>>();
                CogNotificationController.Instance.SendNotification("cogBeforeMinePhaseStarted");
                CogNotificationController.Instance.SendNotification("cogMinePhaseStarted");

                // Either skip after a delay or auto-collect. AutoCollectAllMines calls NextPhase
                // itself when done.
                if (AllMinesAreConsumed())
                {
                    reasonSkipped = "- NO MINES AVAILABLE -";
                    SkipPhase();
                }
                else
                {
                    StartCoroutine(AutoCollectAllMines());
                }

                break;
            case Phase.Assault:
                MinesUsedThisTurn = 0;

                actionPoints = apPerTurn;
                CogNotificationController.Instance.SendNotification("cogAssaultStarted");
                // A live bot turn starts the AI through cogBotTurnBegin, which OnBotTurn turns
                // into CogBot.NewTurn. Playback does not.
                if (IsBotTurn() && !_inPlayback)
                {
                    CogNotificationController.Instance.SendNotification("cogBotTurnBegin");
                }
                
                if(!inRetryMode)
                {
                    _turnStartTime = UnityEngine.Time.realtimeSinceStartup;
                }

                if (IsLocalPlayersTurn())
                {
                    CogSoundController.PlaySound(CogSoundController.Instance.turnStartSound);
                }

                _lastUpdateSubmittedTime = UnityEngine.Time.realtimeSinceStartup - 5.5f;
                break;
            case Phase.HeroResources:
                CogNotificationController.Instance.SendNotification("cogHeroResourcesPhaseStarted");
                // After the leftovers go to the hero, the coroutine invokes NextPhase. From
                // HeroResources that takes the turn-end branch.
                StartCoroutine(CollectLeftoverResources());
                break;
            case Phase.GameOver:
                break;
        }

        CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
    }

    /* ############################################################### */
    private bool SubmitTurn()
    {
        if (_serializedThisTurn || !CogGameManager.Instance.OnlineGame || CogGameManager.Instance.GameId <= 0)
        {
            return false;
        }

        string serializedGame = CogCombatSerializationController.Instance.GetSerializedGameState();
        string serializedDelta = CogCombatSerializationController.Instance.GetSerializedGameDelta();

        if (serializedGame == null || serializedDelta == null)
        {
            return false;
        }

        if (activePlayer != null && !_inPlayback && !IsBotTurn())
        {
            // A live human turn with no recorded actions is not submitted, and the method returns
            // false.
            if (!CogCombatSerializationController.Instance.HasActions())
            {
                Debug.LogError("Serialization controller has no actions. This should never happen.");
                return false;
            }

            // Submit our turn to the web service
            SubmitTurnRequest submitTurnReq = new SubmitTurnRequest()
            {
                gameId = CogGameManager.Instance.GameId,
                gameState = serializedGame,
                gameDelta = serializedDelta,
                productIds = new List<long>(),
                clientVersion = "1.0.10"
            };

            // The turn limit comes from server properties, with separate keys for bot and PvP
            // games.
            int turnsPaidFor = CogServerPropertiesController.Instance.GetIntForkey(CogGameManager.Instance.BotGame ? "game.maximumTurnRewardsBot" : "game.maximumTurnRewardsPvP", 0);

            // The product id is attached only while completed turns are below the limit and the
            // game is not a friendly type. Example: limit 10 with 9 completed turns attaches it;
            // 10 completed does not.
            if (GetCompletedGameTurns < turnsPaidFor 
                && (CogGameManager.Instance.CurrentGameType != CogConstants.GameType.Friendly
                && CogGameManager.Instance.CurrentGameType != CogConstants.GameType.FriendlyQuick))
            {
                submitTurnReq.productIds.Add(4001L);
            }

            // The GUI is told before the request goes out. The timestamp restarts the opponent
            // forfeit timer that Update checks.
            CogCombatGuiController.Instance.SubmitTurn(submitTurnReq);
            CogNetworkController.Instance.Send(submitTurnReq);
            _lastTurnSubmittedTime = UnityEngine.Time.realtimeSinceStartup;
        }
        else if (IsBotTurn())
        {
            // Bot turns are sent as their own request type, without the GUI call, reward product
            // ids or the submit timestamp.
            SubmitBotTurnRequest submitTurnReq = new SubmitBotTurnRequest()
            {
                gameId = CogGameManager.Instance.GameId,
                gameState = serializedGame,
                gameDelta = serializedDelta,
                productIds = new List<long>(),
                clientVersion = "1.0.10"
            };
            
            CogNetworkController.Instance.Send(submitTurnReq);
        }

        return true;
    }

    /* ############################################################### */
    private void SkipPhase()
    {
        // The phase stays put for PHASE_WAIT_TIME so the skip can be shown, then NextPhase runs.
        // Meanwhile _skipping blocks StartNextPhase.
        _skipping = true;
        CogNotificationController.Instance.SendNotification("cogPhaseSkipped");
        Invoke("NextPhase", PHASE_WAIT_TIME);
    }

    public bool NextButtonIsValid()
    {
        // Next is only valid in the local player's live Assault with no skip pending.
        return !_skipping && currentPhase == Phase.Assault && !InPlayback && Instance.IsLocalPlayersTurn();
    }

    /* ############################################################### */
    private void OnNextPressed(Dictionary<string, object> notificationData)
    {
        if (NextButtonIsValid())
        {
            StartNextPhase();
        }
    }

    private void OnBotTurn(Dictionary<string, object> notificationData)
    {
        CogAI.CogBot.Instance.NewTurn();
    }

    private void OnGameChecked(Dictionary<string, object> notificationData)
    {
        // ACTIVE_FORFEITED ends the game with the local player as winner. ACTIVE with the local
        // user as current player refetches the latest turn, passing ordinal -1 through
        // FetchCurrentGame(false).
        bool success = (bool)notificationData["success"];

        if (success)
        {
            EGameStatus status = (EGameStatus)(int)notificationData["status"];
            if(status == EGameStatus.ACTIVE_FORFEITED)
            {
                Debug.Log("The opponent forfeitted by not taking their turn");
                CogGameManager.Instance.GameStatus = EGameStatus.PENDING_FORFEITED;
                CogCombatController.Instance.EndGameWithWinner(CogCombatController.Instance.LocalPlayer);
            }
            else if(status == EGameStatus.ACTIVE)
            {
                long currentUserId = (long)notificationData["currentUserId"];
                if(currentUserId == CogPlayerController.Instance.Player.UserId)
                {
                    FetchCurrentGame(false);
                }
            }
        }
    }

    private void OnForfeitReceived(Dictionary<string, object> notificationData)
    {
        // A forfeit by any user other than the local one in this game makes the local player the
        // winner.
        List<ForfeitNotification> forfeits = (List<ForfeitNotification>)notificationData["forfeits"];

        foreach(ForfeitNotification forfeit in forfeits)
        {
            if(forfeit.gameId == CogGameManager.Instance.GameId)
            {
                if(forfeit.userId != CogPlayerController.Instance.Player.UserId)
                {
                    CogGameManager.Instance.GameStatus = EGameStatus.PENDING_FORFEITED;
                    CogCombatController.Instance.EndGameWithWinner(CogCombatController.Instance.LocalPlayer);
                }
            }
        }
    }

    /* ############################################################### */
    private void OnTurnSubmitted(Dictionary<string, object> notificationData)
    {
        bool success = (bool) notificationData["success"];
        List<Fulfillment> fulfillments = new List<Fulfillment>();
        // Fulfillments are passed on only for a successful submit that includes them; otherwise
        // the GUI gets an empty list.
        if (success)
        {
            if (notificationData.ContainsKey("fulfillments") && notificationData["fulfillments"] != null)
            {
                fulfillments = (List<Fulfillment>) notificationData["fulfillments"];
            }
        }

        CogCombatGuiController.Instance.SetTurnSubmitted(success, fulfillments);
    }

    /* ############################################################### */
    private bool ResourcesMoreThanZero()
    {
        int total = GetAmountOfAvailableResources(CogConstants.ResourceType.Amethyst);
        total += GetAmountOfAvailableResources(CogConstants.ResourceType.Emerald);
        total += GetAmountOfAvailableResources(CogConstants.ResourceType.Gold);
        total += GetAmountOfAvailableResources(CogConstants.ResourceType.None);

        return total > 0 ? true : false;
    }

    /* ############################################################### */
    public int ResourceCount()
    {
        // Also counts the None resource type, which GetAvailableResources leaves out.
        int total = GetAmountOfAvailableResources(CogConstants.ResourceType.Amethyst);
        total += GetAmountOfAvailableResources(CogConstants.ResourceType.Emerald);
        total += GetAmountOfAvailableResources(CogConstants.ResourceType.Gold);
        total += GetAmountOfAvailableResources(CogConstants.ResourceType.None);
        return total;
    }

    /* ############################################################### */
    public void AddMine(CogMineController mine)
    {
        // Lists are created lazily per resource type.
        if (!mines.ContainsKey(mine.ResourceType))
        {
            mines[mine.ResourceType] = new List<CogMineController>();
        }

        mines[mine.ResourceType].Add(mine);
    }

    /* ############################################################### */
    public void AddResources(CogConstants.ResourceType resourceType, int amount)
    {
        // A missing type starts at 0 before the amount is added.
        if (!resourcesToSpend.ContainsKey(resourceType))
        {
            resourcesToSpend[resourceType] = 0;
        }

        resourcesToSpend[resourceType] += amount;
    }

    /* ############################################################### */
    public void SetResources(CogConstants.ResourceType resourceType, int amount)
    {
        // Ensures the key exists at 0, but only overwrites for a positive amount. Example: with
        // Gold at 4, SetResources(Gold, 0) keeps 4.
        if (!resourcesToSpend.ContainsKey(resourceType))
        {
            resourcesToSpend[resourceType] = 0;
        }

        if (amount > 0)
        {
            resourcesToSpend[resourceType] = amount;
        }
    }

    /// <summary>
    /// Also true when no mines are registered, which makes PlayMine skip.
    /// </summary>
    public bool AllMinesAreConsumed()
    {
        foreach (CogMineController mine in ActiveMines())
        {
            if (mine.GetAvailableResources() > 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Waits 0.1 s, then snapshots mines that still hold resources and shuffles them. Each mine is
    /// recorded and collected 0.15 s apart. NextPhase is called directly at the end, so the
    /// _skipping guard in StartNextPhase does not apply.
    /// </summary>
    public IEnumerator AutoCollectAllMines()
    {
        yield return new WaitForSeconds(0.1f);
        List<CogMineController> minesToCollect = new List<CogMineController>();
        foreach (CogMineController mine in ActiveMines())
        {
            if (mine.GetAvailableResources() > 0)
            {
                minesToCollect.Add(mine);
            }
        }

        CogUtil.ShuffleList(ref minesToCollect, false);

        foreach (CogMineController mine in minesToCollect)
        {
            // The recorded amount is read before CollectMine is called on the mine.
            CogCombatSerializationController.Instance.AddAction(new CogSerializableMineCollectAction(mine, mine.GetAvailableResources()));
            mine.CollectMine();
            yield return new WaitForSeconds(0.15f);
        }

        yield return new WaitForSeconds(PHASE_WAIT_TIME);
        NextPhase();
    }
    
    /* ############################################################### */
    public IEnumerator CollectLeftoverResources(bool advancePhase = true)
    {
        // Small arbitrary pause before starting to let the player know the turn is over
        yield return new WaitForSeconds(2.0f);

        int leftoverAmethyst = GetAmountOfAvailableResources(CogConstants.ResourceType.Amethyst);
        int leftoverEmerald = GetAmountOfAvailableResources(CogConstants.ResourceType.Emerald);
        int leftoverGold = GetAmountOfAvailableResources(CogConstants.ResourceType.Gold);

        Debug.Log("Resources left over: " + leftoverAmethyst + "/" + leftoverEmerald + "/" + leftoverGold);

        if (leftoverAmethyst > 0 || leftoverEmerald > 0 || leftoverGold > 0)
        {
            // The action is recorded and the animation played only if the hero is present and
            // alive at the start. If not, the pool is cleared below without any transfer.
            if (ShouldAddHeroResources())
            {
                CogSerializableCollectHeroResourcesAction action = new CogSerializableCollectHeroResourcesAction()
                {
                    HeroInstanceId = activePlayer.hero.UnitInstanceId,
                    AmethystAmount = leftoverAmethyst,
                    EmeraldAmount = leftoverEmerald,
                    GoldAmount = leftoverGold
                };
                CogCombatSerializationController.Instance.AddAction(action);

                AnimateHeroForLeftOverResources(activePlayer.hero);
                 
                if (leftoverAmethyst > 0)
                {
                    for (int index = 0; index < leftoverAmethyst; index++)
                    {
                        resourcesToSpend[CogConstants.ResourceType.Amethyst]--;

                        if (CogSoundController.Instance.heroMineralCollection != null)
                        {
                           CogSoundController.PlaySound(CogSoundController.Instance.heroMineralCollection);
                        }

                        // Rechecked on every unit. If the hero dies or goes null during the waits,
                        // the remaining units still drain from the pool but are not given to the
                        // hero.
                        if (ShouldAddHeroResources())
                        {
                            activePlayer.hero.AddResources(CogConstants.ResourceType.Amethyst);
                        }

                        yield return new WaitForSeconds(0.2f);
                    }
                }

                if (leftoverEmerald > 0)
                {
                    for (int index = 0; index < leftoverEmerald; index++)
                    {
                        resourcesToSpend[CogConstants.ResourceType.Emerald]--;

                        if (CogSoundController.Instance.heroMineralCollection != null)
                         {
                            CogSoundController.PlaySound(CogSoundController.Instance.heroMineralCollection);
                        }

                        if (ShouldAddHeroResources())
                        {
                            activePlayer.hero.AddResources(CogConstants.ResourceType.Emerald);
                        }

                        yield return new WaitForSeconds(0.2f);
                    }
                }

                if (leftoverGold > 0)
                {
                    for (int index = 0; index < leftoverGold; index++)
                    {
                        resourcesToSpend[CogConstants.ResourceType.Gold]--;

                        if (CogSoundController.Instance.heroMineralCollection != null)
                        {
                            CogSoundController.PlaySound(CogSoundController.Instance.heroMineralCollection);
                        }

                        if (ShouldAddHeroResources())
                        {
                            activePlayer.hero.AddResources(CogConstants.ResourceType.Gold);
                        }

                        yield return new WaitForSeconds(0.2f);
                    }
                }
            }
        }

        // The pool is emptied in every case, including None and any units not handed to the hero.
        resourcesToSpend = new Dictionary<CogConstants.ResourceType, int>();
        CogNotificationController.Instance.SendNotification("cogHeroResourcesCollected");


        // Passing false lets a caller collect leftovers without ending the turn.
        if (advancePhase)
        {
            Invoke("NextPhase", PHASE_WAIT_TIME);
        }
    }

    /* ############################################################### */
    private bool ShouldAddHeroResources()
    {
        return activePlayer.hero != null && !activePlayer.hero.IsDead();
    }

    /* ############################################################### */
    public void AddActionPoints(int amount)
    {
        actionPoints += amount;
    }

    /* ############################################################### */
    public int GetAmountOfAvailableResources(CogConstants.ResourceType resourceType)
    {
        // A null pool or missing type reads as 0, so callers never get a KeyNotFoundException.
        if (resourcesToSpend == null)
        {
            return 0;
        }

        if (!resourcesToSpend.ContainsKey(resourceType))
        {
            return 0;
        }

        return resourcesToSpend[resourceType];
    }

    /* ############################################################### */
    public Cost GetAvailableResources()
    {
        // Only the three colored types are included; None is left out.
        return new Cost
        {
            Amethyst = GetAmountOfAvailableResources(CogConstants.ResourceType.Amethyst),
            Emerald = GetAmountOfAvailableResources(CogConstants.ResourceType.Emerald),
            Gold = GetAmountOfAvailableResources(CogConstants.ResourceType.Gold)
        };
    }

    /* ############################################################### */
    public bool SpendResources(CogConstants.ResourceType resourceType, int amount)
    {
        // Fails for a type that was never added, even for amount 0. Otherwise it deducts only when
        // the pool covers the amount.
        if (resourcesToSpend == null)
        {
            return false;
        }

        if (!resourcesToSpend.ContainsKey(resourceType))
        {
            return false;
        }

        if (GetAmountOfAvailableResources(resourceType) < amount)
        {
            return false;
        }

        resourcesToSpend[resourceType] -= amount;
        return true;
    }

    /* ############################################################### */
    public bool SpendResources(int amethystAmount, int emeraldAmount, int goldAmount)
    {
        // All three checks run before any deduction, so the spend is all-or-nothing. Deductions
        // happen only for positive amounts. A zero cost on a type missing from the pool therefore
        // passes the check and never touches the absent key.
        Debug.Log("Spending resources [" + amethystAmount + "/" + emeraldAmount + "/" + goldAmount + "] from " + this.resourcesToSpend);
        if (resourcesToSpend == null)
        {
            return false;
        }

        if (GetAmountOfAvailableResources(CogConstants.ResourceType.Amethyst) < amethystAmount)
        {
            return false;
        }

        if (GetAmountOfAvailableResources(CogConstants.ResourceType.Emerald) < emeraldAmount)
        {
            return false;
        }

        if (GetAmountOfAvailableResources(CogConstants.ResourceType.Gold) < goldAmount)
        {
            return false;
        }

        if (amethystAmount > 0)
        {
            resourcesToSpend[CogConstants.ResourceType.Amethyst] -= amethystAmount;
        }

        if (emeraldAmount > 0)
        {
            resourcesToSpend[CogConstants.ResourceType.Emerald] -= emeraldAmount;
        }

        if (goldAmount > 0)
        {
            resourcesToSpend[CogConstants.ResourceType.Gold] -= goldAmount;
        }

        return true;
    }

    /* ############################################################### */
    protected List<CogMineController> ActiveMines()
    {
        // Flattens the lists in enum declaration order.
        List<CogMineController> activeMines = new List<CogMineController>();

        foreach (CogConstants.ResourceType resourceTypeValue in Enum.GetValues(typeof(CogConstants.ResourceType)))
        {
            if (mines.ContainsKey(resourceTypeValue))
            {
                foreach (CogMineController mine in mines[resourceTypeValue])
                {
                    activeMines.Add(mine);
                }
            }
        }

        return activeMines;
    }

    public bool HasAvailableActionPoints(int requiredActionPoints)
    {
        // Signals the GUI when the points are insufficient, so callers only need to handle the
        // false result.
        if (Instance.actionPoints < requiredActionPoints)
        {
            CogCombatGuiController.Instance.SignalNoActionPoints();
            return false;
        }
        return true;
    }

    public void UseCard(CogCombatCardBehavior card)
    {
        // Mine cards count toward the per-turn limit even in playback.
        if (card.CardData != null && card.CardData.CardType == CogConstants.CardType.Mine)
        {
            MinesUsedThisTurn++;
            CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
        }

        // Resources are deducted only outside playback, and only the three colored costs. A failed
        // spend is logged, but the card use is not undone.
        if (!InPlayback)
        {
            if (SpendResources(card.GetAttribute(CogConstants.CardAttribute.AmethystCost),
                card.GetAttribute(CogConstants.CardAttribute.EmeraldCost),
                card.GetAttribute(CogConstants.CardAttribute.GoldCost)))
            {
                CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
            }
            else
            {
                Debug.LogWarning("Failed to spend resources for Using a card!");
            }
        }
    }

    /* ############################################################### */
    public bool CanUseMineCard()
    {
        return MinesUsedThisTurn < CogCombatController.Instance.MineCardsAllowedPerTurn;
    }

    /* ############################################################### */
    public bool CanUseCard(CogCombatCardBehavior card)
    {
        // Rejects when it is not the local turn, the card has no data, the game is over, or
        // playback is running. A bot turn with card data gets past this gate even when game over
        // or in playback.
        if (!IsLocalPlayersTurn() || card.CardData == null || currentPhase == Phase.GameOver ||
            Instance.InPlayback)
        {
            if (!IsBotTurn() || card.CardData == null)
            {
                return false;
            }
        }


        if (card.CardData.CardType == CogConstants.CardType.Mine &&
            MinesUsedThisTurn >= CogCombatController.Instance.MineCardsAllowedPerTurn)
        {
            return false;
        }

        bool isValidPhase = currentPhase == Phase.Assault;
        bool cardIsPlayersCard = card.deckController.myPlayer == activePlayer;

        int amethystResources = GetAmountOfAvailableResources(CogConstants.ResourceType.Amethyst);
        int goldResources = GetAmountOfAvailableResources(CogConstants.ResourceType.Gold);
        int emeraldResources = GetAmountOfAvailableResources(CogConstants.ResourceType.Emerald);
        bool hasResources = true;
        if (amethystResources < card.GetAttribute(CogConstants.CardAttribute.AmethystCost))
        {
            hasResources = false;
        }

        if (emeraldResources < card.GetAttribute(CogConstants.CardAttribute.EmeraldCost))
        {
            hasResources = false;
        }

        if (goldResources < card.GetAttribute(CogConstants.CardAttribute.GoldCost))
        {
            hasResources = false;
        }

        // Each colored cost is checked on its own, and the neutral cost against the sum of all
        // three colors, not against what remains after the colored costs. Example: 2 amethyst and
        // 1 gold cover a card costing 1 amethyst plus 3 neutral.
        if (amethystResources + emeraldResources + goldResources <
            card.GetAttribute(CogConstants.CardAttribute.NeutralCost))
        {
            hasResources = false;
        }

        return isValidPhase && cardIsPlayersCard && hasResources;
    }

    public bool CanMoveUnit(CogUnitController unit)
    {
        // Unlike IsUnitsTurn, this also requires at least one action point.
        return activePlayer == unit.ControllingPlayer && currentPhase == Phase.Assault && actionPoints > 0;
    }

    public bool IsUnitsTurn(CogUnitController unit)
    {
        return activePlayer == unit.ControllingPlayer && currentPhase == Phase.Assault;
    }

    private void OnUnitPerformAction(Dictionary<string, object> notificationData)
    {
        CogUnitController unit = (CogUnitController) notificationData["unit"];
        // A new move, attack or interact costs one point. Continuing a move, and any other action
        // string, is free.
        switch (unit.lastAction)
        {
            case "cogUnitActionNewMove":
            case "cogUnitActionAttack":
            case "cogUnitActionInteract":
                UseAp();
                break;
            case "cogUnitActionContinueMove":
                break;
        }
    }

    public void UseAp()
    {
        // No lower bound is applied here. CanMoveUnit and HasAvailableActionPoints are the checks
        // shown in this class.
        actionPoints--;
        CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
    }

    /* ############################################################### */
    public void ExtraCardButtonPressed()
    {
        // Compares directly with LocalPlayer, so unlike IsLocalPlayersTurn a test or tutorial game
        // still logs the opponent's name on its turn.
        bool isLocalPlayersTurn = activePlayer == CogCombatController.Instance.LocalPlayer;
        
        CogCombatGuiController.Instance.AddBattleLogAction(
        Localization.GetLocalizedString(
            LocalizationSettings.LanguageFiles.Game,
            (isLocalPlayersTurn ? "combatSpendGem" : "combatSpendsGem"),
            (isLocalPlayersTurn ? Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Game, "combatYou") : activePlayer.Username),
            Localization.GetLocalizedString(
                LocalizationSettings.LanguageFiles.Game,
                "combatDrawExtraCard")));

        // Recorded before the card is dealt. No resources are deducted in this method.
        CogCombatSerializationController.Instance.AddAction(new CogSerializableExtraCardAction());

        activePlayer.deckController.DealCardFromDeck();
        CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
    }

    /* ############################################################### */
    public void ExtraAPConfirmed()
    {
        bool isLocalPlayersTurn = activePlayer == CogCombatController.Instance.LocalPlayer;
        
        CogCombatGuiController.Instance.AddBattleLogAction(
             Localization.GetLocalizedString(
                 LocalizationSettings.LanguageFiles.Game,
                 (isLocalPlayersTurn ? "combatSpendGems" : "combatSpendsGems"),
                 (isLocalPlayersTurn ? Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Game, "combatYou") : activePlayer.Username),
                 2.ToString(),
                 Localization.GetLocalizedString(
                     LocalizationSettings.LanguageFiles.Game,
                     "combatGetExtraAp")));
        // Grants 3 points. The recorded action carries 3 and 2, and 2 matches the count shown in
        // the battle log text.
        AddActionPoints(3);
        CogCombatSerializationController.Instance.AddAction(new CogSerializableAPAction(3, 2));
        CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");

        if (lastSelectedUnit != null)
        {
            // Refreshes the last selected unit's tiles so the added points show right away.
            lastSelectedUnit.RefreshActionTiles();
        }
    }

    /* ############################################################### */
    private void SpendResourcesForExtraCardOrAPButton(int amount)
    {
        switch (activePlayer.Faction)
        {
            case CogConstants.Faction.Briarwood:
                SpendResources(CogConstants.ResourceType.Emerald, amount);
                break;
            case CogConstants.Faction.Embercult:
                SpendResources(CogConstants.ResourceType.Amethyst, amount);
                break;
            case CogConstants.Faction.Stonehold:
                SpendResources(CogConstants.ResourceType.Gold, amount);
                break;
            default:
                print("No faction for this player?");
                break;
        }

        CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
    }

    /* ############################################################### */
    public void AnimateHeroForLeftOverResources(CogHeroController hero)
    {
        // Builds the effect path from the hero's faction, adding the _Alt suffix when the active
        // player uses alternate visuals. Any other faction leaves the path as just the Effects/
        // prefix.
        if (hero != null)
        {
            hero.AnimateActivatedAbility("buff stand", null);
            string animName = "Effects/";
            switch (hero.UnitData.Faction)
            {
                case CogConstants.Faction.Briarwood:
                    animName += "Gem_Infuse_Briarwood";
                    break;
                case CogConstants.Faction.Embercult:
                    animName += "Gem_Infuse_Embercult";
                    break;
                case CogConstants.Faction.Stonehold:
                    animName += "Gem_Infuse_Stonehold";
                    break;
            }

            if (CogCombatController.Instance.ShouldPlayerUseAltVisuals(activePlayer))
            {
                animName += "_Alt";
            }

            CogCombatUtil.ApplyEffect(hero, animName, hero);
        }
    }

    /* ############################################################### */
    public float SecondsLeftInTurn()
    {
        // Can go negative. Example: a 60 s timer started at 100 s and read at 130 s gives 30; read
        // at 170 s it gives -10, which Update treats as timed out.
        float secondsLeftInTurn = CogGameManager.Instance.GameTimerLength - (UnityEngine.Time.realtimeSinceStartup - _turnStartTime);
        return secondsLeftInTurn;
    }

    private void OnTurnsEndedNotificationReceived(Dictionary<string, object> notificationData)
    {
        // we got a notification that certain games had their turn ended
        List<EndTurnNotification> turnsEnded = (List<EndTurnNotification>)notificationData["turnsEnded"];

        // The first entry for this game refetches at the current turn's ordinal and marks the
        // notifications handled. The method then returns, so later entries are not processed.
        foreach (EndTurnNotification endedTurn in turnsEnded)
        {
            if (endedTurn.gameId == CogGameManager.Instance.GameId)
            {
                FetchCurrentGame();

                CogNetworkNotificationManager.Instance.FlagNotificationsAsHandled(CogNetworkNotificationManager.NotificationType.EndTurnNotification, CogGameManager.Instance.GameId);

                return; // return because we may have already flagged the notifications as handled
            }
        }
    }

    /// <summary>
    /// Only updates for this game are used. Each string is deserialized with the vector and action
    /// converters. All actions from this call go into one new CogPlaybackActions component added
    /// under the lock. Update does not play it until LoadedData and RegisteredAssets are set.
    /// </summary>
    private void OnGameUpdatesReceived(Dictionary<string, object> notificationData)
    {
        List<GameUpdateNotification> notifications = (List<GameUpdateNotification>)notificationData["gameUpdates"];

        List<CogSerializableAction> actionsToAdd = new List<CogSerializableAction>();

        Pathfinding.Serialization.JsonFx.JsonReaderSettings serializerSettings = new Pathfinding.Serialization.JsonFx.JsonReaderSettings();
        serializerSettings.AddTypeConverter(new VectorConverter());
        serializerSettings.AddTypeConverter(new CogSerializableActionConverter());

        foreach (GameUpdateNotification notification in notifications)
        {
            if (notification.gameId == CogGameManager.Instance.GameId)
            {
                foreach(string lastActivity in notification.lastActivity)
                {
                    Debug.Log("Action: " + lastActivity);

                    // deserialize those actions into the action queue
                    Pathfinding.Serialization.JsonFx.JsonReader reader = new Pathfinding.Serialization.JsonFx.JsonReader(lastActivity, serializerSettings);
                    CogSerializableAction actionToAdd = (CogSerializableAction)reader.Deserialize(typeof(CogSerializableAction));
                    actionsToAdd.Add(actionToAdd);
                }
            }
        }

        if(actionsToAdd.Count > 0)
        {
            lock (_playbackActionLock)
            {
                GameObject gameObject = new GameObject("Playback Actions");
                CogPlaybackActions playbackAction = gameObject.AddComponent<CogPlaybackActions>();
                playbackAction.Actions = actionsToAdd;
                _playbackActions.Add(playbackAction);
            }
        }
    }

    private void OnRequiredDataLoaded(Dictionary<string, object> notificationData)
    {

    }
 
    public void ClearPlaybackActions()
    {
        lock (_playbackActionLock)
        {
            _playbackActions.Clear();
        }
    }

    public void FetchCurrentGame()
    {
        // Defaults to fetching at the current turn's ordinal.
        FetchCurrentGame(true);
    }

    public void FetchCurrentGame(bool respectTurn)
    {
        // Sends nothing while a fetch is in flight. Example: Turn 4 requests ordinal 3, and
        // respectTurn false requests -1. InPlayback is cleared as soon as the request goes out.
        if(!_fetchingGame)
        {
            _fetchingGame = true;

            GetGameRequest req = new GetGameRequest()
            {
                gameId = CogGameManager.Instance.GameId,
                ordinal = Turn - 1,
                clientVersion = "1.0.10"
            };
            if (!respectTurn)
            {
                req.ordinal = -1;
            }
            CogNetworkController.Instance.Send(req);
            InPlayback = false;
        }
    }

    private void OnGameRetrieved(Dictionary<string, object> notificationData)
    {
        if ((bool)notificationData["success"])
        {
            Debug.Log("Retrieved turn");
            // The reply is applied only when no new-game fetch or serialized turn is running, it
            // belongs to this game, and it is flagged as the current turn.
            if (!FetchingNewGame && !CogCombatSerializationController.Instance.RunningSerializedTurn 
                && (long)notificationData["gameId"] == CogGameManager.Instance.GameId 
                && (bool)notificationData["currentTurn"])
            {
                // See if there was a change in the game_status
                if(notificationData.ContainsKey("status"))
                {
                    Debug.Log("Game Status Change! " + notificationData["status"]);
                    CogGameManager.Instance.GameStatus = (EGameStatus)(int)notificationData["status"];
                }

                // Now access the GameStatus to determine how to react
                Debug.Log("Game Status: " + CogGameManager.Instance.GameStatus);

                // Queued websocket actions are dropped, because the retrieved state and delta
                // replace them. LoadRequested hands the load to the game manager.
                Instance.ClearPlaybackActions();
                CogGameManager.Instance.SerializedGameState = (string)notificationData["gameState"];
                CogGameManager.Instance.SerializedGameDelta = (string)notificationData["gameDelta"];
                
                CogGameManager.Instance.Activity = (Activity)notificationData["activity"];
                CogGameManager.Instance.LoadRequested = true;
            }
        }

        // Cleared for every reply, including failed or ignored ones, so a later FetchCurrentGame
        // can send again.
        _fetchingGame = false;
    }

    /* ############################################################### */
    protected override void OnDestroy()
    {
        // Removes exactly the listeners that Start registered.
        base.OnDestroy();

        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameRetrieved",
            OnGameRetrieved);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNewGameRequested",
            OnNewGameRequested);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNextButtonPressed",
            OnNextPressed);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitPerformAction",
            OnUnitPerformAction);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogTurnSubmitted",
            OnTurnSubmitted);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGameChecked",
            OnGameChecked);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogBotTurnBegin", OnBotTurn);

        // Remove Websocket message listeners
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNotificationGameUpdatesReceieved", OnGameUpdatesReceived);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNotificationForfeitsReceived", OnForfeitReceived);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogRequiredDataLoaded", OnRequiredDataLoaded);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNotificationTurnsEnded", OnTurnsEndedNotificationReceived);
    }
}
