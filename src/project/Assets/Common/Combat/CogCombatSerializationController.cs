/*
 * Captures the combat board into serializable snapshots and rebuilds a match from a serialized
 * game state plus a turn delta, then replays that turn's recorded actions.
 * SerializeCurrentGameState takes a start-of-turn snapshot into private lists. AddAction numbers
 * and records each action taken during the turn. GetSerializedGameState and GetSerializedGameDelta
 * turn these into strings, and SubmitActionsToServer sends the newer actions in realtime games. On
 * the load side, Update picks up a pending state and delta from the game manager and calls
 * LoadSerializedTurn, whose coroutine fetches content, loads assets, syncs map, units, decks and
 * conditions in several passes, queues the delta's actions, and reconciles the board with the
 * delta's end state. The coroutines wait by polling shared flags that notification handlers or
 * nested coroutines flip.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

using CogNetwork;


public class CogCombatSerializationController : CogMonoBehaviour {
	/// <summary>
	/// Backing field for the static Instance. Awake overwrites it, so the most recently awakened
	/// controller is the one every static caller reaches.
	/// </summary>
	private static CogCombatSerializationController _instance;

	protected bool _replayTurn = false;
	/// <summary>
	/// Set by SyncUnit when ability data is missing. Once true, it stops the fatal dialog from
	/// being shown again and stops RunSerializedTurn from starting the next phase or ending the
	/// game. Nothing in this class clears it.
	/// </summary>
	protected bool _failedLoading = false;

	/// <summary>
	/// Shape of the decoded _lastActivity string used by PlaySerializedActivity. Each entry is one
	/// action encoded as its own JSON string, which is deserialized separately with the action
	/// converters.
	/// </summary>
	public class ActivityActions {
		public string[] actions;
	}

	/// <summary>
	/// True only between SerializeCurrentGameState and the end of a non-retry RunSerializedTurn.
	/// Both GetSerialized methods return null while it is false, because the snapshot lists they
	/// read are only filled by SerializeCurrentGameState.
	/// </summary>
	protected bool ReadyToSerialize = false;

	/// <summary>
	/// Number given to the next recorded action. AddAction post-increments it, so keys in _actions
	/// run 0, 1, 2 … without gaps. GetSerializedGameDelta depends on that when it reads keys 0 up
	/// to _nextAction - 1.
	/// </summary>
	public int _nextAction = 0;
	public float DelayBetweenActions = 1f;

	/// <summary>
	/// Recorded actions of the current turn, keyed by their ActionNumber. SerializeCurrentGameState
	/// replaces the whole dictionary, so the log covers only the turn since the last snapshot.
	/// </summary>
	public Dictionary<int, CogSerializableAction> _actions = new Dictionary<int, CogSerializableAction>();

	/// <summary>
	/// High-water mark of action numbers already submitted; -1 means none. SubmitActionsToServer
	/// sends only actions numbered above it. AddAction also advances it while HasSerializedActivity
	/// is set, so actions re-recorded from a saved activity count as already sent.
	/// </summary>
	public int _highestActionSentToServer = -1;
	/// <summary>
	/// ActionNumber of the last action PlayActions queued, or of the ResetTurn it stripped. -1
	/// means nothing has been played back. RunSerializedTurn uses -1 in realtime games to choose
	/// full board setup over appending new actions.
	/// </summary>
	private int _lastActionPlayedBack = -1;


	/// <summary>
	/// Deck snapshots keyed by player number, 1 for playerOne and 2 for playerTwo, filled by
	/// SerializeCurrentGameState.
	/// </summary>
	private Dictionary<int, List<CogSerializableCard>> _playerDecks;

	/// <summary>
	/// Player-level condition snapshots, keyed by the same 1/2 player numbers as _playerDecks.
	/// </summary>
	private Dictionary<int, List<CogSerializableCondition>> _playerConditions;

	private List<CogSerializableHero> _heroes;
	private List<CogSerializableUnit> _units;
	private List<CogSerializableMine> _mines;
	private List<CogSerializableSpawnPoint> _spawnPoints;
	private List<CogSerializableTrap> _traps;

	private List<CogSerializableChatMessage> _chatMessages;
	/// <summary>
	/// Resource tile snapshot. Unlike the other lists, GetSerializedGameDelta rebuilds this one
	/// from the live map. A state serialized after a delta therefore carries the current tiles.
	/// </summary>
	private List<CogSerializableResourceTile> _resourceTile;
	/// <summary>
	/// Once true, hero assets are not registered again on later loads handled by this controller.
	/// </summary>
	private bool _loadedHeroes;

	/// <summary>
	/// The next three strings hold the last non-retry input to LoadSerializedTurn, kept for
	/// ReplayTurn and RetryTurn.
	/// </summary>
	private string _lastGameState = null;
	/// <summary>
	/// Turn-start state captured by SaveRetryGameState. RetryTurn pairs it with _lastGameDelta.
	/// </summary>
	private string _retryGameState = null;
	private string _lastGameDelta = null;
	private string _lastActivity = null;

	/// <summary>
	/// Id counters copied at snapshot time and written into the full state. The delta instead reads
	/// the live counters, so the pair shows the counters before and after the turn.
	/// </summary>
	private int _nextUnitInstanceID;
	private int _nextConditionInstanceID;

	public static CogCombatSerializationController Instance {
		get {
			return _instance;
		}
	}

	/// <summary>
	/// While true, Update holds back a pending turn load.
	/// </summary>
	public bool RewardsModalOpen;

	/// <summary>
	/// Set before each content fetch and cleared by OnContentFetched. SetupMap and
	/// LoadRequiredDataForGame both spin on it, so only one fetch can be awaited at a time without
	/// the flags colliding.
	/// </summary>
	private bool _fetchingContent = false;
	public bool FetchingContent {
		get { return _fetchingContent; }
	}

	/// <summary>
	/// Cleared by RunSerializedTurn before LoadRequiredData and set by OnRequiredDataLoaded when
	/// the "cogRequiredDataLoaded" notification arrives.
	/// </summary>
	private bool _requiredDataLoadedFromCDS = false;
	/// <summary>
	/// Completion flag for the nested SetupMap and SetPlayerDeckAndHand coroutines. The caller
	/// clears it, starts one of them, and polls until that coroutine sets it.
	/// </summary>
	private bool _setupCompleted = false;
	/// <summary>
	/// True while PlayActions is queueing. A second PlayActions call waits on it, and Update will
	/// not start a load while it is set.
	/// </summary>
	private bool _playingActions = false;
	/// <summary>
	/// Set after a turn load when a saved activity string exists. It blocks normal AddAction
	/// recording until PlaySerializedActivity or PlaySerializedAction clears it.
	/// </summary>
	public bool HasSerializedActivity = false;



	/// <summary>
	/// True from the start of RunSerializedTurn until just before it decides between forfeit, game
	/// over, or the next phase.
	/// </summary>
	public bool RunningSerializedTurn { get; private set; }

	protected override void Awake() {
		base.Awake();

		// Assigned in Awake, so the static Instance is usable by other components during their
		// Start.
		_instance = this;
	}

	// Use this for initialization
	protected override void Start() {

		base.Start();

		// These two listeners drive the _fetchingContent and _requiredDataLoadedFromCDS polling
		// flags. OnDestroy removes them with the same responder and handler pairs.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogContentFetched", OnContentFetched);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogRequiredDataLoaded", OnRequiredDataLoaded);
	}

	/// <summary>
	/// Stores a full state string for RetryTurn. It is null if SerializeCurrentGameState has not
	/// run since the last non-retry load. On the first turn the same string also becomes
	/// _lastGameDelta, so RetryTurn has the delta it requires even before any turn was loaded.
	/// </summary>
	public void SaveRetryGameState(bool isFirstTurn = false) {
		_retryGameState = GetSerializedGameState();
		if (isFirstTurn) {
			_lastGameDelta = _retryGameState;
		}
	}

	/// <summary>
	/// Starts a new turn's recording. It clears the action log and send mark, then copies heroes,
	/// non-hero units, mines, spawn points, traps, resource tiles, both decks, both players'
	/// conditions and the id counters into the snapshot fields. GetSerializedGameState later reads
	/// these fields.
	/// </summary>
	public void SerializeCurrentGameState() {
		ReadyToSerialize = true;
		_nextAction = 0;

		_highestActionSentToServer = -1;
		_actions = new Dictionary<int, CogSerializableAction>();

		_heroes = new List<CogSerializableHero>();
		if(CogCombatController.Instance.playerOne.hero != null) {
			_heroes.Add(new CogSerializableHero(CogCombatController.Instance.playerOne.hero));
		}
		if (CogCombatController.Instance.playerTwo.hero != null) {
			_heroes.Add(new CogSerializableHero(CogCombatController.Instance.playerTwo.hero));
		}

		_units = new List<CogSerializableUnit>();
		foreach (ICogTargetable targetable in CogCombatUtil.GetUnitList(null, CogCombatUtil.UnitListScope.All)) {
			// `is` binds tighter than `==`, so this keeps unit controllers that are not heroes.
			// Heroes are already stored in _heroes.
			if (targetable is CogUnitController && targetable is CogHeroController == false) {
				_units.Add(new CogSerializableUnit((CogUnitController)targetable));
			}
		}

		_mines = new List<CogSerializableMine>();
		foreach (CogMineController mine in CogMapController.Instance.mines) {
			_mines.Add(new CogSerializableMine(mine));
		}

		_spawnPoints = new List<CogSerializableSpawnPoint>();
		foreach (CogSpawnTile spawnPoint in CogMapController.Instance.spawnPoints) {
			_spawnPoints.Add(new CogSerializableSpawnPoint(spawnPoint));
		}

		_traps = new List<CogSerializableTrap>();
		foreach (CogTrapTile trap in CogMapController.Instance.traps) {
			_traps.Add(new CogSerializableTrap(trap));
		}
		_resourceTile = new List<CogSerializableResourceTile>();
		foreach (CogResourceTile resource in CogMapController.Instance.resourceTiles) {
			_resourceTile.Add(new CogSerializableResourceTile(resource));
		}
		

		_playerDecks = new Dictionary<int, List<CogSerializableCard>>();
		// Decks are serialized from the deck controllers' DeckState card instances, under key 1
		// for playerOne and key 2 for playerTwo.
		_playerDecks.Add(1, GetListOfSerializedCards(CogCombatController.Instance.playerOne.deckController.DeckState));
		_playerDecks.Add(2, GetListOfSerializedCards(CogCombatController.Instance.playerTwo.deckController.DeckState));

		_playerConditions = new Dictionary<int, List<CogSerializableCondition>>();
		List<CogSerializableCondition> playerConditions = new List<CogSerializableCondition>();
		foreach (CogCondition condition in CogCombatController.Instance.playerOne.PlayerConditions) {
			playerConditions.Add(new CogSerializableCondition(condition));
		}
		_playerConditions.Add(1, playerConditions);

		playerConditions = new List<CogSerializableCondition>();
		foreach (CogCondition condition in CogCombatController.Instance.playerTwo.PlayerConditions) {
			playerConditions.Add(new CogSerializableCondition(condition));
		}
		_playerConditions.Add(2, playerConditions);

		// Copied now so that the saved state records the counters as they were at turn start,
		// before actions in the turn create units or conditions.
		_nextUnitInstanceID = CogCombatController.Instance.NextUnitInstanceID;
		_nextConditionInstanceID = CogCombatController.Instance.NextConditionInstanceID;
	}

	/// <summary>
	/// Records an action with the next sequential number. Nothing is recorded during playback, so
	/// actions replayed by this controller are not appended again. While a saved activity is
	/// pending, only callers passing allowWhenHasSerializedActivity (PlaySerializedActivity) are
	/// recorded, and each one also moves the send mark. Example: with _nextAction 3, the action
	/// becomes number 3 and _nextAction becomes 4.
	/// </summary>
	public void AddAction(CogSerializableAction action, bool allowWhenHasSerializedActivity = false) {
		if (CogGamePhaseController.Instance.InPlayback == false) {
			if (HasSerializedActivity == false || allowWhenHasSerializedActivity) {
				action.ActionNumber = _nextAction++;
				_actions.Add(action.ActionNumber, action);

				if (HasSerializedActivity) {
					_highestActionSentToServer = action.ActionNumber;
				}
			}
		}
	}

	public bool HasActions() {
		return _actions.Count > 0;
	}

	/// <summary>
	/// Sends actions numbered above _highestActionSentToServer, and only in realtime games. Each
	/// action is encoded with CogUtil.Encode and sent as the lastActivity list of an update request
	/// with the game id. Afterwards the mark is set to the number of the last action in the list.
	/// Example: actions 0–4 with mark 2 sends actions 3 and 4, and the mark becomes 4.
	/// </summary>
	public void SubmitActionsToServer() {
		if (!CogGameManager.Instance.RealtimePlayback) {
			return;
		}

		// Compares the action count with the send mark. Example: five actions and a mark of 2 pass
		// (5 > 2), while five actions with a mark of 4 also pass and then return at the empty
		// check below.
		if(_actions.Count > _highestActionSentToServer) {
			List<CogSerializableAction> actionsToSend = new List<CogSerializableAction>();

			foreach (var kvp in _actions) {
				if(kvp.Value.ActionNumber > _highestActionSentToServer) {
					actionsToSend.Add(kvp.Value);
				}
			}

			// Nothing newer than the mark, so no request is sent and the mark is unchanged.
			if (actionsToSend.Count < 1) {
				return;
			}

			List<string> encodedActions = new List<string>();
			foreach (CogSerializableAction action in actionsToSend) {
				encodedActions.Add(CogUtil.Encode(action));
			}

			CogNetwork.GameService.SubmitUpdateRequest request = new CogNetwork.GameService.SubmitUpdateRequest();
			request.gameId = CogGameManager.Instance.GameId;
			request.lastActivity = encodedActions;

			CogNetwork.CogNetworkController.Instance.Send(request);
			_highestActionSentToServer = actionsToSend[actionsToSend.Count - 1].ActionNumber;
		}
	}

	/// <summary>
	/// Setting -1 makes the next realtime RunSerializedTurn perform full board setup. It also makes
	/// PlayActions with respectActionNumber expect action 0 next.
	/// </summary>
	public void ResetLastActionPlayedBack() {
		_lastActionPlayedBack = -1;
	}

	/// <summary>
	/// ReplayTurn refuses to reload once any recorded action reports itself as player-initiated.
	/// This keeps a turn the player has acted in from being replayed over.
	/// </summary>
	public bool HasTakenPlayerInitiatedAction() {
		foreach(var kvp in _actions) {
			if(kvp.Value.IsPlayerInitiatedAction()) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Builds the full state from the snapshot lists plus values read live: turn, active player,
	/// map id, revision and scene, and each player's user id, hero id and faction. PlayerID is 1
	/// when the active player is playerOne and 2 otherwise. It returns null before
	/// SerializeCurrentGameState, whose lists this dereferences.
	/// </summary>
	public string GetSerializedGameState() {
		if (!ReadyToSerialize) {
			return null;
		}

		var serializable = new CogSerializableGameState();
		serializable.GameTurn = CogGamePhaseController.Instance.Turn;
		serializable.PlayerID = (CogGamePhaseController.Instance.activePlayer == CogCombatController.Instance.playerOne) ? 1 : 2;
		serializable.NextUnitInstanceID = _nextUnitInstanceID;
		serializable.NextConditionInstanceId = _nextConditionInstanceID;

		serializable.MapID = CogMapController.Instance.MapData.id;
		serializable.MapRevision = CogMapController.Instance.MapData.Revision;
		serializable.MapScene = CogGameManager.Instance.MapScene;

		serializable.Player1UserID = CogCombatController.Instance.playerOne.UserId;
		serializable.Player1HeroID = CogCombatController.Instance.playerOne.HeroId;
		serializable.Player1Faction = CogCombatController.Instance.playerOne.Faction.ToString();

		serializable.Player2UserID = CogCombatController.Instance.playerTwo.UserId;
		serializable.Player2HeroID = CogCombatController.Instance.playerTwo.HeroId;
		serializable.Player2Faction = CogCombatController.Instance.playerTwo.Faction.ToString();

		serializable.Heroes = _heroes.ToArray();
		serializable.Units = _units.ToArray();
		serializable.Mines = _mines.ToArray();
		serializable.SpawnPoints = _spawnPoints.ToArray();
		serializable.Traps = _traps.ToArray();
		serializable.ResourceTiles = _resourceTile.ToArray();

		// Deck and condition arrays are only set for player keys present.
		// SerializeCurrentGameState adds both keys, so normally both are filled.
		if (_playerDecks.ContainsKey(1)) {
			serializable.Player1Deck = _playerDecks[1].ToArray();
		}
		if(_playerDecks.ContainsKey(2)) {
			serializable.Player2Deck = _playerDecks[2].ToArray();
		}

		if (_playerConditions.ContainsKey(1)) {
			serializable.Player1Conditions = _playerConditions[1].ToArray();
		}
		if (_playerConditions.ContainsKey(2)) {
			serializable.Player2Conditions = _playerConditions[2].ToArray();
		}

		return serializable.Serialize();
	}

	/// <summary>
	/// Builds the end-of-turn delta. It holds the recorded actions in number order plus the live
	/// heroes, non-hero units, resource tiles, decks, player conditions and id counters at the
	/// moment of the call. RunSerializedTurn later uses this delta both as the action list to play
	/// and as the state to reconcile against.
	/// </summary>
	public string GetSerializedGameDelta() {
		if (!ReadyToSerialize) {
			return null;
		}

		var serializable = new CogSerializableGameDelta();

		serializable.GameTurn = CogGamePhaseController.Instance.Turn;
		serializable.PlayerID = (CogGamePhaseController.Instance.activePlayer == CogCombatController.Instance.playerOne) ? 1 : 2;

		List<CogSerializableAction> actions = new List<CogSerializableAction>();
		// Reads keys 0 to _nextAction - 1 in order. This relies on AddAction's gap-free numbering;
		// a missing key throws KeyNotFoundException.
		for (int i = 0; i < _nextAction; i++) {
			actions.Add(_actions[i]);
		}

		serializable.Actions = actions.ToArray();

		List<CogSerializableHero> heroes = new List<CogSerializableHero>();
		if(CogCombatController.Instance.playerOne.hero != null) {
			heroes.Add(new CogSerializableHero(CogCombatController.Instance.playerOne.hero));
		}
		if (CogCombatController.Instance.playerTwo.hero != null) {
			heroes.Add(new CogSerializableHero(CogCombatController.Instance.playerTwo.hero));
		}
		serializable.Heroes = heroes.ToArray();

		List<CogSerializableUnit> units = new List<CogSerializableUnit>();
		foreach (ICogTargetable targetable in CogCombatUtil.GetUnitList(null, CogCombatUtil.UnitListScope.All)) {
			if (targetable is CogUnitController && targetable is CogHeroController == false) {
				Debug.LogError("[MG] Adding Unit: " + targetable);
				units.Add(new CogSerializableUnit((CogUnitController)targetable));
			}
		}

		// Overwrites the snapshot field as well as feeding the delta. This is why the tile list
		// differs from the other snapshot lists.
		_resourceTile = new List<CogSerializableResourceTile>();
		foreach (CogResourceTile resource in CogMapController.Instance.resourceTiles) {
			_resourceTile.Add(new CogSerializableResourceTile(resource));

		}
		serializable.ResourceTiles = _resourceTile.ToArray();

		serializable.Units = units.ToArray();

		serializable.Player1Deck = GetListOfSerializedCards(CogCombatController.Instance.playerOne.deckController.DeckState).ToArray();
		serializable.Player2Deck = GetListOfSerializedCards(CogCombatController.Instance.playerTwo.deckController.DeckState).ToArray();

		List<CogSerializableCondition> playerConditions = new List<CogSerializableCondition>();
		foreach (CogCondition condition in CogCombatController.Instance.playerOne.PlayerConditions) {
			playerConditions.Add(new CogSerializableCondition(condition));
		}
		serializable.Player1Conditions = playerConditions.ToArray();

		playerConditions = new List<CogSerializableCondition>();
		foreach (CogCondition condition in CogCombatController.Instance.playerTwo.PlayerConditions) {
			playerConditions.Add(new CogSerializableCondition(condition));
		}
		serializable.Player2Conditions = playerConditions.ToArray();


		serializable.NextConditionInstanceId = CogCombatController.Instance.NextConditionInstanceID;
		serializable.NextUnitInstanceID = CogCombatController.Instance.NextUnitInstanceID;

		return serializable.Serialize();
	}

	/// <summary>
	/// Reloads the last loaded turn in normal mode, so its actions play again. It only runs when
	/// both stored strings exist and no player-initiated action has been recorded.
	/// LoadSerializedTurn still rejects it while playback is running.
	/// </summary>
	public void ReplayTurn() {
		if (_lastGameState != null && _lastGameDelta != null && HasTakenPlayerInitiatedAction() == false) {
			_replayTurn = true;
			LoadSerializedTurn(_lastGameState, _lastGameDelta, false, _lastActivity);
		}
	}

	/// <summary>
	/// Reloads from the turn-start snapshot with the last delta in retry mode. That mode bypasses
	/// the playback guard, keeps the stored last* fields, skips action playback, and sends
	/// "cogAfterRetry" at the end.
	/// </summary>
	public void RetryTurn() {
		if(_retryGameState != null && _lastGameDelta != null) {
			LoadSerializedTurn(_retryGameState, _lastGameDelta, true, _lastActivity);
		} else {
			Debug.LogError("[MG] can not retry turn... missing states: " + _retryGameState);
			Debug.LogError("[MG] Last Delta " + _lastGameDelta);
		}
	}

	

	
	/// <summary>
	/// Entry point for loading a turn. It is rejected during playback unless isRetry is set. It
	/// raises the phase controller's Loading flag, stores the inputs for ReplayTurn and RetryTurn
	/// when not retrying, and hands the work to RunSerializedTurn as a coroutine, so it returns
	/// before any loading happens.
	/// </summary>
	public void LoadSerializedTurn(string serializedState, string serializedDelta, bool isRetry = false, string serializedLastActivity = null) {
		if(CogGamePhaseController.Instance.InPlayback == false || isRetry) {

			//Turn on the blocker

			CogGamePhaseController.Instance.Loading = true;

			if (isRetry == false) {
				_lastGameState = serializedState;
				_lastGameDelta = serializedDelta;
				_lastActivity = serializedLastActivity;
			}
			
			Debug.Log("Loading Serialized Turn [" + serializedState + "] [" + serializedDelta + "]");
			StartCoroutine(RunSerializedTurn(serializedState, serializedDelta, isRetry));
		} else {
			Debug.LogWarning("Not loading serialized turn since playback is already occuring (and it's a turn reset)");
		}
	}

	/// <summary>
	/// Rebuilds the board across frames in a fixed order: identify players, set up the map, fetch
	/// data, load assets, place heroes and shrines, load decks, place remaining units, send the
	/// turn notifications, queue the delta's actions, then reconcile with the delta's end state and
	/// hand control to the phase controller. In realtime games with actions already played
	/// (_lastActionPlayedBack not -1), every block guarded by the same condition is skipped, so
	/// only new actions are added.
	/// </summary>
	private IEnumerator RunSerializedTurn(string serializedState, string serializedDelta, bool isRetryMode = false) {
		RunningSerializedTurn = true;

		// Playback mode makes AddAction ignore everything the load and replay produce.
		CogGamePhaseController.Instance.InPlayback = true;
		CogGamePhaseController.Instance.ClearPlaybackActions();

		float stepTimeStart = Time.realtimeSinceStartup;

		// Both strings are deserialized up front. A malformed string fails here, before any board
		// change.
		var gameState = (CogSerializableGameState)CogSerializableObject.Deserialize(serializedState, typeof(CogSerializableGameState));
		var gameDelta = (CogSerializableGameDelta)CogSerializableObject.Deserialize(serializedDelta, typeof(CogSerializableGameDelta));

		Debug.LogWarning("Step Zero took " + (Time.realtimeSinceStartup - stepTimeStart) + "s");

		CogCombatController.Instance.ShowLoadingGameModal(false);
		CogCombatController.Instance.ChangeLoadingModalMessage("loadingGameState");
		stepTimeStart = Time.realtimeSinceStartup;
		Debug.Log("Running serialized turn on " + this.GetHashCode() + ". PlayerID=" + gameState.PlayerID + " " + gameState.Player1Deck.Length + " " + gameState.Player2Deck.Length + " " + gameState.Units.Length + " LastActionPlayedBack=" + _lastActionPlayedBack);

		// PlayerID 1 makes playerOne active; any other value makes playerTwo active.
		CogGamePhaseController.Instance.activePlayer = (gameState.PlayerID == 1) ? CogCombatController.Instance.playerOne : CogCombatController.Instance.playerTwo;

		// Finds the local side by matching the signed-in user id against the two ids in the state.
		if (gameState.Player1UserID == CogPlayerController.Instance.Player.UserId) {
			CogCombatController.Instance.LocalPlayer = CogCombatController.Instance.playerOne;
		} else if (gameState.Player2UserID == CogPlayerController.Instance.Player.UserId) {
			CogCombatController.Instance.LocalPlayer = CogCombatController.Instance.playerTwo;
		} else {
			Debug.LogError("Failed to find user id for local player from game state message. Setting via game turn");
			// Fallback when neither id matches: the local player is taken to be the one who is not
			// active. Example: PlayerID 2 makes playerOne local.
			CogCombatController.Instance.LocalPlayer = (gameState.PlayerID == 2) ? CogCombatController.Instance.playerOne : CogCombatController.Instance.playerTwo;
		}

		Debug.Log("Local player is player " + ((CogCombatController.Instance.LocalPlayer == CogCombatController.Instance.playerOne) ? "one" : "two"));

		// A zero id in the state never overwrites an id already on the player controller.
		if(gameState.Player1UserID != 0) {
			CogCombatController.Instance.playerOne.UserId = gameState.Player1UserID;
		}
		if(gameState.Player2UserID != 0) {
			CogCombatController.Instance.playerTwo.UserId = gameState.Player2UserID;
		}

		Debug.Log("Player 1 UserId is " + CogCombatController.Instance.playerOne.UserId + ". Player 2 UserId is " + CogCombatController.Instance.playerTwo.UserId);

		if(CogCombatController.Instance.LocalPlayer != null) {
			// Runs when either id is still 0 or both players share an id. RepairUserIds then
			// rebuilds both from the local account and the game manager's opponent id.
			if(CogCombatController.Instance.playerOne.UserId == 0 || CogCombatController.Instance.playerTwo.UserId == 0 || CogCombatController.Instance.playerOne.UserId == CogCombatController.Instance.playerTwo.UserId) {
				RepairUserIds();
			}
		}

		// Player names and ids go to the GUI in playerOne-then-playerTwo order, so the local
		// account is placed second when it controls playerTwo.
		if (CogCombatController.Instance.LocalPlayer == CogCombatController.Instance.playerTwo) {
			CogCombatGuiController.Instance.SetPlayers(CogGameManager.Instance.OpponentName, CogPlayerController.Instance.Player.Username, CogGameManager.Instance.OpponentUserId, CogPlayerController.Instance.Player.UserId);
		} else {
			CogCombatGuiController.Instance.SetPlayers(CogPlayerController.Instance.Player.Username, CogGameManager.Instance.OpponentName, CogPlayerController.Instance.Player.UserId, CogGameManager.Instance.OpponentUserId);
		}

		CogCombatController.Instance.playerOne.HeroId = gameState.Player1HeroID;
		CogCombatController.Instance.playerTwo.HeroId = gameState.Player2HeroID;

		// Factions are stored by enum name. Enum.Parse throws on a name that is not a
		// CogConstants.Faction member, while empty names leave the current faction in place.
		if(string.IsNullOrEmpty(gameState.Player1Faction) == false) {
			CogCombatController.Instance.playerOne.Faction = (CogConstants.Faction)Enum.Parse(typeof(CogConstants.Faction), gameState.Player1Faction);
		}
		if (string.IsNullOrEmpty(gameState.Player2Faction) == false) {
			CogCombatController.Instance.playerTwo.Faction = (CogConstants.Faction)Enum.Parse(typeof(CogConstants.Faction), gameState.Player2Faction);
		}
		Debug.Log("p1faction="+ CogCombatController.Instance.playerOne.Faction + " p2faction="+ CogCombatController.Instance.playerTwo.Faction);
		if (!CogGameManager.Instance.RealtimePlayback || _lastActionPlayedBack == -1) {
			CogNotificationController.Instance.SendNotification("cogActivePlayerChanged");
		}

		// A faction still None after parsing is filled from unit data of that player's heroes and
		// units.
		if (CogCombatController.Instance.playerOne.Faction == CogConstants.Faction.None || CogCombatController.Instance.playerTwo.Faction == CogConstants.Faction.None) {
			RepairFactionData(gameState);
		}

		if(!CogGameManager.Instance.RealtimePlayback || _lastActionPlayedBack == -1) {
			// Id counters and the Draw phase are restored only on full setup. A realtime
			// continuation keeps the counters already advanced by earlier actions.
			CogCombatController.Instance.NextUnitInstanceID = gameState.NextUnitInstanceID;
			CogCombatController.Instance.NextConditionInstanceID = gameState.NextConditionInstanceId;

			CogGamePhaseController.Instance.currentPhase = CogGamePhaseController.Phase.Draw;
		}

		// The turn number is updated on every load, including realtime continuations.
		CogGamePhaseController.Instance.Turn = gameState.GameTurn;

		if (!CogGameManager.Instance.RealtimePlayback || _lastActionPlayedBack == -1) {
			_setupCompleted = false;
			// SetupMap may itself wait on a content fetch, so it runs as its own coroutine and
			// this one polls _setupCompleted.
			StartCoroutine(SetupMap(gameState));
			while (!_setupCompleted) {
				yield return 1;
			}
		}


		CogCombatController.Instance.ChangeLoadingModalMessage("loadingData");
		if (!CogGameManager.Instance.RealtimePlayback || _lastActionPlayedBack == -1) {
			CogNotificationController.Instance.SendNotification("cogActivePlayerChanged");
		}

		int assetsBeingLoaded = 0;

		// Cleared before LoadRequiredData because the flag stays true from an earlier load;
		// otherwise the wait below would fall through immediately.
		_requiredDataLoadedFromCDS = false;
		LoadRequiredData(gameState, gameDelta);

		while (!_requiredDataLoadedFromCDS) {
			yield return 1;
		}

		// After the fetch, deck card instances without ItemData are filled from the data manager
		// by id and revision. Any that are still missing are only logged.
		foreach (CogCardInstance instance in CogGameManager.Instance.AllPlayerDecks) {
			if (instance.ItemData == null) {
				CogItemData itemData = CogDataManager.GetCardData(instance.ItemDBId, instance.ItemRevision);
				if(itemData != null) {
					instance.ItemData = itemData;
				} else {
					Debug.LogError("No data for card " + instance.ItemDBId + "r" + instance.ItemRevision + ". Fatal errors incoming");
				}
			}
		}

		Debug.LogWarning(" done loading data from CDS " + (Time.realtimeSinceStartup - stepTimeStart) + "s");

		// Soldier card ids from the local deck plus the opponent's faction are handed to
		// CleanupPools before new assets are registered.
		List<long> unitIds = new List<long>();
		foreach (CogCardInstance instance in CogGameManager.Instance.LocalPlayerDeck) {
			if (instance.CardData.CardType == CogConstants.CardType.Soldier) {
				unitIds.Add(instance.CardData.id);
			}
		}

		CogCombatPlayerController opposingPlayer = null;
		if (CogCombatController.Instance.LocalPlayer == CogCombatController.Instance.playerOne) {
			opposingPlayer = CogCombatController.Instance.playerTwo;
		} else {
			opposingPlayer = CogCombatController.Instance.playerOne;
		}
		CogAssetController.Instance.CleanupPools(unitIds, opposingPlayer.Faction);

		CogCombatController.Instance.ChangeLoadingModalMessage("loadingHeroes");
		// Hero assets are registered at most once per controller. Later loads skip them even if
		// the heroes differ.
		if (_loadedHeroes == false) {
			Debug.Log("Loading Hero assets");
			foreach (CogSerializableHero hero in gameState.Heroes) {
				CogUnitData unitData = CogDataManager.GetUnitData(hero.UnitID, hero.Revision);
				assetsBeingLoaded += CogAssetController.Instance.RegisterAssetsForUnit(unitData.id);
			}
			_loadedHeroes = true;
		}

		Debug.Log("loading hero assets? " + (CogAssetController.Instance.AssetsBeingLoaded > 0) + " " + (Time.realtimeSinceStartup - stepTimeStart) + "s");

		// Waits for the asset controller's pending count to reach zero. The loading modal gets the
		// number registered in this step on every frame.
		while (CogAssetController.Instance.AssetsBeingLoaded > 0) {
			CogCombatController.Instance.UpdateLoadingModalProgress(assetsBeingLoaded);
			yield return 1;
		}
		Debug.LogWarning("Step One took " + (Time.realtimeSinceStartup - stepTimeStart) + "s");

		CogCombatController.Instance.ChangeLoadingModalMessage("loadingAssets");
		stepTimeStart = Time.realtimeSinceStartup;
		assetsBeingLoaded = 0;

		foreach (CogSerializableUnit serializedUnit in gameState.Units) {
			// A serialized revision of 0 or less is passed as no revision at all. Units without
			// data are logged and skipped.
			CogUnitData unitData = CogDataManager.GetUnitData(serializedUnit.UnitID, serializedUnit.Revision > 0 ? serializedUnit.Revision : (int?) null);
			if (unitData != null) {
				assetsBeingLoaded += CogAssetController.Instance.RegisterAssetsForUnit(unitData.id);
			} else {
				Debug.LogError("No data for " + serializedUnit.IdKey);
			}
		}

		while (CogAssetController.Instance.AssetsBeingLoaded > 0) {
			CogCombatController.Instance.UpdateLoadingModalProgress(assetsBeingLoaded);
			yield return 1;
		}

		assetsBeingLoaded = 0;

		// Registers deploy and spell assets for the delta's actions and returns one unit id per
		// deploy. That list feeds the pooled animation call below.
		List<long> unitsBeingCreated = RegisterAssetsForActions(gameDelta.Actions);

		CogDataUtil.RegisterAssetsRequiredByUnitAbilities(gameState.Heroes);
		CogDataUtil.RegisterAssetsRequiredByUnitAbilities(gameState.Units);

		while (CogAssetController.Instance.AssetsBeingLoaded > 0) {
			CogCombatController.Instance.UpdateLoadingModalProgress(assetsBeingLoaded);
			yield return 1;
		}

		CogCombatController.Instance.ChangeLoadingModalMessage("loadingNewUnits");

		// Pools are created for units the delta deploys and for state units not yet on the board.
		// Ability assets follow for spells, enhancements and unit abilities used in the delta.
		assetsBeingLoaded += CogAssetController.Instance.CreatePooledUnitAnimations(unitsBeingCreated, 99, false);
		assetsBeingLoaded += CreatePoolAnimationsForUnits(gameState);

		foreach (var action in gameDelta.Actions) {
			if (action.ActionType == CogSerializableAction.CogActionType.UseCard.ToString()) {
				long cardId = ((CogSerializableUseCardAction)action).ItemId;
				int cardRevision = ((CogSerializableUseCardAction)action).CardRevision;

				CogItemData itemData = CogDataManager.GetCardData(cardId, cardRevision);
				if (itemData != null) {
					if (itemData.CardType == CogConstants.CardType.Spell || itemData.CardType == CogConstants.CardType.Enhancement) {
						// Spell and enhancement card data is cast to CogSpellData here, so those
						// card types must carry that data class.
						assetsBeingLoaded += CogAssetController.Instance.CreatePooledAssetsForAbility((CogSpellData)itemData);
					}
				}
			} else if(action.ActionType == CogSerializableAction.CogActionType.UseUnitAbility.ToString()) {
				CogSerializableUseUnitAbilityAction useAction = action as CogSerializableUseUnitAbilityAction;
				CogAbilityData data = CogDataManager.GetAbilityData(useAction.AbilityID);

				if(data != null) {
					assetsBeingLoaded += CogAssetController.Instance.CreatePooledAssetsForAbility(data);
				}
			}
		}

		while (CogAssetController.Instance.AssetsBeingLoaded > 0) {
			CogCombatController.Instance.UpdateLoadingModalProgress(assetsBeingLoaded);
			yield return 1;
		}

		Debug.LogWarning("Step Two took " + (Time.realtimeSinceStartup - stepTimeStart) + "s");

		CogCombatController.Instance.ChangeLoadingModalMessage("loadingPlaceHeroes");
		stepTimeStart = Time.realtimeSinceStartup;

		// Full setup: remove units absent from the state, rebuild traps, then place heroes and
		// shrines with only owner, HP and tile synced, spawning any that are missing. Other units
		// come after the decks are loaded.
		if(!CogGameManager.Instance.RealtimePlayback || _lastActionPlayedBack == -1) {
			RemoveUnits(gameState, CogCombatController.Instance.playerOne);
			RemoveUnits(gameState, CogCombatController.Instance.playerTwo);
			SyncTraps(gameState);

			SyncAllHeroes(gameState, true, true);
			SyncAllUnits(gameState, true, true, CogConstants.CardType.Shrine);
		}
		
		
		Debug.LogWarning("Step Three took " + (Time.realtimeSinceStartup - stepTimeStart) + "s");

		stepTimeStart = Time.realtimeSinceStartup;
		if (!CogGameManager.Instance.RealtimePlayback || _lastActionPlayedBack == -1) {
			// Player one's deck loads first, then player two's. The modal message picks "your" or
			// "opponent" wording from which side is local, and each pass waits on _setupCompleted.
			CogCombatController.Instance.ChangeLoadingModalMessage((CogCombatController.Instance.LocalPlayer == CogCombatController.Instance.playerOne) ? "loadingYourCards" : "loadingOpponentCards");
			_setupCompleted = false;
			StartCoroutine(SetPlayerDeckAndHand(gameState, 1));
			while (!_setupCompleted) {
				yield return 1;
			}
			CogCombatController.Instance.ChangeLoadingModalMessage((CogCombatController.Instance.LocalPlayer != CogCombatController.Instance.playerOne) ? "loadingYourCards" : "loadingOpponentCards");
			_setupCompleted = false;
			StartCoroutine(SetPlayerDeckAndHand(gameState, 2));
			while (!_setupCompleted) {
				yield return 1;
			}
		}

		Debug.LogWarning("Step Four took " + (Time.realtimeSinceStartup - stepTimeStart) + "s");

		stepTimeStart = Time.realtimeSinceStartup;

		

		if (!CogGameManager.Instance.RealtimePlayback || _lastActionPlayedBack == -1) {
			//Sync Traps Again so that collisions don't display
			SyncTraps(gameState);

			// Unit passes in order: preliminary placement of every unit (spawning missing ones),
			// mine sync, then full hero and unit syncs that also apply abilities, conditions and
			// hero resources.
			CogCombatController.Instance.ChangeLoadingModalMessage("loadingPlaceSoliders");
			SyncAllUnits(gameState, true, true, CogConstants.CardType.Any);
			SyncMines(gameState);
			SyncAllHeroes(gameState, false, true);
			SyncAllUnits(gameState, false, true, CogConstants.CardType.Any);

			// Checks every pair for a shared UnitInstanceId with a different unit id or owner and
			// logs each clash. A unit paired with itself never logs. The foreach casts each entry
			// to CogUnitController, so the list must hold only units.
			List<ICogTargetable> gameUnitList = CogCombatUtil.GetUnitList(null, CogCombatUtil.UnitListScope.All, false);
			foreach (CogUnitController unitA in gameUnitList) {
				foreach (CogUnitController unitB in gameUnitList) {
					if (unitA.UnitInstanceId == unitB.UnitInstanceId) {
						if (unitA.UnitData.id != unitB.UnitData.id || unitA.OwningPlayer != unitB.OwningPlayer) {
							Debug.LogError("Two units have the same unit instance id (" + unitA.UnitInstanceId + "): Player " + unitA.OwningPlayer.number + "'s " + unitA.UnitData.id + " vs Player " + unitB.OwningPlayer.number + "'s " + unitB.UnitData.id);
						}
					}
				}
			}
		}
		
		// Sent on every load, including realtime continuations. The chat transcript is then filled
		// from the current activity when both exist.
		CogNotificationController.Instance.SendNotification("cogPlaybackReady");

		if (CogCombatGuiController.Instance.ChatController != null && CogGameManager.Instance.Activity != null) {
			CogCombatGuiController.Instance.ChatController.PopulateMessagesForGameState(CogGameManager.Instance.Activity.chatTranscript);
		}


		if (!CogGameManager.Instance.RealtimePlayback || _lastActionPlayedBack == -1) {
			CogNotificationController.Instance.SendNotification("cogNewTurnStarted");
		}

		// The draw-phase notifications follow a short real wait. "cogAfterInitialDrawPhase" is
		// sent only from turn 2 onward.
		yield return new WaitForSeconds(.1f);

		CogNotificationController.Instance.SendNotification("cogDrawPhaseStarted");

		if (gameState.GameTurn > 1) {
			CogNotificationController.Instance.SendNotification("cogAfterInitialDrawPhase");
		}

		

		// A second full sync runs after the draw-phase listeners have had their chance to change
		// the board, bringing units back to the serialized values.
		if (!CogGameManager.Instance.RealtimePlayback || _lastActionPlayedBack == -1) {
			SyncAllHeroes(gameState, false, false);
			SyncAllUnits(gameState, false, false, CogConstants.CardType.Any);
		}
		

		Debug.LogWarning("Step Five took " + (Time.realtimeSinceStartup - stepTimeStart) + "s");

		// The blocker is lifted before actions are queued, so the player sees the replay.
		CogCombatController.Instance.CloseLoadingModal();
		//Turn off the blocker
		CogGamePhaseController.Instance.Loading = false;

		yield return 1;

		if (isRetryMode == false) {
			
			// Queues the delta's actions, waits until PlayActions is done and the sequencer is
			// empty, polling every half second, then pauses two seconds. Retry mode skips all of
			// this.
			StartCoroutine(PlayActions(gameDelta.Actions, CogGameManager.Instance.TimedGame));
			yield return new WaitForSeconds(.1f);
			while (_playingActions || CogActionSequencer.Instance.HasActions) {
				yield return new WaitForSeconds(.5f);
			}
			yield return new WaitForSeconds(2f);
		}
		

		// Reconciles with the delta's end-of-turn values. It then seeds randomness with the game
		// id and the next turn number, e.g. turn 4 seeds with 5.
		SyncWithEndGameState(gameState, gameDelta);
		CogCombatController.Instance.SeedRandom(CogGameManager.Instance.GameId, gameState.GameTurn + 1);

		CogGamePhaseController.Instance.InPlayback = false;

		// A normal load leaves ReadyToSerialize false until the next SerializeCurrentGameState, so
		// serialization returns null in between.
		if (isRetryMode == false) {
			Instance.ReadyToSerialize = false;
		} else {
			CogNotificationController.Instance.SendNotification("cogAfterRetry");
		}

		RunningSerializedTurn = false;
		// After a failed load nothing further happens. Otherwise a pending forfeit ends the game
		// for the opponent after a one-second wait. A pending close without a finished game gives
		// the win to the other player. A finished game calls GameOver. In every other case, a
		// saved activity string is flagged for playback and the next phase is started.
		if (_failedLoading == false) {
			if (CogGameManager.Instance.GameStatus == EGameStatus.PENDING_FORFEITED) {
				yield return new WaitForSeconds(1f);
				CogCombatController.Instance.OpponentForfeit(CogGameManager.Instance.GameId, CogGameManager.Instance.OpponentUserId, CogGameManager.Instance.OpponentName, CogGameManager.Instance.GameTurn);
			} else if(CogCombatController.Instance.IsGameOver() || CogGameManager.Instance.GameStatus == EGameStatus.PENDING_CLOSED) {
				if (CogGameManager.Instance.GameStatus == EGameStatus.PENDING_CLOSED && !CogCombatController.Instance.IsGameOver()) {
					//Opponent sent close game request
					CogCombatController.Instance.EndGameWithWinner(CogCombatUtil.GetOtherPlayer(CogCombatController.Instance.LocalPlayer));
				} else {
					Debug.Log("[mg] Game is over. Don't start new Turn");
					CogGamePhaseController.Instance.GameOver();
				}
			} else {
				if (string.IsNullOrEmpty(_lastActivity) == false) {
					HasSerializedActivity = true;
				}

				CogGamePhaseController.Instance.StartNextPhase(isRetryMode, true);
			}
		}
	}

	/// <summary>
	/// Plays the saved activity only when the last load left HasSerializedActivity set.
	/// </summary>
	public void StartActivityPlayback() {
		if(HasSerializedActivity) {
			StartCoroutine(PlaySerializedActivity());
		}	
	}

	/// <summary>
	/// Decodes the saved activity, deserializes each action with vector and action converters, and
	/// re-records it through AddAction. Because HasSerializedActivity is still set, this renumbers
	/// the actions from _nextAction and moves the send mark past them. Playback ignores action
	/// numbers. After the sequencer drains, the flag is cleared, the drag area unlocked and the
	/// phase info refreshed.
	/// </summary>
	private IEnumerator PlaySerializedActivity() {
		Debug.Log("Playing back actions that player previously took");

		var lastActions = CogUtil.Decode<ActivityActions>(_lastActivity);
		List<CogSerializableAction> actions = new List<CogSerializableAction>();

		JsonReaderSettings readerSettings = new JsonReaderSettings();
		readerSettings.AddTypeConverter(new VectorConverter());
		readerSettings.AddTypeConverter(new CogSerializableActionConverter());
		foreach (string actionString in lastActions.actions) {
			JsonReader reader = new JsonReader(actionString, readerSettings);
			CogSerializableAction action = (CogSerializableAction)reader.Deserialize(typeof(CogSerializableAction));

			actions.Add(action);

			// AddAction records nothing while InPlayback is true, so the re-recording relies on
			// playback having ended when this runs.
			AddAction(action, true);
		}
		StartCoroutine(PlayActions(actions.ToArray(), false));
		yield return new WaitForSeconds(.1f);
		while (_playingActions || CogActionSequencer.Instance.HasActions) {
			yield return new WaitForSeconds(.1f);
		}

		HasSerializedActivity = false;
		CogCombatGuiController.Instance.dragArea.Locked = false;
		CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
	}

	/// <summary>
	/// Plays a single action and keeps any ResetTurn. Because respectActionNumber is true, it is
	/// queued only if its number is exactly _lastActionPlayedBack + 1. The flags are cleared right
	/// away, without waiting for the sequencer, and this method leaves InPlayback set.
	/// </summary>
	public void PlaySerializedAction(CogSerializableAction action) {
		CogGamePhaseController.Instance.InPlayback = true;
		StartCoroutine(PlayActions(new CogSerializableAction[] { action }, true, false));

		HasSerializedActivity = false;
		CogCombatGuiController.Instance.dragArea.Locked = false;
		CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
	}

	/// <summary>
	/// Starts the data-gathering coroutine and returns at once. Completion is signalled only by the
	/// "cogRequiredDataLoaded" notification, with notificationData attached when given.
	/// </summary>
	public void LoadRequiredData(CogSerializableGameState gameState, CogSerializableGameDelta gameDelta, CogSerializableAction[] actions = null, Dictionary<string, object> notificationData = null) {
		StartCoroutine(LoadRequiredDataForGame(gameState, gameDelta, actions, notificationData));
	}

	/// <summary>
	/// Works out which cards, units and abilities are not in the data manager and fetches them in
	/// stages. It then keeps fetching whatever content the loaded items still require until a round
	/// finds nothing new. cardsToFetch maps a content id to one revision, and the first revision
	/// queued for an id is kept.
	/// </summary>
	private IEnumerator LoadRequiredDataForGame(CogSerializableGameState gameState, CogSerializableGameDelta gameDelta, CogSerializableAction[] actions = null, Dictionary<string, object> notificationData = null) {


		//Fetch Cards
		if (actions == null && gameDelta != null) {
			// With no explicit actions the delta's are used. If both are null, the loops over
			// actions below throw.
			actions = gameDelta.Actions;
		}
		Dictionary<long, int> cardsToFetch = new Dictionary<long, int>();

		Dictionary<string, int> abilityIdsToFetch = new Dictionary<string, int>();

		Dictionary<long, int> unitsToFetch = new Dictionary<long, int>();

		// Deck cards already known to the game manager are queued first, each id once, and only
		// when that id and revision is not loaded.
		foreach (CogCardInstance card in CogGameManager.Instance.AllPlayerDecks) {
			if (cardsToFetch.ContainsKey(card.ItemDBId) == false) {
				if(!CogDataManager.HasCardData(card.ItemDBId, card.ItemRevision)) {
					cardsToFetch.Add(card.ItemDBId, card.ItemRevision);
				}
			}
		}

		if (gameState != null) {
			if (gameState.Player1Deck != null) {
				foreach (CogSerializableCard card in gameState.Player1Deck) {
					if (card.CardID != null) {
						if (cardsToFetch.ContainsKey((long)card.CardID) == false) {
							// A card with an id must also carry a revision, since .Value throws on
							// a null revision.
							if (CogDataManager.HasCardData((long)card.CardID, card.CardRevision.Value) == false) {
								cardsToFetch.Add((long)card.CardID, card.CardRevision.Value);
							}
						}
					}
				}
			}

			if (gameState.Player2Deck != null) {
				foreach (CogSerializableCard card in gameState.Player2Deck) {
					if (card.CardID != null) {
						if (cardsToFetch.ContainsKey((long)card.CardID) == false) {
							if (CogDataManager.HasCardData((long)card.CardID, card.CardRevision.Value) == false) {
								cardsToFetch.Add((long)card.CardID, card.CardRevision.Value);
							}
						}
					}
				}
			}

			
			// Heroes go into cardsToFetch only when their unit data is missing. Every hero is
			// recorded in unitsToFetch for the dependency rounds below.
			foreach (CogSerializableHero hero in gameState.Heroes) {
				bool hasUnitData = CogDataManager.HasUnitData(hero.UnitID, hero.Revision);
				if (hasUnitData == false && cardsToFetch.ContainsKey(hero.UnitID) == false) {
					cardsToFetch.Add(hero.UnitID, hero.Revision);
				}
				unitsToFetch[hero.UnitID] = hero.Revision;
			}

			foreach (CogSerializableUnit serializedUnit in gameState.Units) {

				bool hasUnitData = CogDataManager.HasUnitData(serializedUnit.UnitID, serializedUnit.Revision);
				// When an id is already queued at another revision, the unit's own Revision is
				// rewritten to the queued one so later lookups agree. Example: id queued at r3
				// while the unit says r4, so the unit becomes r3.
				if (cardsToFetch.ContainsKey(serializedUnit.UnitID) && cardsToFetch[serializedUnit.UnitID] != serializedUnit.Revision) {
					CogUtil.LogError("Serialized Revision of UnitId: " + serializedUnit.UnitID + " already exists. Has: " + cardsToFetch[serializedUnit.UnitID] + " but requested: " + serializedUnit.Revision);
					serializedUnit.Revision = cardsToFetch[serializedUnit.UnitID];
				}
				if (hasUnitData == false && cardsToFetch.ContainsKey(serializedUnit.UnitID) == false) {
					cardsToFetch.Add(serializedUnit.UnitID, serializedUnit.Revision);
				}

				unitsToFetch[serializedUnit.UnitID] = serializedUnit.Revision;

				// Content referenced by the unit's conditions is added to cardsToFetch as well.
				CogDataUtil.AddRequiredContentIdsFromConditions(serializedUnit, cardsToFetch, null, false);
			}
		}



		if (gameDelta != null) {
			if (gameDelta.Player1Deck != null) {
				foreach (CogSerializableCard card in gameDelta.Player1Deck) {
					if (card.CardID != null) {
						if (cardsToFetch.ContainsKey((long)card.CardID) == false) {
							if (CogDataManager.HasCardData((long)card.CardID, card.CardRevision.Value) == false) {
								cardsToFetch.Add((long)card.CardID, card.CardRevision.Value);
							}
						}
					}
				}
			}
			if (gameDelta.Player2Deck != null) {
				foreach (CogSerializableCard card in gameDelta.Player2Deck) {
					if (card.CardID != null) {
						if (cardsToFetch.ContainsKey((long)card.CardID) == false) {
							if (CogDataManager.HasCardData((long)card.CardID, card.CardRevision.Value) == false) {
								cardsToFetch.Add((long)card.CardID, card.CardRevision.Value);
							}
						}
					}
				}
			}
		}

		// Deploy actions add their unit when its data is missing. A revision clash rewrites the
		// action to the queued revision, the same way as for units. The unit's ability revisions
		// are queued under the "ABILITY:" prefix. Use-card actions add their card when missing.
		foreach (CogSerializableAction action in actions) {
			if (action.ActionType == CogSerializableAction.CogActionType.Deploy.ToString()) {
				CogSerializableDeployAction deployAction = action as CogSerializableDeployAction;
				long unitId = deployAction.UnitID;
				int revision = deployAction.UnitRevision;

				bool hasUnitData = CogDataManager.HasUnitData(unitId, revision);

				if (hasUnitData == false) {
					if (cardsToFetch.ContainsKey(unitId) == false) {
						cardsToFetch.Add(unitId, revision);
					} else if (cardsToFetch[unitId] != revision) {
						Debug.LogWarning("Deploy action has different unit revision as unit that we are also getting data for (" + cardsToFetch[unitId] + " vs " + revision + ")");
						((CogSerializableDeployAction)action).UnitRevision = cardsToFetch[unitId];
					}

					if (deployAction.AbilityRevisions != null) {
						foreach (KeyValuePair<string, int> abilityKVP in deployAction.AbilityRevisions) {
							if (!CogDataManager.HasAbilityData(abilityKVP.Key, abilityKVP.Value)) {
								if (abilityIdsToFetch.ContainsKey(abilityKVP.Key) == false) {
									abilityIdsToFetch["ABILITY:" + abilityKVP.Key] = abilityKVP.Value;
								}
							}
						}
					}
				}
				unitsToFetch[unitId] = revision;
			} else if (action.ActionType == CogSerializableAction.CogActionType.UseCard.ToString()) {
				long cardId = ((CogSerializableUseCardAction)action).ItemId;
				int cardRevision = ((CogSerializableUseCardAction)action).CardRevision;

				bool hasCardData = CogDataManager.HasCardData(cardId, cardRevision);

				if (hasCardData == false) {
					if (cardsToFetch.ContainsKey(cardId) == false) {
						cardsToFetch.Add(cardId, cardRevision);
					}
				}
			}
		}
			
		// Cards and the abilities gathered so far go out in one versioned fetch. The ability map
		// is cleared afterward because those abilities were part of that request.
		if (cardsToFetch.Count > 0) {
			_fetchingContent = true;
			CogDataManager.FetchSpecificVersionsAndNotifyWhenComplete(this, cardsToFetch, abilityIdsToFetch);
			while (_fetchingContent) {
				yield return 1;
			}
			abilityIdsToFetch.Clear();
		}

		// Abilities with a revision go into abilityIdsToFetch for a versioned fetch. Deploy
		// abilities with a revision below 1 go into abilityIdsToSync, which is fetched without
		// versions.
		List<string> abilityIdsToSync = new List<string>();

		if(gameState != null) {
			CogDataUtil.GetRequiredAbilitiesFromUnitList(gameState.Heroes, abilityIdsToFetch, abilityIdsToSync);
			CogDataUtil.GetRequiredAbilitiesFromUnitList(gameState.Units, abilityIdsToFetch, abilityIdsToSync);
		}

		if (gameDelta != null) {
			CogDataUtil.GetRequiredAbilitiesFromUnitList(gameDelta.Heroes, abilityIdsToFetch, abilityIdsToSync);
			CogDataUtil.GetRequiredAbilitiesFromUnitList(gameDelta.Units, abilityIdsToFetch, abilityIdsToSync);
		}
			
		foreach (var action in actions) {
			if (action.ActionType == CogSerializableAction.CogActionType.Deploy.ToString()) {
				if (((CogSerializableDeployAction)action).AbilityRevisions != null) {
					foreach (KeyValuePair<string, int> abilityRevision in ((CogSerializableDeployAction)action).AbilityRevisions) {
						if(abilityRevision.Value < 1) {
							if (abilityIdsToSync.Contains("ABILITY:" + abilityRevision.Key) == false) {
								abilityIdsToSync.Add("ABILITY:" + abilityRevision.Key);
							}
						} else if(abilityIdsToFetch.ContainsKey("ABILITY:" + abilityRevision.Key) == false) {
							abilityIdsToFetch["ABILITY:" + abilityRevision.Key] = abilityRevision.Value;
						}
						
					}
				}
			}
		}

		if (abilityIdsToFetch.Count > 0) {
			_fetchingContent = true;
			CogDataManager.FetchSpecificVersionsAndNotifyWhenComplete(this, abilityIdsToFetch);
			while (_fetchingContent) {
				yield return 1;
			}
		}
		if (abilityIdsToSync.Count > 0) {
			_fetchingContent = true;
			CogDataManager.FetchAndNotifyWhenComplete(this, abilityIdsToSync);
			while (_fetchingContent) {
				yield return 1;
			}
		}

		// Ids already fetched plus every deck card id, the starting set for dependency discovery.
		List<long> cardIdsToFetch = new List<long>();
		foreach (KeyValuePair<long, int> card in cardsToFetch) {
			cardIdsToFetch.Add(card.Key);
		}
		foreach (CogCardInstance card in CogGameManager.Instance.AllPlayerDecks) {
			if (cardIdsToFetch.Contains(card.ItemDBId) == false) {
				cardIdsToFetch.Add(card.ItemDBId);
			}
		}

		bool needToFetchAdditionalContent = true;
		// Each round asks CogDataUtil for content still required by the deck ids, units and
		// heroes, and fetches it. The loop ends only on a round that adds nothing, so content that
		// pulls in more content is resolved over several rounds.
		while (needToFetchAdditionalContent) {
			List<CogNetwork.CoreDataService.KeyAndRevision> additionalCardsToFetch = new List<CogNetwork.CoreDataService.KeyAndRevision>();

			CogDataUtil.AddRequiredCardIdsFromDeck(cardIdsToFetch, additionalCardsToFetch);
			CogDataUtil.AddRequiredCardIdsFromDeck(unitsToFetch, additionalCardsToFetch);

			if(gameState != null) {
				CogDataUtil.AddRequiredContentIdsFromUnits(gameState.Heroes, additionalCardsToFetch);
				CogDataUtil.AddRequiredContentIdsFromUnits(gameState.Units, additionalCardsToFetch);
			}
			if(gameDelta != null) {
				CogDataUtil.AddRequiredContentIdsFromUnits(gameDelta.Heroes, additionalCardsToFetch);
				CogDataUtil.AddRequiredContentIdsFromUnits(gameDelta.Units, additionalCardsToFetch);
			}


			if (additionalCardsToFetch.Count > 0) {
				Debug.Log("Fetching additional content (" + additionalCardsToFetch.Count + " items)");
				_fetchingContent = true;
				CogDataManager.FetchAndNotifyWhenComplete(this, additionalCardsToFetch);
				while (_fetchingContent) {
					yield return 1;
				}
			} else {
				needToFetchAdditionalContent = false;
			}
		}


		// Forwarding notificationData lets a listener tell this load apart from others.
		if (notificationData != null) {
			CogNotificationController.Instance.SendNotification("cogRequiredDataLoaded", notificationData);
		} else {
			CogNotificationController.Instance.SendNotification("cogRequiredDataLoaded");
		}
	}

	public static List<long> RegisterAssetsForActions(CogSerializableAction[] actions) {
		//Figure out which units are about to be deployed / placed in a shrine. 
		//This is so we can do a pool with the capacity of the number of units we deploy instead of just one at a time
		List<long> unitsBeingCreated = new List<long>();

		// Each deploy registers its unit's assets and adds its id, with duplicates kept, so two
		// deploys of the same unit give two entries. The unit data must already be loaded, since
		// unitData.id is read without a null check. Spell and enhancement cards register spell
		// assets.
		foreach (CogSerializableAction action in actions) {
			if (action.ActionType == CogSerializableAction.CogActionType.Deploy.ToString()) {
				long unitId = ((CogSerializableDeployAction)action).UnitID;
				int revision = ((CogSerializableDeployAction)action).UnitRevision;

				CogUnitData unitData = CogDataManager.GetUnitData(unitId, revision);
				CogAssetController.Instance.RegisterAssetsForUnit(unitData.id);

				unitsBeingCreated.Add(unitId);
			} else if (action.ActionType == CogSerializableAction.CogActionType.UseCard.ToString()) {
				long cardId = ((CogSerializableUseCardAction)action).ItemId;
				int cardRevision = ((CogSerializableUseCardAction)action).CardRevision;

				CogItemData itemData = CogDataManager.GetCardData(cardId, cardRevision);
				if (itemData != null) {
					if (itemData.CardType == CogConstants.CardType.Spell || itemData.CardType == CogConstants.CardType.Enhancement) {
						CogAssetController.Instance.RegisterAssetsForSpellCard(cardId);
					}
				}
			}
		}
		return unitsBeingCreated;
	}

	/// <summary>
	/// Sets the map, creates spawn points, spawns mines whose instance id is not already on the
	/// map, and adds resource tiles for positions not already holding one. It signals completion
	/// through _setupCompleted. If the map data is not loaded it is fetched first, waiting on
	/// _fetchingContent.
	/// </summary>
	private IEnumerator SetupMap(CogSerializableGameState gameState) {
		CogCombatController.Instance.ChangeLoadingModalMessage("loadingMap");

		// A missing map id or a revision of 0 or less falls back to a map loaded from resources.
		if (gameState.MapID != 0 && gameState.MapRevision > 0) {
			CogMapData mapData = CogDataManager.GetMapData(gameState.MapID, gameState.MapRevision);

			if (mapData == null) {
				Debug.Log("Loading map " + gameState.MapID + "r" + gameState.MapRevision);

				_fetchingContent = true;

				Dictionary<long, int> mapToFetch = new Dictionary<long, int>();
				mapToFetch[gameState.MapID] = gameState.MapRevision;

				CogDataManager.FetchSpecificVersionsAndNotifyWhenComplete(this, mapToFetch);

				while (_fetchingContent) {
					yield return 1;
				}

				mapData = CogDataManager.GetMapData(gameState.MapID, gameState.MapRevision);
			}

			CogMapController.Instance.MapData = mapData;
		} else {
			Debug.LogWarning("Map not set in GameState. Defaulting to briarwood");
			CogMapData mapData = Resources.Load("Data/Maps/briarwood", typeof(CogMapData)) as CogMapData;
			CogMapController.Instance.MapData = mapData;
		}

		//Spawn points need to be created before units are synced since sometimes they will be placed on a spawn point.
		SetupSpawnPoints(gameState);


		// Mines are only created here, not synced. SyncMines later copies their owner, progress
		// and upgrade state.
		foreach (CogSerializableMine serializedMine in gameState.Mines) {
			CogMineController mine = null;
			foreach (CogMineController testMine in CogMapController.Instance.mines) {
				if (serializedMine.UnitInstanceID == testMine.UnitInstanceId) {
					mine = testMine;
					break;
				}
			}

			// An instance id of -1 is logged, but the mine is still spawned when no match is
			// found.
			if(serializedMine.UnitInstanceID == -1)
			{
				Debug.LogError("[ERROR] SerializedMine does not have id: " + serializedMine);
			}

			if (mine == null) {
				mine = SpawnMine(serializedMine);
			}
		}

		//Set resource tiles
		if (gameState.ResourceTiles != null) {
			foreach (CogSerializableResourceTile serializedTile in gameState.ResourceTiles) {
				bool spawnResource = true;

				foreach (CogResourceTile resourceTile in CogMapController.Instance.resourceTiles) {
					// Tiles are matched by position only. An existing tile at that position blocks
					// the spawn even if its owner or amount differ.
					if (serializedTile.Tile == resourceTile.CurrentTile) {
						spawnResource = false;
					}
				}

				if (spawnResource) {
					CogResourceTile tile = CogUtil.GetResourceTileObject();
					tile.SetupResourceTile(CogCombatController.Instance.GetPlayer(serializedTile.Player), serializedTile.Tile, serializedTile.ResourceType, serializedTile.ResourceAmount);
					CogMapController.Instance.resourceTiles.Add(tile);
				}
			}
		}
		

		_setupCompleted = true;
	}

	/// <summary>
	/// Loads one player's deck, conditions and hand. Deck definitions come from the local deck for
	/// the local side or the bot deck for a bot player two; otherwise the list is empty. On turn 1
	/// player two's deck is generated by SetPlayer2Deck and re-read from the state. Assets are
	/// awaited before the hand is built, and again after hand and card conditions sync.
	/// </summary>
	private IEnumerator SetPlayerDeckAndHand(CogSerializableGameState gameState, int playerNumber) {

		List<CogCardInstance> playerDeckDefinitions = new List<CogCardInstance>();

		CogCombatPlayerController playerController;
		CogSerializableCard[] playerDeck;
		CogSerializableCondition[] playerConditions;

		if (playerNumber == 1) {
			playerController = CogCombatController.Instance.playerOne;
			playerDeck = gameState.Player1Deck;
			playerConditions = gameState.Player1Conditions;
		} else {
			playerController = CogCombatController.Instance.playerTwo;
			playerDeck = gameState.Player2Deck;
			playerConditions = gameState.Player2Conditions;
		}


		if (CogCombatController.Instance.LocalPlayer == playerController) {
			playerDeckDefinitions = CogGameManager.Instance.LocalPlayerDeck;
		} else if (playerNumber == 2 && CogGameManager.Instance.BotGame) {
			playerDeckDefinitions = CogGameManager.Instance.BotPlayerDeck;
		}

		if (playerNumber == 2 && gameState.GameTurn == 1) {
			SetPlayer2Deck(gameState, playerDeckDefinitions);
			playerDeck = gameState.Player2Deck;
		}

		SyncDeck(playerDeck, playerDeckDefinitions, playerController);

		SyncPlayerConditions(playerConditions, playerController);

		RegisterAssetsForAllCards(playerController);

		// Snapshot of pending assets, passed to the progress display while the count drains.
		int assetsBeingLoaded = CogAssetController.Instance.AssetsBeingLoaded;
		while (CogAssetController.Instance.AssetsBeingLoaded > 0) {
			CogCombatController.Instance.UpdateLoadingModalProgress(assetsBeingLoaded);
			yield return 1;
		}

		SyncHand(playerController);
		SyncCardConditions(playerController, playerDeck);

		assetsBeingLoaded = CogAssetController.Instance.AssetsBeingLoaded;
		while (CogAssetController.Instance.AssetsBeingLoaded > 0) {
			CogCombatController.Instance.UpdateLoadingModalProgress(assetsBeingLoaded);
			yield return 1;
		}

		_setupCompleted = true;
	}

	/// <summary>
	/// Builds player two's turn-1 deck from the local or bot deck, or from the given list
	/// otherwise. The positions are a shuffle of 0..n-1 seeded with the game id. Card k takes the
	/// k-th shuffled index. Example: three cards and a shuffle of [2,0,1] give positions 2, 0 and
	/// 1. The result replaces gameState.Player2Deck.
	/// </summary>
	private void SetPlayer2Deck(CogSerializableGameState gameState, List<CogCardInstance> player2DeckDefinitions) {
		List<CogCardInstance> player2Deck = player2DeckDefinitions;

		if (CogCombatController.Instance.LocalPlayer == CogCombatController.Instance.playerTwo) {
			player2Deck = CogGameManager.Instance.LocalPlayerDeck;
		} else if(CogGameManager.Instance.BotGame) {
			player2Deck = CogGameManager.Instance.BotPlayerDeck;
		}

		List<CogSerializableCard> serializedDeck = new List<CogSerializableCard>();

		List<int> playerTwoDeckIndex = new List<int>();
		for (int i = 0; i < player2Deck.Count; ++i) {
			playerTwoDeckIndex.Add(i);
		}

		CogUtil.ShuffleListUsingRandomSeed(ref playerTwoDeckIndex, (int)CogGameManager.Instance.GameId);

		foreach (CogCardInstance card in player2Deck) {
			card.Position = playerTwoDeckIndex[0];
			serializedDeck.Add(new CogSerializableCard(card));
			playerTwoDeckIndex.RemoveAt(0);
		}

		gameState.Player2Deck = serializedDeck.ToArray();
	}

	/// <summary>
	/// Makes the map's traps match the state by tile and prefab path. Traps with no match are
	/// destroyed, and serialized traps with no match are instantiated with their duration and age.
	/// A null trap array leaves the map untouched.
	/// </summary>
	private void SyncTraps(CogSerializableGameState gameState) {
		if (gameState.Traps != null) {
			
			List<CogTrapTile> trapsToRemove = new List<CogTrapTile>();
			foreach (CogTrapTile trap in CogMapController.Instance.traps) {
				bool shouldDelete = true;
				foreach (CogSerializableTrap serializableTrap in gameState.Traps) {
					if (serializableTrap.Tile == trap.CurrentTile && serializableTrap.TrapPath == trap.TrapPath) {
						shouldDelete = false;
					}
				}
				if (shouldDelete) {
					trapsToRemove.Add(trap);
				}
			}

			// Removals are applied after the scan over the map's trap list has finished.
			foreach (CogTrapTile trapToRemove in trapsToRemove) {
				CogUtil.DestroyWithNotification(trapToRemove.gameObject);
			}

			foreach (CogSerializableTrap serializableTrap in gameState.Traps) {
				bool hasTrap = false;

				foreach (CogTrapTile trap in CogMapController.Instance.traps) {
					if (serializableTrap.Tile == trap.CurrentTile && serializableTrap.TrapPath == trap.TrapPath) {
						hasTrap = true;
					}
				}

				if (!hasTrap) {
					GameObject obj = UnityEngine.Object.Instantiate(CogAssetController.LoadResource(serializableTrap.TrapPath)) as GameObject;
					CogTrapTile trapController = obj.GetComponent<CogTrapTile>();
					trapController.SetupTrap(serializableTrap.Tile, null, serializableTrap.TrapPath);

					//This overrides the revision locked data... Trapping the trap don't set it off.
					trapController.duration = serializableTrap.Duration;
					trapController.Age = serializableTrap.Age;

					CogMapController.Instance.traps.Add(trapController);
				}
			}
		}
	}

	/// <summary>
	/// Each serialized hero is matched among its controlling player's units by instance id, unit id
	/// and player number, and becomes that player's hero. A controlling id of 1 selects playerOne;
	/// anything else selects playerTwo. Missing heroes are spawned when spawnIfMissing is set, or
	/// logged otherwise. preliminary makes SyncUnit stop after owner, HP and tile.
	/// </summary>
	protected void SyncAllHeroes(CogSerializableGameState gameState, bool preliminary, bool spawnIfMissing) {
		foreach (CogSerializableHero serializableHero in gameState.Heroes) {
			CogCombatPlayerController player = (serializableHero.ControllingPlayerID == 1) ? CogCombatController.Instance.playerOne : CogCombatController.Instance.playerTwo;

			bool foundHero = false;

			foreach (CogUnitController unit in player.FriendlyUnitList) {
				if (serializableHero.UnitInstanceID == unit.UnitInstanceId &&
					serializableHero.UnitID == unit.UnitData.id &&
					serializableHero.ControllingPlayerID == player.number) {
					player.hero = (CogHeroController)unit;
					SyncUnit(unit, serializableHero, preliminary, SyncPass.Redeploy);
					foundHero = true;
					break;
				}
			}

			if (foundHero == false) {
				if (spawnIfMissing) {
					CogHeroController spawnedHero = SpawnUnit(serializableHero) as CogHeroController;
					player.hero = spawnedHero;
					SyncUnit(spawnedHero, serializableHero, preliminary, SyncPass.Redeploy);
				} else {
					CogUtil.LogError("[ERROR] Serialized Hero Could not be found: " + serializableHero.UnitInstanceID + " , " + serializableHero.UnitID + ":  " + serializableHero.ControllingPlayerID);
				}
			}
		}
	}

	/// <summary>
	/// Syncs serialized units against every friendly and neutral unit, optionally limited to one
	/// card type. Units whose card data is missing pass the filter. A unit with a matching instance
	/// id but a different unit id or owner counts as found, so no second unit with that instance id
	/// is spawned.
	/// </summary>
	protected void SyncAllUnits(CogSerializableGameState gameState, bool preliminary, bool spawnIfMissing, CogConstants.CardType cardType = CogConstants.CardType.Any) {
		List<CogUnitController> gameUnitList = new List<CogUnitController>();
		gameUnitList.AddRange(CogCombatController.Instance.playerOne.FriendlyUnitList);
		gameUnitList.AddRange(CogCombatController.Instance.playerTwo.FriendlyUnitList);
		gameUnitList.AddRange(CogCombatController.Instance.GetNeutralUnitList());
		
		foreach (CogSerializableUnit serializedUnit in gameState.Units) {
			if(cardType != CogConstants.CardType.Any) {
				CogItemData data = CogDataManager.GetCardData(serializedUnit.UnitID, serializedUnit.Revision);
				if(data != null && cardType != data.CardType) {
					continue;
				}
			}
			
			CogCombatPlayerController player = null;
			if (serializedUnit.ControllingPlayerID == 1) {
				player = CogCombatController.Instance.playerOne;
			} else if(serializedUnit.ControllingPlayerID == 2) {
				player = CogCombatController.Instance.playerTwo;
			}
			
			bool foundUnit = false;
			bool unitFoundByNonEquality = false;

			foreach (CogUnitController unit in gameUnitList) {
				if (serializedUnit.UnitInstanceID == unit.UnitInstanceId) {
					// A controlling id other than 1 or 2 leaves player null, and then any unit
					// with the right instance and unit ids matches.
					if (serializedUnit.UnitID == unit.OriginalUnitData.id && (player == null || serializedUnit.ControllingPlayerID == player.number)) {
						SyncUnit(unit, serializedUnit, preliminary, SyncPass.Redeploy);
						foundUnit = true;
						break;
					} else{
						if (serializedUnit.UnitID != unit.OriginalUnitData.id) {
							CogUtil.LogError("Found unit with different unit id (" + serializedUnit.UnitID + "/" + unit.OriginalUnitData.id + ") but same unit instance id (" + unit.UnitInstanceId + ")");
						}
						unitFoundByNonEquality = true;
					}
				}
			}

			if (!foundUnit && !unitFoundByNonEquality) {
				if (spawnIfMissing) {
					CogUnitController spawnedUnit = SpawnUnit(serializedUnit);
					if (spawnedUnit != null) {
						SyncUnit(spawnedUnit, serializedUnit, preliminary, SyncPass.Redeploy);
					}
				} else {
					CogUtil.LogError("[ERROR] Serialized Unit Could not be found: " + serializedUnit.UnitInstanceID + " , " + serializedUnit.UnitID + ":  " + serializedUnit.ControllingPlayerID);
				}
			}
		}
	}

	/// <summary>
	/// Syncs each serialized mine into the mine with the same instance id. Mines not found are
	/// logged, not spawned; SetupMap has already created them.
	/// </summary>
	private void SyncMines(CogSerializableGameState gameState) {
		foreach (CogSerializableMine serializedMine in gameState.Mines) {
			CogMineController mine = null;
			foreach (CogMineController testMine in CogMapController.Instance.mines) {
				if (serializedMine.UnitInstanceID == testMine.UnitInstanceId) {
					mine = testMine;
					break;
				}
			}

			if (serializedMine.UnitInstanceID == -1) {
				Debug.LogError("[ERROR] SerializedMine does not have id: " + serializedMine);
			}

			if (mine != null) {
				SyncMine(mine, serializedMine);
			} else {
				Debug.LogError("[ERROR] Could not find serialized Mine!" + serializedMine);
			}
		}
	}

	/// <summary>
	/// Two passes against DeckState. The first removes hand cards whose instance is not InHand. The
	/// second deals every InHand instance not yet shown, then copies its instance id onto the dealt
	/// card. Positions are invalidated between the passes so the drag area lays out the remaining
	/// cards again.
	/// </summary>
	private void SyncHand(CogCombatPlayerController player) {
		List<CogCombatCardBehavior> cardsToRemoveFromHand = new List<CogCombatCardBehavior>();

		foreach (CogCombatCardBehavior cardBehavior in player.deckController.GetHand()) {
			bool shouldBeInHand = false;
			foreach (CogCardInstance card in player.deckController.DeckState) {
				if (card.State != CogCardInstance.CardState.InHand) {
					continue;
				} else if (cardBehavior.CardInstanceID == card.CardInstanceID) {
					shouldBeInHand = true;
				}
			}

			if (shouldBeInHand == false) {
				cardsToRemoveFromHand.Add(cardBehavior);
			}
		}

		foreach (CogCombatCardBehavior behavior in cardsToRemoveFromHand) {
			player.deckController.RemoveCardFromHand(behavior, true);
		}

		CogCombatGuiController.Instance.dragArea.InvalidateAllChildrenPositions();

		Debug.Log("Player has " + player.deckController.GetHand().Count + " cards in their hand");
		//Add cards that should be in player's hand
		foreach (CogCardInstance card in player.deckController.DeckState) {
			if (card.State == CogCardInstance.CardState.InHand) {
				bool hasCard = false;
				foreach (CogCombatCardBehavior cardBehavior in player.deckController.GetHand()) {
					if (cardBehavior.CardInstanceID == card.CardInstanceID) {
						hasCard = true;
					}
				}
				if (hasCard == false) {
					CogCombatCardBehavior behavior = player.deckController.DealCard(card, false, true);
					behavior.CardInstanceID = card.CardInstanceID;
				}
			}
		}

		player.deckController.RegisterAssetsForCardsInHand();
	}

	/// <summary>
	/// For each hand card, conditions not present in its serialized card are collected and then
	/// removed. Matching uses ==, and removal happens after the scan over the hand.
	/// </summary>
	private void SyncCardConditions(CogCombatPlayerController player, CogSerializableCard[] playerDeck) {
		List<CogCardCondition> aleadyPlayedNonRepeatableConditions = new List<CogCardCondition>();
		foreach (CogCombatCardBehavior cardBehavior in player.deckController.GetHand()) {
			foreach (CogSerializableCard serializedCard in playerDeck) {
				if (cardBehavior.CardInstanceID == serializedCard.CardInstanceID) {
					foreach (CogCardCondition condition in cardBehavior.CardConditions) {
						bool alreadyPlayed = true;
						foreach (CogCardCondition serializedCondition in serializedCard.CardConditions) {
							if (condition == serializedCondition) {
								alreadyPlayed = false;
							}
						}

						if (alreadyPlayed) {
							aleadyPlayedNonRepeatableConditions.Add(condition);
						}
					}
				}
			}
		}

		foreach (CogCardCondition conditionToRemove in aleadyPlayedNonRepeatableConditions) {
			conditionToRemove.Remove();
		}
	}

	/// <summary>
	/// Registers assets only for cards that are in hand and have card data.
	/// </summary>
	private void RegisterAssetsForHand(CogCombatPlayerController player) {
		foreach (CogCardInstance card in player.deckController.DeckState) {
			if (card.State == CogCardInstance.CardState.InHand && card.CardData != null) {
				CogAssetController.Instance.RegisterAssetsForCard(card.CardData.id);
			}
		}
	}

	/// <summary>
	/// Registers assets for every card in the deck with card data, whatever its state.
	/// </summary>
	private void RegisterAssetsForAllCards(CogCombatPlayerController player) {
		foreach (CogCardInstance card in player.deckController.DeckState) {
			if (card.CardData != null) {
				CogAssetController.Instance.RegisterAssetsForCard(card.CardData.id);
			}
		}
	}

	/// <summary>
	/// Uses the deck controller's AssignDeck. SyncWithEndGameState calls it after correcting card
	/// states, and SetDeckData's SetData when no corrections were needed.
	/// </summary>
	private void SyncDeck(CogSerializableCard[] cards, List<CogCardInstance> deckDefinitions, CogCombatPlayerController player) {
		player.deckController.AssignDeck(cards, deckDefinitions);
	}

	private void SetDeckData(CogSerializableCard[] cards, List<CogCardInstance> deckDefinitions, CogCombatPlayerController player) {
		player.deckController.SetData(cards, deckDefinitions);
	}

	/// <summary>
	/// Rebuilds the map's spawn points and assigns owners by instance id. -1 means no owner, 1
	/// means playerOne, and any other id means playerTwo. Owned points are also added to that
	/// player's list, and every matched point's sprite is refreshed.
	/// </summary>
	private void SetupSpawnPoints(CogSerializableGameState gameState) {
		CogMapController.Instance.InitiateSpawnPoints();
		foreach (CogSerializableSpawnPoint spawnPoint in gameState.SpawnPoints) {
			foreach (CogSpawnTile spawnTile in CogMapController.Instance.spawnPoints) {
				if (spawnTile.SpawnPointInstanceId == spawnPoint.SpawnPointInstanceID) {
					CogCombatPlayerController player = null;
					if (spawnPoint.PlayerID != -1) {
						player = (spawnPoint.PlayerID == 1) ? CogCombatController.Instance.playerOne : CogCombatController.Instance.playerTwo;
					}
					Debug.Log("Spawn point " + spawnTile.SpawnPointInstanceId + " belongs to player " + ((player == null) ? "none" : player.Username));
					spawnTile.player = player;
					spawnTile.SetSpawnPointSprite();
					if (player != null) {
						player.AddSpawnPoint(spawnTile);
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs a full SyncUnit on the mine and then copies mine-only fields. A controlling id of -1
	/// clears the controller. Refresh is called last so it sees all the new values.
	/// </summary>
	private void SyncMine(CogMineController mine, CogSerializableMine serializedMine) {
		SyncUnit(mine, serializedMine, false, SyncPass.Redeploy);

		CogCombatPlayerController player = null;
		if (serializedMine.ControllingPlayerID != -1) {
			player = (serializedMine.ControllingPlayerID == 1) ? CogCombatController.Instance.playerOne : CogCombatController.Instance.playerTwo;
		}

		mine.ControllingPlayer = player;
		mine.Progress = serializedMine.Progress;
		mine.Upgraded = serializedMine.Upgraded;
		mine.ResourceType = serializedMine.ResourceType;

		mine.Refresh();
	}

	/// <summary>
	/// Brings a player's conditions in line with the serialized list, matched by key and instance
	/// id. Matches get source and age updated. Missing non-maintained ones are loaded from prefabs,
	/// set up, brought into play and added. Non-maintained conditions not in the list are removed
	/// and destroyed. A null list leaves the player untouched.
	/// </summary>
	private void SyncPlayerConditions(CogSerializableCondition[] playerConditions, CogCombatPlayerController player) {
		if (playerConditions != null) {
			foreach (CogSerializableCondition serializedPlayerCondition in playerConditions) {

				bool hasCondition = false;
				foreach (CogCondition condition in player.PlayerConditions) {
					if (condition.ConditionKey == serializedPlayerCondition.ConditionKey && condition.ConditionInstanceID == serializedPlayerCondition.ConditionInstanceID) {
						condition.BuffSourceId = serializedPlayerCondition.SourceId;
						hasCondition = true;
						condition.Age = serializedPlayerCondition.Age;
						break;
					}
				}

				if (hasCondition == false && !serializedPlayerCondition.Maintained) {
					if (string.IsNullOrEmpty(serializedPlayerCondition.ConditionKey)) {
						Debug.LogError("[MG] Null Condition Key!!");
						continue;
					}
					GameObject conditionObject = CogAssetController.LoadGameLogicPrefab(serializedPlayerCondition.ConditionKey, CogConstants.GameLogicType.Conditions, CogConstants.GameLogicType.PlayerConditions);
                    if (conditionObject != null) {
						CogPlayerCondition condition = conditionObject.GetComponent<CogPlayerCondition>();
						// Setup receives the serialized duration, key, instance id and source.
						// State data and age are applied after it.
						condition.Setup(serializedPlayerCondition.Duration, false, serializedPlayerCondition.ConditionKey, serializedPlayerCondition.ConditionInstanceID, serializedPlayerCondition.SourceId);
						condition.StateData = serializedPlayerCondition.StateData;

						condition.OnEffectComesIntoPlay(player);
						player.PlayerConditions.Add(condition);
						condition.Age = serializedPlayerCondition.Age;

						Debug.Log("[MG] Adding Player Condition: " + condition);
					} else {
						Debug.LogError("Failed to load file for serialized PLAYER condition '" + serializedPlayerCondition.ConditionKey + "'");
					}
				}
			}

			List<CogPlayerCondition> conditionsToRemove = new List<CogPlayerCondition>();


			// Maintained conditions are skipped in both directions, so they are neither added from
			// nor removed by the serialized list.
			foreach (CogPlayerCondition condition in player.PlayerConditions) {
				if (condition.Maintained) {
					continue;
				}

				bool shouldBeInPlay = false;
				foreach (CogSerializableCondition serializedPlayerCondition in playerConditions) {
					if (condition.ConditionKey == serializedPlayerCondition.ConditionKey && condition.ConditionInstanceID == serializedPlayerCondition.ConditionInstanceID) {
						shouldBeInPlay = true;
					}
				}

				if (!shouldBeInPlay) {
					conditionsToRemove.Add(condition);
				}
			}

			foreach(CogPlayerCondition conditionToRemove in conditionsToRemove) {
				Debug.LogError("Removing Player condition #" + conditionToRemove.ConditionInstanceID + " (" + conditionToRemove.ConditionKey + ") that should not be on the player");
				player.PlayerConditions.Remove(conditionToRemove);
				CogUtil.Destroy(conditionToRemove.gameObject);
			}
		}
	}

	/// <summary>
	/// Redeploy is used while rebuilding the board. EndTurnResync is used when checking against the
	/// delta's end state, and it logs missing or extra conditions as errors.
	/// </summary>
	private enum SyncPass { Redeploy, EndTurnResync };

	/// <summary>
	/// Sets owner (-1 means none), HP and tile, resets actions and copies the transferred card id.
	/// Totems also refresh their model from HP. A preliminary sync stops there. Otherwise abilities
	/// are matched by ability id, added when missing, and removed when absent from the serialized
	/// list. Conditions follow the same rules, and heroes get their three stored resources.
	/// </summary>
	private void SyncUnit(CogUnitController unit, CogSerializableUnit serializedUnit, bool preliminary = false, SyncPass pass = SyncPass.Redeploy) {
		CogCombatPlayerController player = null;
		if (serializedUnit.OwningPlayerID != -1) {
			player = (serializedUnit.OwningPlayerID == 1) ? CogCombatController.Instance.playerOne : CogCombatController.Instance.playerTwo;
		}

		unit.OwningPlayer = player;

		if (unit.GetCurrentHitPoints() != serializedUnit.Health) {
			Debug.Log("Syncing unit " + unit.IdKey + " to have " + serializedUnit.Health + " HP");
		}
		if (unit.GetTile() != serializedUnit.Location) {
			Debug.Log("Syncing unit " + unit.IdKey + " to be at location " + serializedUnit.Location + " (was at "+ unit.GetTile() +")");
		}

		unit.SetCurrentHitPoints(serializedUnit.Health);
		unit.SetTile(serializedUnit.Location);
		unit.ResetActions();

		unit.TransferredCardInstanceId = serializedUnit.TransferredCardInstanceId;

		if (unit is CogTotemController) {
			((CogTotemController)unit).SetModelBasedOnHealth();
		}

		if (preliminary) {
			return;
		}

		// A null ability list skips both adding and removing abilities, leaving the unit's current
		// ones in place.
		if(serializedUnit.Abilities != null) {
			foreach(CogSerializableAbility ability in serializedUnit.Abilities) {
				bool foundAbility = false;
				foreach(GameObject abilityObject in unit.CurrentAbilities) {
					CogAbility abilityController = abilityObject.GetComponent<CogAbility>();
					if(abilityController != null && abilityController.AbilityData.CardID == ability.AbilityID) {
						SyncAbility(abilityController, ability);
						foundAbility = true;
						break;
					}
				}

				if(foundAbility == false && ability.Maintained == false) {
					// A serialized revision of 0 or less requests no specific revision.
					CogAbilityData baseAbility = CogDataManager.GetAbilityData(ability.AbilityID, ability.Revision > 0 ? ability.Revision : (int?)null);
					if(baseAbility == null) {
						// Only the first missing ability in a session shows the fatal dialog.
						// _failedLoading stops the next turn from starting afterward.
						if (_failedLoading == false) {
							CogWindowController.Instance.ShowFatalGameErrorDialog("Unable to load ability data for ability " + ability.IdKey + ". This is a fatal error");
						}
						Debug.LogError("AbilityData for " + ability.IdKey + " not loaded. Fatal errors incoming.");
						_failedLoading = true;
					}
					// Applied whether or not the data lookup succeeded. A null controller is
					// logged.
					CogAbility controller = unit.ApplyAbility(baseAbility, unit);
					if(controller != null) {
						SyncAbility(controller, ability);
					} else {
						Debug.LogError("Failed to load ability '" + ability.AbilityID + "'");
					}
				}
			}

			//Now remove the abilities
			//This is needed because units can have passive abilities that don't require a deploy action, but we also need to unapply them if they're not in the data... like for buffs
			if(unit.CurrentAbilities != null) {
				List<GameObject> abilitiesToRemove = new List<GameObject>();
				foreach(GameObject currentAbilityObj in unit.CurrentAbilities) {
					CogAbility currentAbility = currentAbilityObj.GetComponent<CogAbility>();
					bool hasAbility = false; //Assume the unit shouldn't have it

					foreach(CogSerializableAbility ability in serializedUnit.Abilities) {
						if(currentAbility != null && currentAbility.AbilityData.CardID == ability.AbilityID) {
							hasAbility = true;
							break;
						}
					}

					if (hasAbility == false) {
                        abilitiesToRemove.Add(currentAbilityObj);
					}
				}

				foreach(GameObject abilityToRemove in abilitiesToRemove) {
					Debug.LogWarning("[mg] Remove Ability: " + abilityToRemove);
					unit.CurrentAbilities.Remove(abilityToRemove);
					CogUtil.Destroy(abilityToRemove);
				}
			}
		}
		

		// Serialized conditions must be non-null here. Each is matched by key and instance id, and
		// a match gets its source and age updated.
		foreach (CogSerializableCondition aCondition in serializedUnit.Conditions) {
			bool hasCondition = false;

			foreach (CogCondition condition in unit.UnitConditions) {
				if (condition.ConditionKey == aCondition.ConditionKey && condition.ConditionInstanceID == aCondition.ConditionInstanceID) {
					condition.BuffSourceId = aCondition.SourceId;
                    condition.Age = aCondition.Age;
					hasCondition = true;
					break;
				}
			}

			if (hasCondition == false) {
				if (aCondition.Maintained) {
                    continue;
				} else if (pass == SyncPass.EndTurnResync) {
					Debug.LogError("Condition '" + aCondition.ConditionKey + "' is missing on unit " + serializedUnit.IdKey + ". ConditionInstanceId: " + aCondition.ConditionInstanceID + " Source: " + aCondition.SourceId);
				}

				if (string.IsNullOrEmpty(aCondition.ConditionKey)) {
					Debug.LogError("[MG] Null Condition Key!!");
					continue;
				}
				GameObject appliedCondition = CogCombatController.Instance.ApplyConditionToUnit(aCondition.ConditionKey, unit, aCondition.Duration, false, aCondition.ConditionInstanceID, aCondition.SourceId, null, aCondition.IntData, aCondition.StateData);
				if (appliedCondition != null) {
					CogUnitCondition condition = appliedCondition.GetComponent<CogUnitCondition>();
					condition.Age = aCondition.Age;
				} else {
					Debug.LogError("Failed to load file for serialized condition '" + aCondition.ConditionKey + "'");
				}
			}
		}

		// Non-maintained conditions not in the serialized list are removed from the unit and
		// destroyed after the scan.
		List<CogUnitCondition> conditionsToRemove = new List<CogUnitCondition>();
		foreach (CogCondition condition in unit.UnitConditions) {
			if (condition.Maintained) {
				continue;
			}

			bool shouldBeInPlay = false;
			foreach (CogSerializableCondition serializedCondition in serializedUnit.Conditions) {
				if (condition.ConditionKey == serializedCondition.ConditionKey && condition.ConditionInstanceID == serializedCondition.ConditionInstanceID) {
					shouldBeInPlay = true;
				}
			}

			if (shouldBeInPlay == false) {
				conditionsToRemove.Add(condition as CogUnitCondition);
			}
		}

		foreach (CogUnitCondition conditionToRemove in conditionsToRemove) {
			if (pass == SyncPass.EndTurnResync) {
				Debug.LogError("Removing unit condition #" + conditionToRemove.ConditionInstanceID + " (" + conditionToRemove.ConditionKey + ") that should not be on the unit");
			}
			unit.RemoveUnitCondition(conditionToRemove);
			CogUtil.Destroy(conditionToRemove.gameObject);
		}

		

		// Hero resources are set only when both the serialized unit and the controller are of hero
		// types.
		if (serializedUnit is CogSerializableHero) {
			CogSerializableHero heroSerializedUnit = serializedUnit as CogSerializableHero;

			CogHeroController hero = unit as CogHeroController;

			Debug.Log("Syncing hero resources " + heroSerializedUnit + " " + hero + " " + heroSerializedUnit.StoredAmethyst + "/" + heroSerializedUnit.StoredEmerald + "/" + heroSerializedUnit.StoredGold);

			if (hero != null && heroSerializedUnit != null) {
				hero.SetResources(CogConstants.ResourceType.Amethyst, heroSerializedUnit.StoredAmethyst);
				hero.SetResources(CogConstants.ResourceType.Emerald, heroSerializedUnit.StoredEmerald);
				hero.SetResources(CogConstants.ResourceType.Gold, heroSerializedUnit.StoredGold);
			}
		}
	}

	/// <summary>
	/// Copies age and cooldown state. A source id of -1 leaves the source alone. Any other id is
	/// looked up, and a missing unit is logged and passed on as null.
	/// </summary>
	private void SyncAbility(CogAbility ability, CogSerializableAbility serializedAbility) {
		ability.Age = serializedAbility.Age;
		ability.CurrentCooldown = serializedAbility.Cooldown;
		ability.CooldownPaused = serializedAbility.CooldownPaused;
		if (serializedAbility.AbilitySourceInstanceID != -1) {
			CogUnitController source = CogCombatUtil.GetUnitByUnitInstanceID(serializedAbility.AbilitySourceInstanceID);
			if (source == null) {
				Debug.LogWarning("[WARN] Could not Find Unit for SourceID: " + serializedAbility.AbilitySourceInstanceID);
			}
			ability.SetSource(source);
		}
	}

	/// <summary>
	/// Reconciles the board with the delta's end-of-turn values. Units and heroes are checked and
	/// resynced, decks have mismatched card states corrected, resource tiles are matched by
	/// position, and player conditions are synced. Id counters are only ever raised: local 40 with
	/// delta 42 becomes 42, while local 45 stays 45.
	/// </summary>
	private void SyncWithEndGameState(CogSerializableGameState gameState, CogSerializableGameDelta gameDelta) {
		if(gameDelta.Units != null) {
			SyncUnitsWithEndGameState(gameDelta.Units, false, gameDelta.GameTurn);
		}
		if (gameDelta.Heroes != null) {
			SyncUnitsWithEndGameState(gameDelta.Heroes, true, gameDelta.GameTurn);
		}

		//Set player decks
		if (gameDelta.Player1Deck != null) {
			bool goodCardState = true;
			//Check that our state matches theirs
			foreach(CogSerializableCard cardInstance in gameDelta.Player1Deck) {
				// Every serialized card instance must exist in the local deck, since the state of
				// the looked-up card is read without a null check.
				CogCardInstance card = CogCombatController.Instance.playerOne.deckController.GetCardInstanceForCardInstanceId(cardInstance.CardInstanceID);
				if(cardInstance.CardState != card.State.ToString()) {
					Debug.LogWarning("Player 1's card " + card.CardInstanceID + " is in different state than end of turn registered. " + cardInstance.CardState + "vs" + card.State);
					
					goodCardState = false;
					

					//Fix the state
					if (cardInstance.CardState == CogCardInstance.CardState.InHand.ToString()) {
						//Given the evidence, this card seems like it needs to be drawn since it's not a match.
						CogCombatController.Instance.playerOne.deckController.DealCard(card, false, false);
					}
					else if (card.State == CogCardInstance.CardState.InHand) {
						// A card the local game has in hand but the delta does not is moved to the
						// graveyard. Other mismatches are left to the deck reassignment below.
						CogCombatController.Instance.playerOne.deckController.AddCardToGraveyard(card, false);
					}
				}
			}

			//For now just re-assign the decks
			if (goodCardState) {
				Debug.Log("Card State for Player 1 is good");
				SetDeckData(gameDelta.Player1Deck, null, CogCombatController.Instance.playerOne);
			} else {
				// On a mismatch the drag area is refreshed and the deck is reassigned with
				// AssignDeck instead of SetData.
				CogCombatController.Instance.playerOne.deckController.RefreshDragArea();
				SyncDeck(gameDelta.Player1Deck, null, CogCombatController.Instance.playerOne);
			}

			
		}
		if (gameDelta.Player2Deck != null) {
			bool goodCardState = true;
			//Check that our state matches theirs
			foreach (CogSerializableCard cardInstance in gameDelta.Player2Deck) {
				CogCardInstance card = CogCombatController.Instance.playerTwo.deckController.GetCardInstanceForCardInstanceId(cardInstance.CardInstanceID);
				if (cardInstance.CardState != card.State.ToString()) {
					Debug.LogWarning("Player 2's card " + card.CardInstanceID + " is in different state than end of turn registered. " + cardInstance.CardState + "vs" + card.State);
					goodCardState = false;

					//Fix the state
					if (cardInstance.CardState == CogCardInstance.CardState.InHand.ToString()) {
						//Given the evidence, this card seems like it needs to be drawn since it's not a match.
						CogCombatController.Instance.playerTwo.deckController.DealCard(card, false, false);
					} else if (card.State == CogCardInstance.CardState.InHand) {
						// Same correction as for player one: a card the local game holds in hand
						// but the delta does not is sent to the graveyard.
						CogCombatController.Instance.playerTwo.deckController.AddCardToGraveyard(card, false);
					}
				}
			}

			//For now just re-assign the decks
			if (goodCardState) {
				Debug.Log("Card State for Player 2 is good");
				SetDeckData(gameDelta.Player2Deck, null, CogCombatController.Instance.playerTwo);
			} else {
				CogCombatController.Instance.playerTwo.deckController.RefreshDragArea();
				SyncDeck(gameDelta.Player2Deck, null, CogCombatController.Instance.playerTwo);
			}

			
		}

		if (gameDelta.ResourceTiles != null) {
			//Check that our state matches theirs

			List<CogResourceTile> resourceTilesToRemove = new List<CogResourceTile>();
			foreach (CogResourceTile resource in CogMapController.Instance.resourceTiles) {
				bool shouldDelete = true;
				foreach (CogSerializableResourceTile serializableResource in gameDelta.ResourceTiles) {
					// Tiles are matched by position only, as in SetupMap.
					if (serializableResource.Tile == resource.CurrentTile) {
						shouldDelete = false;
					}
				}
				if (shouldDelete) {
					resourceTilesToRemove.Add(resource);
				}
			}

			foreach (CogResourceTile resourceToRemove in resourceTilesToRemove) {
				CogUtil.DestroyWithNotification(resourceToRemove.gameObject);
			}

			foreach (CogSerializableResourceTile serializableResource in gameDelta.ResourceTiles) {
				bool hasResource = false;

				foreach (CogResourceTile resource in CogMapController.Instance.resourceTiles) {
					if (serializableResource.Tile == resource.CurrentTile) {
						hasResource = true;
					}
				}

				if (!hasResource) {
					CogResourceTile tile = CogUtil.GetResourceTileObject();
					tile.SetupResourceTile(CogCombatController.Instance.GetPlayer(serializableResource.Player), serializableResource.Tile, serializableResource.ResourceType, serializableResource.ResourceAmount);
					CogMapController.Instance.resourceTiles.Add(tile);
				}
				
			}
		}


		SyncPlayerConditions(gameDelta.Player1Conditions, CogCombatController.Instance.playerOne);
		SyncPlayerConditions(gameDelta.Player2Conditions, CogCombatController.Instance.playerTwo);

		if (CogCombatController.Instance.NextUnitInstanceID < gameDelta.NextUnitInstanceID) {
			CogCombatController.Instance.NextUnitInstanceID = gameDelta.NextUnitInstanceID;
		}

		if (CogCombatController.Instance.NextConditionInstanceID < gameDelta.NextConditionInstanceId) {
			CogCombatController.Instance.NextConditionInstanceID = gameDelta.NextConditionInstanceId;
		}
	}


	/// <summary>
	/// First pass: each serialized unit is found by instance id, its id, HP, condition count and
	/// tile are compared and logged, and it is resynced. Units not found are spawned and synced.
	/// Second pass: units of the same kind (heroes when heroes is set, non-heroes otherwise) with
	/// no serialized instance id are removed and killed. units is captured before spawning, so
	/// newly spawned units are not in the second pass.
	/// </summary>
	private void SyncUnitsWithEndGameState(CogSerializableUnit[] serializedUnits, bool heroes, int turn) {
		List<CogUnitController> units = CogCombatController.Instance.GetAllUnits();
		
		foreach (CogSerializableUnit serializedUnit in serializedUnits) {
			bool foundUnit = false;
			foreach (CogUnitController controller in units) {
				if (controller.UnitInstanceId == serializedUnit.UnitInstanceID) {
					foundUnit = true;
					if (controller.OriginalUnitData.id != serializedUnit.UnitID) {
						CogUtil.LogError("ID of Unit " + controller + " does not match serialized end game state (serialized: " + serializedUnit.UnitID + ". Multiple Units may have same UnitInstanceID: " + serializedUnit.UnitInstanceID + " for Game: " + CogGameManager.Instance.GameId + " at turn : " + turn);
					} else {
						if (controller.GetCurrentHitPoints() != serializedUnit.Health) {
							CogUtil.LogError("Health of Unit " + serializedUnit.IdKey + " does not match serialized end game state (serialized: " + serializedUnit.Health + " game: " + controller.GetCurrentHitPoints() + " UNIT: " + controller + ") for Game: " + CogGameManager.Instance.GameId + " at turn : " + turn);
						}
						if(controller.UnitConditions.Count != serializedUnit.Conditions.Length) {
							CogUtil.LogError("Unit " + serializedUnit.IdKey + " has a different amount of unit conditions than serialized end game state (serialized: " + serializedUnit.Conditions.Length + " game: " + controller.UnitConditions.Count + " UNIT: " + controller + ") for Game: " + CogGameManager.Instance.GameId + " at turn : " + turn);
							foreach(CogUnitCondition condition in controller.UnitConditions) {
								Debug.LogWarning("[mg] Has Conditions: " + condition + ": " + condition.ConditionInstanceID + ", " + condition.ConditionKey + " source: " + condition.BuffSourceId);
							}
							foreach(CogSerializableCondition serializedCondition in serializedUnit.Conditions) {
								Debug.LogWarning("[mg] Versus Serialized Conditions: " + serializedCondition.ConditionInstanceID + ", " + serializedCondition.ConditionKey + ": " + serializedCondition.SourceId);
							}
						}
						if (controller.GetTile() != serializedUnit.Location) {
							Debug.LogWarning("Unit " + controller.IdKey + " is at different location than serialized. (g:" + controller.GetTile().x + "," + controller.GetTile().y + " s:"+ serializedUnit.Location.x + "," + serializedUnit.Location.y+ ")" );
						}
					}
					// Runs even when the unit id differs, so the mismatched unit takes on the
					// serialized values.
					SyncUnit(controller, serializedUnit, false, SyncPass.EndTurnResync);
					break;
				}
			}

			if(foundUnit == false) {
				Debug.LogError("Serialized Unit " + serializedUnit.IdKey + " is not in play even though it should be for Game: " + CogGameManager.Instance.GameId + " at turn : " + turn);
				CogUnitController controller = SpawnUnit(serializedUnit);
				if (controller != null) {
					SyncUnit(controller, serializedUnit, false, SyncPass.EndTurnResync);
				}
			}
		}

		foreach (CogUnitController controller in units) {
			if ((heroes && controller is CogHeroController == false) || (!heroes && controller is CogHeroController)) {
				continue;
			}

			bool foundUnit = false;
			foreach (CogSerializableUnit serializedUnit in serializedUnits) {
				if (controller.UnitInstanceId == serializedUnit.UnitInstanceID) {
					foundUnit = true;
					break;
				}
			}

			if (foundUnit == false) {
				Debug.LogError("Unit " + controller.IdKey + " is in play even though it should NOT be. Removing. Had Health: " + controller.GetCurrentHitPoints());
				CogCombatController.Instance.RemoveUnit(controller);
				controller.Die(false, false);
			}
		}
	}

	/// <summary>
	/// Collects the unit ids of state units that match no live unit by instance id, unit id and
	/// controlling player, and creates pooled animations for them. Returns the number of assets
	/// that call reports. Returns 0 when every unit is already in play.
	/// </summary>
	protected int CreatePoolAnimationsForUnits(CogSerializableGameState gameState) {

		//Go through and figure out which units are in the delta but not in play currently
		int assetsBeingLoaded = 0;

		List<CogUnitController> gameUnitList = new List<CogUnitController>();

		gameUnitList.AddRange(CogCombatController.Instance.playerOne.FriendlyUnitList);
		gameUnitList.AddRange(CogCombatController.Instance.playerTwo.FriendlyUnitList);
		gameUnitList.AddRange(CogCombatController.Instance.GetNeutralUnitList());

		List<long> unitIdsNeedingMemes = new List<long>();
		foreach (CogSerializableUnit serializedUnit in gameState.Units) {
			CogCombatPlayerController player = null;
			if (serializedUnit.ControllingPlayerID == 1) {
				player = CogCombatController.Instance.playerOne;
			} else if (serializedUnit.ControllingPlayerID == 2) {
				player = CogCombatController.Instance.playerTwo;
			}

			bool gotUnit = false;
			foreach (CogUnitController unit in gameUnitList) {
				if (serializedUnit.UnitInstanceID == unit.UnitInstanceId && serializedUnit.UnitID == unit.OriginalUnitData.id) {
					if (player == null || serializedUnit.ControllingPlayerID == player.number) {
						gotUnit = true;
						break;
					}
				}
			}

			if (!gotUnit) {
				unitIdsNeedingMemes.Add(serializedUnit.UnitID);
			}
		}

		if(unitIdsNeedingMemes.Count > 0) {
			assetsBeingLoaded += CogAssetController.Instance.CreatePooledUnitAnimations(unitIdsNeedingMemes, 99, false);
		}

		return assetsBeingLoaded;
	}

	private CogMineController SpawnMine(CogSerializableMine serializedMine) {
		return CogMapController.Instance.CreateMineAtLocation(serializedMine.Location, serializedMine.UnitInstanceID);
	}

	/// <summary>
	/// Returns null for a unit id of 0. Otherwise it builds the unit on the owning side: 1 is
	/// playerOne, 2 is playerTwo, any other id means no owner. It reuses the owner's card instance
	/// when one exists, or creates one from the serialized unit. Shrines go through SpawnShrine;
	/// everything else goes through SpawnUnit with the Deserialization spawn type. The serialized
	/// instance id is set again on the result.
	/// </summary>
	private CogUnitController SpawnUnit(CogSerializableUnit serializedUnit) {
		if (serializedUnit.UnitID == 0) {
			Debug.Log("Serialized unit without unit id (probably a mine)");
			return null;
		}
		Debug.Log("Unit " + serializedUnit.IdKey + " was not in play. Spawning at " + serializedUnit.Location.x + "," + serializedUnit.Location.y + ".");
		CogCombatPlayerController controller = null;
		if (serializedUnit.OwningPlayerID == 1) {
			controller = CogCombatController.Instance.playerOne;
		} else if (serializedUnit.OwningPlayerID == 2) {
			controller = CogCombatController.Instance.playerTwo;
		}

		// A missing data entry is logged, but data.CardType is read below, so the data must be
		// loaded before spawning.
		CogUnitData data = CogDataManager.GetUnitData(serializedUnit.UnitID, serializedUnit.Revision > 0 ? serializedUnit.Revision : (int?)null);
		if (data == null) {
			Debug.LogError("No unit data for unit that needs to be spawned. This is a critical error. Unit itemId is " + serializedUnit.UnitID + " and revision: " + serializedUnit.Revision);
		}

		CogUnitController unit = null;

		CogCardInstance cardInstance = null;
		if (controller != null) {
			cardInstance = controller.deckController.GetCardInstanceForCardInstanceId(serializedUnit.CardInstanceID);
		} else {
			Debug.Log("[MG] Player was null on: " + serializedUnit);
		}

		if (cardInstance == null) {
			cardInstance = new CogCardInstance(serializedUnit);
		}

		if(cardInstance.ItemData != null && cardInstance.ItemData.id != serializedUnit.UnitID) {
			Debug.LogError("Card instance #" + cardInstance.CardInstanceID + "'s card id (" + cardInstance.ItemData.id + "r" + cardInstance.ItemData.Revision + ") does not match unit's id (" + serializedUnit.UnitID + ") from card instance " + serializedUnit.CardInstanceID + ". This is probably from a mismatched deck");
		}

		// A reused card instance keeps its own ItemData even when its id differs from the unit's;
		// the mismatch is only logged.
		if (cardInstance.ItemData == null) {
			cardInstance.ItemData = data;
		}

		if(data.CardType == CogConstants.CardType.Shrine) {
			unit = CogCombatController.Instance.SpawnShrine(controller, data, serializedUnit.Location, CogConstants.SpawnType.Deserialization, serializedUnit.UnitInstanceID);
		} else {
			unit = CogCombatController.Instance.SpawnUnit(controller, null, cardInstance, serializedUnit.UnitInstanceID, serializedUnit.Location, CogConstants.SpawnType.Deserialization, true);
		}

		unit.UnitInstanceId = serializedUnit.UnitInstanceID;
		return unit;
	}

	/// <summary>
	/// Removes a player's units that the state does not list. A hero is kept if any serialized hero
	/// has the same controlling player and unit id, with instance id ignored. Other units need
	/// instance id, unit id and controlling player to match. The matched flag is named
	/// shouldBeInPlay but set false on a match, so true means "remove".
	/// </summary>
	private void RemoveUnits(CogSerializableGameState gameTurn, CogCombatPlayerController player) {
		List<CogUnitController> unitsToRemove = new List<CogUnitController>();

		foreach (CogUnitController unit in player.FriendlyUnitList) {
			bool shouldBeInPlay = true;

			if (unit is CogHeroController) {
				foreach (CogSerializableHero serializedUnit in gameTurn.Heroes) {
					if (unit.ControllingPlayer.number == serializedUnit.ControllingPlayerID && unit.UnitData.id == serializedUnit.UnitID) {
						shouldBeInPlay = false;
					}
				}
			} else {
				foreach (CogSerializableUnit serializedUnit in gameTurn.Units) {
					if (serializedUnit.UnitInstanceID == unit.UnitInstanceId &&
						serializedUnit.UnitID == unit.UnitData.id &&
						serializedUnit.ControllingPlayerID == player.number) {
						shouldBeInPlay = false;
					}
				}
			}

			

			if (shouldBeInPlay) {
				unitsToRemove.Add(unit);
			}
		}

		//Remove units that shouldn't be in the game
		foreach (CogUnitController unitToRemove in unitsToRemove) {
			Debug.Log("Unit " + unitToRemove.IdKey + " is being removed from play");
			CogCombatController.Instance.RemoveUnit(unitToRemove);
			CogUtil.DestroyWithNotification(unitToRemove.gameObject);
		}
	}

	/// <summary>
	/// Queues actions on the action sequencer and returns once they are queued, not once they have
	/// run; callers wait on HasActions. Calls are serialized through _playingActions. With
	/// removeReset, everything up to and including the first ResetTurn is dropped and
	/// _lastActionPlayedBack takes the reset's number. Example: actions 0–5 with a reset at 3 play
	/// 4 and 5.
	/// </summary>
	public IEnumerator PlayActions(CogSerializableAction[] actions, bool respectActionNumber = false, bool removeReset = true) {

		while(_playingActions) {
			yield return new WaitForSeconds(.1f);
		}
		_playingActions = true;
		if (removeReset) {
			//Remove the Reset Action.
			foreach (CogSerializableAction action in actions) {
				if (action.ActionType == CogSerializableAction.CogActionType.ResetTurn.ToString()) {
					List<CogSerializableAction> postResetActions = new List<CogSerializableAction>();
					bool foundReset = false;
					foreach (CogSerializableAction serializedAction in actions) {
						if (foundReset) {
							postResetActions.Add(serializedAction);
						} else if (serializedAction.ActionType == CogSerializableAction.CogActionType.ResetTurn.ToString()) {
							foundReset = true;
						}
					}
					actions = postResetActions.ToArray();
					_lastActionPlayedBack = action.ActionNumber;
					break;
				}
			}
		}


		foreach (CogSerializableAction action in actions) {
			// With respectActionNumber only the next expected number is queued. Example: last
			// played 4, so 5 runs. A lower number is a logged warning, a higher one a logged
			// error, and neither is queued.
			if (respectActionNumber && action.ActionNumber != _lastActionPlayedBack + 1) {
				if (action.ActionNumber < _lastActionPlayedBack + 1) {
					Debug.LogWarning("Not playing action " + action.ActionNumber + " since it is out of order. Should be " + (_lastActionPlayedBack + 1));
				} else {
					Debug.LogError("Not playing action " + action.ActionNumber + " since it is out of order. Should be " + (_lastActionPlayedBack + 1));
				}

			} else {
				Debug.Log("Running action #" + action.ActionNumber + ": " + action);

				// Actions that use the standard delay get a one-second blocking entry ahead of
				// them. Deploy and use-card actions also get a card popup before the action
				// itself.
				if (action.IgnoreStandardDelay() == false) {
					CogActionSequencer.Instance.AddActionToQueue(new CogGenericBlockingAction() { ActionLength = 1.0f});
				}

				if (action is CogSerializableDeployAction || action is CogSerializableUseCardAction) {
					CogShowCardUsePopupAction cardUseAction = null;

					if (action is CogSerializableDeployAction) {
						cardUseAction = new CogShowCardUsePopupAction(CogShowCardUsePopupAction.CardUseType.Deploy, (action as CogSerializableDeployAction).UnitID);
					}
					if (action is CogSerializableUseCardAction) {
						cardUseAction = new CogShowCardUsePopupAction(CogShowCardUsePopupAction.CardUseType.Use, (action as CogSerializableUseCardAction).ItemId);
					}
					if (cardUseAction != null) {
						CogActionSequencer.Instance.AddActionToQueue(cardUseAction);
					}
				}
				CogActionSequencer.Instance.AddActionToQueue(action);
				_lastActionPlayedBack = action.ActionNumber;
			}
		}
		_playingActions = false;
	}

	/// <summary>
	/// Starts a pending load only when state, delta and the request flag are all present, no
	/// rewards modal is open, and no actions are being queued. The request flag and pending strings
	/// are cleared before loading, so each request is taken once.
	/// </summary>
	protected override void Update() {
		base.Update();

		if (CogGameManager.Instance.SerializedGameState != null && CogGameManager.Instance.SerializedGameDelta != null && CogGameManager.Instance.LoadRequested && RewardsModalOpen == false && _playingActions == false) {
			CogGameManager.Instance.LoadRequested = false;
			Debug.Log("Loading turn");

			_replayTurn = false;
			CogCombatGuiController.Instance.LoadingNextTurn();

			string state = CogGameManager.Instance.SerializedGameState;
			string delta = CogGameManager.Instance.SerializedGameDelta;
			string activity = CogGameManager.Instance.SerializedActivity;

			CogGameManager.Instance.SerializedGameState = null;
			CogGameManager.Instance.SerializedGameDelta = null;
			CogGameManager.Instance.SerializedActivity = null;

			LoadSerializedTurn(state, delta, false, activity);
		}
	}


	/// <summary>
	/// Releases whichever coroutine is polling _fetchingContent; the notification payload is
	/// ignored.
	/// </summary>
	private void OnContentFetched(Dictionary<string, object> notificationData) {
		_fetchingContent = false;
	}

	/// <summary>
	/// Releases RunSerializedTurn's wait on required data. Any "cogRequiredDataLoaded" notification
	/// sets it.
	/// </summary>
	private void OnRequiredDataLoaded(Dictionary<string, object> notificationData) {
		_requiredDataLoadedFromCDS = true;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		// Removes the same two listener pairs registered in Start.
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogContentFetched", OnContentFetched);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogRequiredDataLoaded", OnRequiredDataLoaded);
	}

	/// <summary>
	/// Serializes cards from their on-screen card behaviours.
	/// </summary>
	private List<CogSerializableCard> GetListOfSerializedCards(List<CogCombatCardBehavior> cards) {
		List<CogSerializableCard> serializedCards = new List<CogSerializableCard>();
		foreach (CogCombatCardBehavior cardBehavior in cards) {
			CogSerializableCard card = new CogSerializableCard(cardBehavior);
			serializedCards.Add(card);
		}
		return serializedCards;
	}

	/// <summary>
	/// Serializes deck card instances in list order. SerializeCurrentGameState and
	/// GetSerializedGameDelta use this overload with the deck controllers' DeckState.
	/// </summary>
	public static List<CogSerializableCard> GetListOfSerializedCards(List<CogCardInstance> deckState) {
		List<CogSerializableCard> serializedCards = new List<CogSerializableCard>();
		foreach (CogCardInstance card in deckState) {
			CogSerializableCard serializedCard = new CogSerializableCard(card);
			serializedCards.Add(serializedCard);
		}
		return serializedCards;
	}

	/// <summary>
	/// Rebuilds both user ids from the side the local player controls: the local account id goes to
	/// that side and the game manager's opponent id to the other.
	/// </summary>
	private void RepairUserIds() {
		Debug.LogError("Bad user ids found in game state. Fixing.");

		if (CogCombatController.Instance.LocalPlayer == CogCombatController.Instance.playerOne) {
			CogCombatController.Instance.playerOne.UserId = CogPlayerController.Instance.Player.UserId;
			CogCombatController.Instance.playerTwo.UserId = CogGameManager.Instance.OpponentUserId;
		} else {
			CogCombatController.Instance.playerOne.UserId = CogGameManager.Instance.OpponentUserId;
			CogCombatController.Instance.playerTwo.UserId = CogPlayerController.Instance.Player.UserId;
		}

		Debug.Log("Player 1 UserId is " + CogCombatController.Instance.playerOne.UserId + ". Player 2 UserId is " + CogCombatController.Instance.playerTwo.UserId);
	}

	/// <summary>
	/// Fills a None faction from unit data looked up with no revision. Heroes are checked first,
	/// then units with a positive unit id. An owning id of 1 selects playerOne and any other value
	/// selects playerTwo. The first unit found for a player decides that player's faction. Missing
	/// unit data throws on data.Faction.
	/// </summary>
	private void RepairFactionData(CogSerializableGameState gameState) {
		foreach (CogSerializableUnit serializedUnit in gameState.Heroes) {
			CogCombatPlayerController player = (serializedUnit.OwningPlayerID == 1) ? CogCombatController.Instance.playerOne : CogCombatController.Instance.playerTwo;
			CogUnitData data = CogDataManager.GetUnitData(serializedUnit.UnitID, null);

			if (player.Faction == CogConstants.Faction.None) {
				player.Faction = data.Faction;
			}
		}

		foreach (CogSerializableUnit serializedUnit in gameState.Units) {
			if (serializedUnit.UnitID > 0) {
				CogCombatPlayerController player = (serializedUnit.OwningPlayerID == 1) ? CogCombatController.Instance.playerOne : CogCombatController.Instance.playerTwo;
				CogUnitData data = CogDataManager.GetUnitData(serializedUnit.UnitID, null);

				if (player.Faction == CogConstants.Faction.None) {
					player.Faction = data.Faction;
				}
			}
		}
	}
}
