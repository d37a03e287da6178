/*
 * Sets up and runs a two-player card battle in a Unity scene, acting as a singleton that builds
 * the match, tracks units, resolves attacks, spawns and conditions, and ends the game. Awake and
 * Start create the phase controller and both player components, then run either the StartNewGame
 * coroutine or LoadGame. StartNewGame chains data fetches and asset loads, polling every 0.1
 * seconds and showing progress in a loading modal, before it places mines, heroes, shrines and
 * scenario units and hands control to the phase controller. Three unit lists (player one, player
 * two, neutral) and the essential-unit table are the shared state that spawning, selection and win
 * checks read. Fetch completion arrives as notifications that clear the _fetchingContent flag the
 * coroutine waits on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Cog;
using CogNetwork;
using CogNetwork.CoreDataService;

public class CogCombatController : CogMonoBehaviour
{
    private const bool CHEAT_MANAGER = false;

    /// <summary>
    /// Set in Awake, so the most recently awakened controller is the one other code reaches through
    /// Instance; it is null until then.
    /// </summary>
    static private CogCombatController instance = null;
    /// <summary>
    /// Raised by EndGameWithWinner and OpponentForfeit and never lowered in this class; IsGameOver
    /// reports it.
    /// </summary>
    protected bool _gameOver = false;

    static public CogCombatController Instance
    {
        get { return instance; }
    }
    public bool IsGameOver()
    {
        return _gameOver;
    }
    //CheckForPersistence() 
    //Checks to make sure there's a game object in the scene called "Persistence"
    //If not it creates one. This game object is critical for referencing static and shared data
    private void CheckForPersistence()
    {
        // Instantiate names its copies with a "(Clone)" suffix, so both names are checked to keep
        // a second Persistence object from being created.
        GameObject persistence = GameObject.Find("Persistence");
        GameObject clonedPersistence = GameObject.Find("Persistence(Clone)");

        if (persistence == null && clonedPersistence == null)
        {
            Instantiate(Resources.Load("Persistence"));
        }
    }
    // The default map to load. Overridden by the data set on a scenario (a single player game)
    public string DefaultMap = "Data/Maps/briarwood";

    //To determine if a critical hit occurs, we roll against a 0-1000 range and must roll lower than this value
    public int baseCriticalHitChance = 150;
    public float criticalHitDamageMultiplier = 1.5f;

    /// <summary>
    /// These per-weapon delays are returned by GetHitDelayForWeapon; as public fields they can be
    /// set per scene in the Unity inspector.
    /// </summary>
    public float axeHitDelay = 0.4f;
    public float clawHitDelay = 0.6f;
    public float daggerHitDelay = 0.4f;
    public float gunHitDelay = 0.4f;
    public float hammerHitDelay = 0.4f;
    public float maceHitDelay = 0.4f;
    public float staffHitDelay = 0.4f;
    public float swordHitDelay = 0.4f;
    public float throwHitDelay = 0.4f;
    public float noWeaponHitDelay = 0.4f;

    /// <summary>
    /// Exposes the live dictionary rather than a copy, so callers see additions and removals as
    /// soon as they happen.
    /// </summary>
    public Dictionary<int, List<CogUnitController>> EssentialUnits { get { return _essentialUnits; } }

    /// <summary>
    /// Keyed by player number; each list holds that player's essential units. EssentialUnitRemoved
    /// ends the game as soon as either side's list is empty.
    /// </summary>
    private Dictionary<int, List<CogUnitController>> _essentialUnits = new Dictionary<int, List<CogUnitController>>();
    public int MineCardsAllowedPerTurn = 1;

    //Unit Lists
    private List<CogUnitController> _playerOneUnitList = new List<CogUnitController>();
    /// <summary>
    /// A unit is stored in whichever list GetUnitList picks for its player: player one, player two,
    /// or neutral for any other owner, including null.
    /// </summary>
    private List<CogUnitController> _playerTwoUnitList = new List<CogUnitController>();
    private List<CogUnitController> _neutralUnitList = new List<CogUnitController>();

    /// <summary>
    /// Start overwrites both with components added to this GameObject and calls Setup on each
    /// before any loading begins.
    /// </summary>
    public CogCombatPlayerController playerOne;
    public CogCombatPlayerController playerTwo;
    /// <summary>
    /// Points at playerOne or playerTwo. In online games StartNewGame picks it from CurrentPlayer,
    /// and tutorials force playerOne; other offline games do not assign it there.
    /// </summary>
    public CogCombatPlayerController LocalPlayer;
    /// <summary>
    /// Created in Awake, so it exists before Start adds the players.
    /// </summary>
    public CogGamePhaseController gamePhase;

    /// <summary>
    /// The current card and unit selections, kept by SelectCard/DeselectCard and by
    /// SelectUnit/DeselectUnit.
    /// </summary>
    public CogCombatCardBehavior selectedCard;
    public CogUnitController selectedUnit;

    /// <summary>
    /// Backing field for WinningPlayer; it is set when the game ends through essential-unit loss or
    /// a forfeit.
    /// </summary>
    private CogCombatPlayerController winningPlayer;

    private CogCheatManager cheatManager;

    /// <summary>
    /// Start resets this counter to 0. Mine creation in StartNewGame and SpawnUnit each take the
    /// current value and then advance it, so IDs follow creation order: three mines get 0, 1 and 2,
    /// and the next spawned unit gets 3.
    /// </summary>
    private int _nextUnitInstanceID = 0;
    /// <summary>
    /// This class never advances the two condition counters itself; other code reads and sets them
    /// through the properties below. The maintained counter starts at 65535 while the plain one
    /// starts at 0.
    /// </summary>
    private int _nextConditionInstanceID = 0;
    private int _nextMaintainedConditionInstanceID = 65535;

    public int NextUnitInstanceID
    {
        get { return _nextUnitInstanceID; }
        set { _nextUnitInstanceID = value; }
    }
    public int NextConditionInstanceID
    {
        get { return _nextConditionInstanceID; }
        set { _nextConditionInstanceID = value; }
    }
    public int NextMaintainedConditionInstanceID
    {
        get { return _nextMaintainedConditionInstanceID; }
        set { _nextMaintainedConditionInstanceID = value; }
    }
    /// <summary>
    /// Hold a list of decks to be serialized after the GameLogicController is created
    /// </summary>
    protected List<CogCombatDeckController> decks = new List<CogCombatDeckController>();

    /// <summary>
    /// Runs before Start on this object. It registers the singleton, makes sure the Persistence
    /// object exists, and creates an unseeded Random that SeedRandom replaces in online games. The
    /// new-game listener added here is removed in OnDestroy.
    /// </summary>
    protected override void Awake()
    {
        instance = this;
        CheckForPersistence();
        _gameLogicRandom = new System.Random();    
        gamePhase = gameObject.AddComponent<CogGamePhaseController>();
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNewGameRequested", OnNewGameRequested);
    }

    /// <summary>
    /// Resets the unit ID counter, builds both players, registers the content listeners that the
    /// loading coroutine depends on, then starts either a fresh game or a load, depending on
    /// CogGameManager.NewGame.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        _nextUnitInstanceID = 0;

        //Create all the players
        playerOne = gameObject.AddComponent<CogCombatPlayerController>();
        playerTwo = gameObject.AddComponent<CogCombatPlayerController>();
        playerOne.Setup();
        playerTwo.Setup();

        // These listeners must be in place before StartNewGame runs. Its polling loops end only
        // when cogContentFetched clears _fetchingContent, and fetch errors are reported through
        // cogNetworkNotifyContentReceived.
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogContentFetched", OnContentFetched);

        if (CogGameManager.Instance.NewGame)
        {
            StartCoroutine(StartNewGame());
        }
        else
        {
            StartCoroutine(LoadGame());
        }
    }

    /// <summary>
    /// The modal and its two labels are created together in ShowLoadingGameModal; CloseLoadingModal
    /// and the fetch-error path null only the modal field.
    /// </summary>
    private GameObject _loadingModal = null;
    private CogTextMesh _loadingModalMessageText;
    private CogTextMesh _loadingModalProgressText;
    /// <summary>
    /// Game-logic random source used by RandomRange. It is kept apart from UnityEngine.Random so
    /// that SeedRandom decides its whole sequence.
    /// </summary>
    private System.Random _gameLogicRandom;
    
    /// <summary>
    /// Builds the modal only when none exists, so the initial flag matters only on the first call.
    /// True selects the LoadingGameModal prefab and false selects LoadingIngameDisplay. Later calls
    /// while a modal is open change nothing.
    /// </summary>
    public void ShowLoadingGameModal(bool initial = false)
    {
        if (_loadingModal == null)
        {
            if (initial)
            {
                _loadingModal = Instantiate(CogAssetController.LoadResource("Gui/LoadingGameModal")) as GameObject;
            }
            else
            {
                _loadingModal = Instantiate(CogAssetController.LoadResource("Gui/LoadingIngameDisplay")) as GameObject;
            }
            
            // The prefab must contain a Background child holding MessageLabel and ProgressLabel.
            // FindChild returns null otherwise, and the GetComponent call that follows would
            // throw.
            Transform bgTransform = _loadingModal.transform.FindChild("Background");
            _loadingModalMessageText = bgTransform.FindChild("MessageLabel").GetComponent<CogTextMesh>();
            _loadingModalProgressText = bgTransform.FindChild("ProgressLabel").GetComponent<CogTextMesh>();
        }
    }

    /// <summary>
    /// Set before each FetchAndNotifyWhenComplete call and cleared only by OnContentFetched.
    /// StartNewGame polls it every 0.1 seconds, and OnContentReceived reports fetch errors only
    /// while this flag or the serialization controller's flag is set.
    /// </summary>
    bool _fetchingContent = false;

    /// <summary>
    /// Builds a new match step by step, waiting between stages so that each loading message is
    /// shown. It picks the map, seats the players and gets their decks, fetches hero data and its
    /// required cards, and loads hero and deck assets with progress. It then fetches the remaining
    /// deck content, pools animations, places mines, heroes, spawn points and shrines, applies
    /// scenario mines, units, health and resources, closes the modal, starts the first phase or
    /// waits, and finally launches any tutorial.
    /// </summary>
    public IEnumerator StartNewGame()
    {
        print("Starting new game...");
        // Loading stays true through every setup step below and is cleared only just before the
        // modal closes.
        CogGamePhaseController.Instance.Loading = true;
        ShowLoadingGameModal(true);
        Instance.ChangeLoadingModalMessage("loadingGame");
        // ChangeLoadingModalMessage already clears progress, but only when a modal exists; this
        // direct call relies on ShowLoadingGameModal having just built one.
        _loadingModalProgressText.Clear();

        #region "Determine which decks to use"
        CogCardInstance heroCardInstance = null;

        // The map is chosen in this order: an online game fetches it by MapId; otherwise the
        // scenario's map asset is loaded; otherwise the map stored on the game manager is used;
        // otherwise DefaultMap. Only the last branch logs an error when no map results.
        if (CogGameManager.Instance.OnlineGame)
        {
            Debug.Log("Loading map " + CogGameManager.Instance.MapId);
            List<long> mapIds = new List<long>();
            mapIds.Add(CogGameManager.Instance.MapId);

            // The flag goes up before the fetch call, so a completion notification raised during
            // that call clears it and is not overwritten afterwards. The loop then waits in
            // 0.1-second steps until the flag drops.
            _fetchingContent = true;
            CogDataManager.FetchAndNotifyWhenComplete(this, mapIds);
            while (_fetchingContent)
            {
                yield return new WaitForSeconds(.1f);
            }

            CogMapController.Instance.MapData = CogDataManager.GetMapData(CogGameManager.Instance.MapId);
        }
        else if(CogGameManager.Instance.ScenarioToLoad != null)
        {
            CogMapController.Instance.MapData = Resources.Load(CogGameManager.Instance.ScenarioToLoad.Map,typeof(CogMapData)) as CogMapData;
        }
        else
        {
            if (CogGameManager.Instance.MapData != null)
            {
                CogMapController.Instance.MapData = CogGameManager.Instance.MapData;
            }
            else
            {
                CogMapController.Instance.MapData = Resources.Load(DefaultMap, typeof(CogMapData)) as CogMapData;
            }
            if (CogMapController.Instance.MapData == null)
            {
                Debug.LogError("[ERROR] Invalid Map set on the CogCombatController component found on the GameController entity: " + DefaultMap);
            }
        }

        List<CogCardInstance> deck1 = null;
        List<CogCardInstance> deck2 = null;

        // Online games reseed the shared random from the game ID with turn 1, so both clients
        // start from the same sequence.
        if (CogGameManager.Instance.OnlineGame)
        {
            SeedRandom(CogGameManager.Instance.GameId, 1);
            // CurrentPlayer decides seating: either the local user is playerOne and the opponent
            // playerTwo, or the reverse. Only the local user's deck is assigned here, plus the
            // bot's deck as deck2 when the local user is playerOne in a bot game.
            if (CogGameManager.Instance.CurrentPlayer)
            {
                LocalPlayer = playerOne;
                playerOne.UserId = CogPlayerController.Instance.Player.UserId;
                playerTwo.UserId = CogGameManager.Instance.OpponentUserId;
                CogCombatGuiController.Instance.SetPlayers(
                    CogPlayerController.Instance.Player.Username,
                    CogGameManager.Instance.OpponentName,
                    CogPlayerController.Instance.Player.UserId,
                    CogGameManager.Instance.OpponentUserId);
                deck1 = CogGameManager.Instance.LocalPlayerDeck;
                if (CogGameManager.Instance.BotGame)
                {
                    deck2 = CogGameManager.Instance.BotPlayerDeck;
                }
            }
            else
            {
                LocalPlayer = playerTwo;
                playerTwo.UserId = CogPlayerController.Instance.Player.UserId;
                playerOne.UserId = CogGameManager.Instance.OpponentUserId;
                CogCombatGuiController.Instance.SetPlayers(
                    CogGameManager.Instance.OpponentName,
                    CogPlayerController.Instance.Player.Username,
                    CogGameManager.Instance.OpponentUserId,
                    CogPlayerController.Instance.Player.UserId);
                deck2 = CogGameManager.Instance.LocalPlayerDeck;
            }

            Debug.Log("Player 1 user id is " + playerOne.UserId + ". Player 2 user id is " + playerTwo.UserId);
        }
        else
        {
            // Offline games take both test decks from the game manager, and the local player is
            // not chosen here.
            Debug.Log("Loading Test Decks");
            deck1 = CogGameManager.Instance.GetTestDeck_P1();
            deck2 = CogGameManager.Instance.GetTestDeck_P2();
        }

        //Set up for tutorial
        if (CogGameManager.Instance.TutorialGame)
        {
            // Tutorials always seat the local user as playerOne, overriding the online seating
            // above.
            LocalPlayer = playerOne;
        }

        #endregion

        //Load game data for Heroes
        ChangeLoadingModalMessage("loadingHeroes");
        // Each short wait hands control back to Unity for a frame, so the new modal message can be
        // drawn before the next stage starts.
        yield return new WaitForSeconds(.1f);

        playerOne.HeroId = CogGameManager.Instance.GetHero_P1();
        playerTwo.HeroId = CogGameManager.Instance.GetHero_P2();
        CogAssetController.Instance.PreloadUnitPrefabs();

        // A network controller is added to this object when none exists yet, before any of the
        // data fetches below.
        if (CogNetwork.CogNetworkController.Instance == null)
        {
            gameObject.AddComponent<CogNetwork.CogNetworkController>();
        }

        // heroIdsNeeded holds only heroes with no cached unit data and drives a single fetch.
        // heroIds holds every valid hero and is scanned afterwards for required cards. Negative
        // hero IDs are left out of both lists.
        List<long> heroIdsNeeded = new List<long>();
        List<long> heroIds = new List<long>();
        if (CogGameManager.Instance.GetHero_P1() >= 0)
        {
            if (CogDataManager.GetUnitData(CogGameManager.Instance.GetHero_P1()) == null)
            {
                heroIdsNeeded.Add(CogGameManager.Instance.GetHero_P1());
            }
            heroIds.Add(CogGameManager.Instance.GetHero_P1());
        }
        if (CogGameManager.Instance.GetHero_P2() >= 0)
        {
            if (CogDataManager.GetUnitData(CogGameManager.Instance.GetHero_P2()) == null)
            {
                heroIdsNeeded.Add(CogGameManager.Instance.GetHero_P2());
            }
            heroIds.Add(CogGameManager.Instance.GetHero_P2());
        }
        if (heroIdsNeeded.Count > 0)
        {
            _fetchingContent = true;
            CogDataManager.FetchAndNotifyWhenComplete(this, heroIdsNeeded);
            while (_fetchingContent)
            {
                yield return new WaitForSeconds(.1f);
            }
        }
        // heroIds does not change inside this loop, so each pass asks AddRequiredCardIdsFromDeck
        // again for whatever is still missing and fetches it. The loop ends on the first pass that
        // reports nothing, and is skipped entirely when no hero is valid.
        while (heroIds.Count > 0)
        {
            List<KeyAndRevision> additionalCardsToFetch = new List<KeyAndRevision>();
            CogDataUtil.AddRequiredCardIdsFromDeck(heroIds, additionalCardsToFetch);

            if (additionalCardsToFetch.Count > 0)
            {
                Debug.Log("Fetching additional content (" + additionalCardsToFetch.Count + " items)");
                _fetchingContent = true;
                CogDataManager.FetchAndNotifyWhenComplete(this, additionalCardsToFetch);
                while (_fetchingContent)
                {
                    yield return new WaitForSeconds(.1f);
                }
            }
            else
            {
                break;
            }
        }  

        // The registered count is kept as the progress denominator while AssetsBeingLoaded counts
        // down. For example, 20 registered with 5 still loading shows 75%. The wait ends only when
        // the asset controller's overall count reaches zero.
        int assetsBeingLoaded = CogGameManager.Instance.GetHero_P1() >= 0 ? CogAssetController.Instance.RegisterAssetsForUnit(CogGameManager.Instance.GetHero_P1()) : 0;
        if (CogGameManager.Instance.GetHero_P2() >= 0)
        {
            assetsBeingLoaded += CogAssetController.Instance.RegisterAssetsForUnit(CogGameManager.Instance.GetHero_P2());
        }
        while (CogAssetController.Instance.AssetsBeingLoaded > 0)
        {
            UpdateLoadingModalProgress(assetsBeingLoaded);
            yield return new WaitForSeconds(.1f);
        }

        yield return new WaitForSeconds(.1f);

        // Player one's cards load first, so this batch reads as the local user's cards only when
        // the local user is playerOne; the second batch below uses the opposite test.
        Instance.ChangeLoadingModalMessage(Instance.LocalPlayer == Instance.playerOne ? "loadingYourCards" : "loadingOpponentCards");

        //Assign decks to players
        assetsBeingLoaded = playerOne.deckController.AssignDeck(deck1);
        // AssignDeck returns its own asset count, and scenario units for the same side add theirs,
        // so one progress bar covers both.
        if (CogGameManager.Instance.ScenarioToLoad != null)
        {
            foreach (var u in CogGameManager.Instance.ScenarioToLoad.player1.units)
            {
                assetsBeingLoaded += CogAssetController.Instance.RegisterAssetsForUnit(u.DBId);
            }
        }
        while (CogAssetController.Instance.AssetsBeingLoaded > 0)
        {
            UpdateLoadingModalProgress(assetsBeingLoaded);
            yield return new WaitForSeconds(.1f);
        }
        // Cleared so that the finished percentage does not stay under the next message.
        _loadingModalProgressText.Clear();

        yield return new WaitForSeconds(.1f);

        Instance.ChangeLoadingModalMessage(Instance.LocalPlayer != Instance.playerOne ? "loadingYourCards" : "loadingOpponentCards");

        assetsBeingLoaded = playerTwo.deckController.AssignDeck(deck2);
        if (CogGameManager.Instance.ScenarioToLoad != null)
        {
            foreach (var u in CogGameManager.Instance.ScenarioToLoad.player2.units)
            {
                assetsBeingLoaded += CogAssetController.Instance.RegisterAssetsForUnit(u.DBId);
            }
        }
        while (CogAssetController.Instance.AssetsBeingLoaded > 0)
        {
            UpdateLoadingModalProgress(assetsBeingLoaded);
            yield return new WaitForSeconds(.1f);
        }
        _loadingModalProgressText.Clear();

        yield return new WaitForSeconds(.1f);

        // Both decks are scanned again after every fetch, and the loop stops only on a pass that
        // reports nothing more to fetch. A pass with nothing missing ends it at once.
        bool needToFetchAdditionalContent = true;
        while (needToFetchAdditionalContent)
        {
            List<KeyAndRevision> additionalCardsToFetch = new List<KeyAndRevision>();
            CogDataUtil.AddRequiredCardIdsFromDeck(playerOne.deckController.Deck, additionalCardsToFetch);
            CogDataUtil.AddRequiredCardIdsFromDeck(playerTwo.deckController.Deck, additionalCardsToFetch);

            if (additionalCardsToFetch.Count > 0)
            {
                Debug.Log("Fetching " + additionalCardsToFetch.Count + " additional pieces of content");
                _fetchingContent = true;
                CogDataManager.FetchAndNotifyWhenComplete(this, additionalCardsToFetch);
                while (_fetchingContent)
                {
                    yield return new WaitForSeconds(.1f);
                }
            }
            else
            {
                needToFetchAdditionalContent = false;
            }
        }

        yield return new WaitForSeconds(.1f);
        ChangeLoadingModalMessage("loadingAnimations");

        // Animations are pooled from player one's deck only, with 7 passed through as the count
        // argument.
        assetsBeingLoaded = CogAssetController.Instance.CreatePooledUnitAnimationsBasedOnDeck(playerOne.deckController.Deck, 7);
        while (CogAssetController.Instance.AssetsBeingLoaded > 0)
        {
            UpdateLoadingModalProgress(assetsBeingLoaded);
            yield return new WaitForSeconds(.1f);
        }
        _loadingModalProgressText.Clear();

        #region "Initialize Map and essential objects"
        yield return new WaitForSeconds(.1f);
        ChangeLoadingModalMessage("loadingInit");

        // Mark locations for independent mines. It is safe to place these in tile boxes
        if (CogMapController.Instance.MapData != null)
        {
            // Mines take unit instance IDs before any hero or shrine is spawned, so they get the
            // lowest IDs in MineLocations order.
            foreach (CogMapData.LocationData mineLocation in CogMapController.Instance.MapData.MineLocations)
            {
                CogMapController.Instance.CreateMineAtLocation(mineLocation.location, _nextUnitInstanceID++);
            }
        }

        // Scenario factions apply only outside bot games, and they are set before the players'
        // StartGame calls below.
        if (CogGameManager.Instance.ScenarioToLoad != null && !CogGameManager.Instance.BotGame)
        {
            playerOne.Faction = CogGameManager.Instance.ScenarioToLoad.player1.Faction;
            playerTwo.Faction = CogGameManager.Instance.ScenarioToLoad.player2.Faction;
        }

        //Spawn heroes, shrines, and create tile boxes for spawning locations
        playerOne.StartGame(CogGameManager.Instance.GetHero_P1());
        playerTwo.StartGame(CogGameManager.Instance.GetHero_P2());

        CogMapController.Instance.InitiateSpawnPoints();

        #endregion

        #region "Determine Shrine Info from Data"
        ChangeLoadingModalMessage("loadingShrines");

        #region "Fetch shrine info (for older games that were started before shrine data was saved on the activity"
        // Tutorials skip this block. Otherwise each player's shrine whose unit data is not cached
        // is requested.
        if (!CogGameManager.Instance.TutorialGame)
        {
            List<long> shrineIds = new List<long>();

            // The cast to CogHeroData relies on StartGame above having given each player a hero
            // whose data is hero data.
            if (CogDataManager.GetUnitData(((CogHeroData)playerOne.hero.UnitData).ShrineId) == null)
            {
                shrineIds.Add(((CogHeroData)playerOne.hero.UnitData).ShrineId);
            }
            if (CogDataManager.GetUnitData(((CogHeroData)playerTwo.hero.UnitData).ShrineId) == null)
            {
                shrineIds.Add(((CogHeroData)playerTwo.hero.UnitData).ShrineId);
            }
            if (shrineIds.Count > 0)
            {
                if (CogNetwork.CogNetworkController.Instance != null)
                {
                    // This path calls Fetch without the completion flag, so it polls the data
                    // cache directly until both shrines resolve; the loop has no timeout.
                    CogDataManager.Fetch(shrineIds);
                    while (true)
                    {
                        var p1Shrine = CogDataManager.GetUnitData(((CogHeroData)playerOne.hero.UnitData).ShrineId);
                        var p2Shrine = CogDataManager.GetUnitData(((CogHeroData)playerTwo.hero.UnitData).ShrineId);
                        if (p1Shrine != null && p2Shrine != null) { break; }
                        yield return new WaitForSeconds(.1f);
                    }
                }
                else  //We will only be here if this is from the Unity Editor in development setting up the shrines for testing purposes
                {
                    // Without a network controller, the two named shrines are read from local
                    // asset files instead.
                    CogDataManager.GetUnitDataFromAssetFile("shrine_embercult");
                    CogDataManager.GetUnitDataFromAssetFile("shrine_stonehold");
                }
            }

        }
        #endregion

        CogMapController.Instance.InitiateShrines();
        #endregion

        yield return new WaitForSeconds(.1f);

        // Mines already exist from the map data. This step only changes their built and upgraded
        // state to match the scenario, outside bot games.
        if (CogGameManager.Instance.ScenarioToLoad != null && !CogGameManager.Instance.BotGame)
        {
            SetMinesForScenario(CogGameManager.Instance.ScenarioToLoad.player1, playerOne);
            SetMinesForScenario(CogGameManager.Instance.ScenarioToLoad.player2, playerTwo);
        }
        ChangeLoadingModalMessage("loadingPlaceSoliders");

        #region "Create Army and Load Animations"

        yield return new WaitForSeconds(.1f);
        // Restores chat history when the game manager carries an activity that has a transcript.
        if(CogGameManager.Instance.Activity != null && CogGameManager.Instance.Activity.chatTranscript != null)
        {
            CogCombatGuiController.Instance.ChatController.PopulateMessagesForGameState(CogGameManager.Instance.Activity.chatTranscript);
        }

        if (CogGameManager.Instance.ScenarioToLoad != null)
        {
            foreach (CogScenario.ScenarioUnit u in CogGameManager.Instance.ScenarioToLoad.player1.units)
            {
                // Heroes appear in the scenario unit lists too, but StartGame has already spawned
                // them, so they are skipped here and only moved to their scenario tile further
                // down.
                if (u.DBId != CogGameManager.Instance.GetHero_P1())
                {
                    // Passing a null unit makes SpawnUnit create the object from card data. The
                    // scenario level is turned into the experience it needs through CogUtil, and
                    // ScenarioSetup suppresses the deployment-only effects.
                    SpawnUnit(playerOne, null, u.DBId, new Vector2(u.col, u.row),
                            CogConstants.SpawnType.ScenarioSetup, CogUtil.GetExpNeededForLevel(u.Level), u.Level);
                }
            }
            foreach (CogScenario.ScenarioUnit u in CogGameManager.Instance.ScenarioToLoad.player2.units)
            {
                // Null entries in player two's scenario list are passed over without spawning
                // anything.
                if (u == null)
                {

                }
                else if (u.DBId != CogGameManager.Instance.GetHero_P2())
                {
                    SpawnUnit(playerTwo, null, u.DBId, new Vector2(u.col, u.row),
                            CogConstants.SpawnType.ScenarioSetup, CogUtil.GetExpNeededForLevel(u.Level), u.Level);
                }
            }

            // Heroes are placed from the scenario only outside bot games and only for a side whose
            // UseHero is set.
            if (!CogGameManager.Instance.BotGame)
            {
                if (CogGameManager.Instance.ScenarioToLoad.player1.UseHero)
                {
                    var hero = CogGameManager.Instance.ScenarioToLoad.player1.Hero;
                    playerOne.hero.SetTile(new Vector2(hero.col, hero.row));
                }
                if (CogGameManager.Instance.ScenarioToLoad.player2.UseHero)
                {
                    var hero = CogGameManager.Instance.ScenarioToLoad.player2.Hero;
                    playerTwo.hero.SetTile(new Vector2(hero.col, hero.row));
                }
            }
        }
        #endregion

        #region "Sync health and resources with scenario"
        yield return new WaitForSeconds(.1f);

        // Health and resources are synced only after all scenario units exist, because
        // SyncUnitHealth finds units by data ID and tile.
        if (CogGameManager.Instance.ScenarioToLoad != null)
        {
            SyncShrineHealth(playerOne, CogGameManager.Instance.ScenarioToLoad.player1);
            SyncShrineHealth(playerTwo, CogGameManager.Instance.ScenarioToLoad.player2);

            SyncUnitHealth(playerOne, CogGameManager.Instance.ScenarioToLoad.player1);
            SyncUnitHealth(playerTwo, CogGameManager.Instance.ScenarioToLoad.player2);

            SyncHeroResources(playerOne, CogGameManager.Instance.ScenarioToLoad.player1);
            SyncHeroResources(playerTwo, CogGameManager.Instance.ScenarioToLoad.player2);
        }
        #endregion

        yield return new WaitForSeconds(.1f);

        // Loading is cleared before the modal closes and before any phase starts.
        CogGamePhaseController.Instance.Loading = false;
        CloseLoadingModal();
        yield return new WaitForSeconds(.1f);

        #region "Start Game"
        // The first phase starts now unless the scenario's tutorial sets DelayPhaseStart.
        if (CogGameManager.Instance.ScenarioToLoad == null || CogGameManager.Instance.ScenarioToLoad.tutorial == null || !CogGameManager.Instance.ScenarioToLoad.tutorial.DelayPhaseStart)
        {
            // Offline games, and the online client whose turn it is, start the phase. The other
            // online client calls StartNextTurn(true) and shows the waiting modal instead.
            if (!CogGameManager.Instance.OnlineGame || CogGameManager.Instance.CurrentPlayer)
            {
                CogGamePhaseController.Instance.StartNextPhase();
            }
            else
            {
                CogGamePhaseController.Instance.StartNextTurn(true);
                CogCombatGuiController.Instance.ShowWaitingModal();
            }
        }
        #endregion

        //Start other game modules like tutorial, retry mode
        yield return new WaitForSeconds(0.2f);
        // The tutorial is instantiated as a copy of the scenario's tutorial and given the
        // scenario's tutorial number before setup and start, so the scenario's own object is not
        // changed.
        if (CogGameManager.Instance.ScenarioToLoad != null && CogGameManager.Instance.ScenarioToLoad.tutorial != null)
        {
            CogScenario.Tutorial tut = Instantiate(CogGameManager.Instance.ScenarioToLoad.tutorial) as CogScenario.Tutorial;
            tut.TutorialNumber = CogGameManager.Instance.ScenarioToLoad.TutorialNumber;
            tut.SetupTutorial();
            tut.StartTutorial();
        }

        // ScenarioToLoad is cleared last, so every step above can read it and a later game does
        // not reuse it.
        if (CogGameManager.Instance.ScenarioToLoad != null)
        {
            CogGameManager.Instance.ScenarioToLoad = null;
        }
    }

    /// <summary>
    /// Adds the scenario's filled count of the hero's main faction resource, then checks the
    /// threshold of 10. For example, 12 filled gives a total of 12: listeners hear
    /// cogHeroTranscend, 10 is spent through UseResources, the hero enters the transcended state,
    /// and cogHeroTranscended follows. Nothing happens when the scenario has no hero or none was
    /// spawned.
    /// </summary>
    private void SyncHeroResources(CogCombatPlayerController player, CogScenario.ScenarioPlayer scenarioPlayer)
    {
        if (scenarioPlayer.UseHero && player.hero != null)
        {
            var filled = scenarioPlayer.Hero.ResourcesFilled;
            var resource = CogUtil.GetMainResourceType(player.hero.UnitData.Faction);
            player.hero.AddResources(resource, filled);
            if (player.hero.GetTotalResourceCount() >= 10)
            {
                CogNotificationController.Instance.SendNotification("cogHeroTranscend", "unit", player.hero);
                player.hero.UseResources(10);
                player.hero.SetToTranscendedState();
                CogNotificationController.Instance.SendNotification("cogHeroTranscended", "unit", player.hero);
            }
        }
    }

    /// <summary>
    /// Only scenario units below 100 percent are changed. Each one is matched to a spawned friendly
    /// unit by data ID and tile, and when several match, the last in FriendlyUnitList is used. Hit
    /// points are the maximum times the percentage, truncated: a maximum of 15 at 50% becomes 7.
    /// </summary>
    private void SyncUnitHealth(CogCombatPlayerController player, CogScenario.ScenarioPlayer scenarioPlayer)
    {
        foreach (var pUnit in scenarioPlayer.units)
        {
            if (pUnit.HealthPercent < 100)
            {
                CogUnitController ucc = null;
                foreach (CogUnitController unit in player.FriendlyUnitList)
                {

                    if (unit.UnitData.id == pUnit.DBId && unit.GetTile() == new Vector2(pUnit.col, pUnit.row))
                    {
                        ucc = unit;
                    }
                }
                // Every scenario unit below 100 percent needs a matching spawned unit by this
                // point, or ucc is still null here.
                ucc.SetCurrentHitPoints((int)(ucc.GetAttribute(CogConstants.UnitAttribute.MaximumHitPoints) * (pUnit.HealthPercent / 100f)));
            }
        }
        // The hero is written whenever UseHero is set, so a hero at 100 percent is set back to its
        // full maximum.
        if (scenarioPlayer.UseHero && player.hero != null)
        {
            player.hero.SetCurrentHitPoints((int)(player.hero.GetAttribute(CogConstants.UnitAttribute.MaximumHitPoints) * (scenarioPlayer.Hero.HealthPercent / 100f)));
        }
    }
    /// <summary>
    /// Index 0 takes Shrine1Health and every later index takes Shrine2Health. For example, a shrine
    /// with 200 maximum hit points at 30 percent gets 60. SetModelBasedOnHealth runs after each
    /// change so the model matches the new value.
    /// </summary>
    private void SyncShrineHealth(CogCombatPlayerController player, CogScenario.ScenarioPlayer scenarioPlayer)
    {
        for (int i = 0; i < player.shrines.Count; i++)
        {
            int healthPercentage = 100;
            if (i == 0)
            {
                healthPercentage = scenarioPlayer.Shrine1Health;
            }
            else
            {
                healthPercentage = scenarioPlayer.Shrine2Health;
            }
            player.shrines[i].SetCurrentHitPoints((int)(player.shrines[i].GetAttribute(CogConstants.UnitAttribute.MaximumHitPoints) * (healthPercentage / 100f)));
            player.shrines[i].SetModelBasedOnHealth();
        }
    }

    /// <summary>
    /// Matches scenario mines to map mines by tile. A mine built on the map but not in the scenario
    /// is destroyed, and the reverse case is built for owner with the scenario's resource type. The
    /// upgrade check runs after that, so a mine built in this same pass can also be upgraded.
    /// </summary>
    private void SetMinesForScenario(CogScenario.ScenarioPlayer player, CogCombatPlayerController owner)
    {
        foreach (var m in player.mines)
        {
            foreach (var mine in CogMapController.Instance.mines)
            {
                if (m.location == mine.GetTile())
                {
                    if (mine.Built && !m.built)
                    {
                        mine.DestroyMine();
                    }
                    else if (m.built && !mine.Built)
                    {
                        mine.BuildMine(owner, m.resourceType);
                    }
                    if (mine.Built && m.upgraded && !mine.Upgraded)
                    {
                        mine.UpgradeMine();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counterpart of StartNewGame for an existing game. It only opens the initial modal, preloads
    /// unit prefabs and, after one short wait, sets LoadRequested on the game manager; the modal is
    /// left open.
    /// </summary>
    public IEnumerator LoadGame()
    {
        ShowLoadingGameModal(true);
        ChangeLoadingModalMessage("loadingHeroes");
        _loadingModalProgressText.Clear();
        //For the need to pre-load resources for faster game-loading, instantiate all the assets for the units available for this game.
        CogAssetController.Instance.PreloadUnitPrefabs();

        yield return new WaitForSeconds(.1f);

        CogGameManager.Instance.LoadRequested = true;
    }

    /// <summary>
    /// Does nothing when no modal exists, so calls after CloseLoadingModal have no effect. The key
    /// is looked up in the Game language file, and each new message also resets the progress label.
    /// </summary>
    public void ChangeLoadingModalMessage(string keyForMessage)
    {
        if (_loadingModal != null)
        {
            _loadingModalMessageText.SetText(keyForMessage, LocalizationSettings.LanguageFiles.Game);
            _loadingModalProgressText.Clear();
        }
    }
    /// <summary>
    /// Percent done is 100 minus the share still loading, in integer math. With 40 total and 10
    /// still loading that is 100 - 25 = 75; with 3 total and 1 left it is 100 - 33 = 67. A zero or
    /// negative total shows 0%.
    /// </summary>
    public void UpdateLoadingModalProgress(int totalAssetsBeingLoaded)
    {
        int percentComplete = 0;

        if(totalAssetsBeingLoaded > 0)
        {
            // If more assets are loading than the given total, the raw value goes negative and is
            // clamped to 0.
            percentComplete = Math.Max(100 - CogAssetController.Instance.AssetsBeingLoaded * 100 / totalAssetsBeingLoaded, 0);
        }
        _loadingModalProgressText.SetPreParsedText( percentComplete + "%");
    }



    /// <summary>
    /// Unity destroys the object at the end of the frame. Nulling the field right away lets the
    /// next ShowLoadingGameModal build a fresh modal.
    /// </summary>
    public void CloseLoadingModal()
    {
        Destroy(_loadingModal);
        _loadingModal = null;
    }

    /// <summary>
    /// A new-game request destroys every tracked unit through ResetUnits.
    /// </summary>
    private void OnNewGameRequested(Dictionary<string, object> notificationData)
    {
        ResetUnits();
    }
    
    //--------
    // Content has been received, focus only on things tracked by this class here
    //--------
    private void OnContentReceived(Dictionary<string, object> notificationData)
    {
        // Reacts only while a fetch started here or by the serialization controller is pending.
        // When both failed IDs and failed names are present, the first failed name is shown,
        // because it is checked second and overwrites the ID.
        if (_fetchingContent || CogCombatSerializationController.Instance.FetchingContent)
        {
            string contentName = null;
            if(notificationData.ContainsKey("failedContentIds") && ((List<long>)notificationData["failedContentIds"]).Count > 0)
            {
                contentName = ((List<long>)notificationData["failedContentIds"])[0].ToString();
            }
            if (notificationData.ContainsKey("failedContentNames") && ((List<string>)notificationData["failedContentNames"]).Count > 0)
            {
                contentName = ((List<string>)notificationData["failedContentNames"])[0];
            }
            if (contentName != null)
            {
                // The dialog's OK button sends the user to the current-games menu through
                // OnFailedContentOk, and the loading modal is destroyed at once.
                GameObject window = CogWindowController.Instance.DisplayOKDialog("Error", "An error occurred while fetching content for your game. Could not retrieve " + contentName, "Exit", false, true);
                window.transform.FindChild("DialogBox").FindChild("OKButton").GetComponent<CogButton>().ButtonPressedEvent += OnFailedContentOk;
                Destroy(_loadingModal);
                _loadingModal = null;
            }
        }
    }
    
    private void OnFailedContentOk(CogButton source)
    {
        CogWindowController.GoToMenuPage(CogWindowController.Menus.CurrentGames);
    }

    #region "Methods used to manipulate game objects based on game activity"
    /// <summary>
    /// Routes the unit to the list for its ControllingPlayer. A unit already in that list is logged
    /// and not added twice. Unlike the other overload, this one does not set the tile, owner or
    /// parent.
    /// </summary>
    public void AddUnit(CogUnitController unit)
    {
        List<CogUnitController> unitList = GetUnitList(unit.ControllingPlayer);

        if (!unitList.Contains(unit))
        {
            unitList.Add(unit);
        }
        else
        {
            Debug.LogWarning("Attempting to add unit to unit list but it already exists in unit list");
        }
    }

    /// <summary>
    /// SpawnUnit uses this overload. Besides list membership, it places the unit on the tile,
    /// records player as its owner and parents it under this object's Units child; FindChild
    /// returns null when that child is missing, which leaves the unit at the scene root.
    /// </summary>
    public void AddUnit(Vector2 location, CogUnitController unit, CogCombatPlayerController player)
    {
        List<CogUnitController> unitList = GetUnitList(player);

        if (!unitList.Contains(unit))
        {
            unitList.Add(unit);
        }
        else
        {
            Debug.LogWarning("Attempting to add unit to unit list but it already exists in unit list");
        }

        unit.SetTile(location);
        unit.OwningPlayer = player;

        unit.transform.parent = transform.FindChild("Units");
    }

    /// <summary>
    /// Removes the unit from all three lists, so callers do not need to know which list holds it;
    /// an absent unit is simply not found.
    /// </summary>
    public void RemoveUnit(CogUnitController unit)
    {
        _playerOneUnitList.Remove(unit);
        _playerTwoUnitList.Remove(unit);
        _neutralUnitList.Remove(unit);
    }

    /// <summary>
    /// Unity defers Destroy to the end of the frame, so the loops can walk each list before it is
    /// cleared. Clearing afterwards leaves no reference to a destroyed unit.
    /// </summary>
    public void ResetUnits()
    {
        foreach (CogUnitController unit in _playerOneUnitList)
        {
            Destroy(unit.gameObject);
        }
        foreach (CogUnitController unit in _playerTwoUnitList)
        {
            Destroy(unit.gameObject);
        }
        foreach (CogUnitController unit in _neutralUnitList)
        {
            Destroy(unit.gameObject);
        }

        _playerOneUnitList.Clear();
        _playerTwoUnitList.Clear();
        _neutralUnitList.Clear();
    }
    #endregion

    /// <summary>
    /// Gets the friendly units for a given player
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    public List<CogUnitController> GetFriendlyUnitsOfPlayer(CogCombatPlayerController player)
    {
        // The result is the live list from GetUnitList, not a copy, so any change the caller makes
        // alters the tracked units; a null player gets the neutral list.
        List<CogUnitController> returnList = new List<CogUnitController>();

        returnList = GetUnitList(player);
        
        return returnList;
    }

    /// <summary>
    /// Gets the enemy units for a given player
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    public List<CogUnitController> GetEnemyUnitsOfPlayer(CogCombatPlayerController player)
    {
        // Returns player two's live list for playerOne and player one's live list for any other
        // argument, including playerTwo and null.
        List<CogUnitController> returnList = new List<CogUnitController>();
        if (player == playerOne)
        {
            returnList = _playerTwoUnitList;
        }
        else
        {
            returnList = _playerOneUnitList;
        }

        return returnList;
    }

    /// <summary>
    /// Determines if a passed in player should express their units using the alt visuals.  This should occur when in same faction scenarios.
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    public bool ShouldPlayerUseAltVisuals(CogCombatPlayerController player)
    {
        // Applies only when both factions match. Online, every player except the local one gets
        // the alternate visuals; offline, every player except playerOne does. For example, offline
        // with matching factions, playerTwo returns true and playerOne returns false.
        if (ArePlayersSameFaction())
        {
            if((CogGameManager.Instance.OnlineGame && Instance.LocalPlayer != player) ||
                (!CogGameManager.Instance.OnlineGame && player != Instance.playerOne))
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Determines if the players on the board are on the same faction
    /// </summary>
    /// <returns></returns>
    public bool ArePlayersSameFaction()
    {
        return playerOne.Faction == playerTwo.Faction;
    }

    /// <summary>
    /// Gets ref to CogCombatPlayerController object based on passed in player number (1 or 2)
    /// </summary>
    /// <param name="playerNumber"></param>
    /// <returns></returns>
    public CogCombatPlayerController GetPlayer(int playerNumber)
    {
        // Any number other than 1 or 2 returns null.
        if (playerNumber == 1)
        {
            return playerOne;
        }
        if (playerNumber == 2)
        {
            return playerTwo;
        }
        return null;
    }

    /// <summary>
    /// Get a list of units associated with the player number
    /// 1 = player one unit list
    /// 2 = player two unit list
    /// </summary>
    /// <param name="playerNumber"></param>
    /// <returns></returns>
    public List<CogUnitController> GetPlayerUnitList(int playerNumber)
    {
        // Returns the live list, not a copy; numbers other than 1 and 2 return null.
        if (playerNumber == 1)
        {
            return _playerOneUnitList;
        }
        if (playerNumber == 2)
        {
            return _playerTwoUnitList;
        }
        return null;        
    }

    /// <summary>
    /// Get the list of units of player one
    /// </summary>
    /// <returns></returns>
    public List<CogUnitController> GetPlayerOneUnitList()
    {
        return _playerOneUnitList;
    }

    /// <summary>
    /// Get the list of units of player two
    /// </summary>
    /// <returns></returns>
    public List<CogUnitController> GetPlayerTwoUnitList()
    {
        return _playerTwoUnitList;
    }

    /// <summary>
    /// Gets the unit list for neutral units, which so far is only mines
    /// </summary>
    /// <returns></returns>
    public List<CogUnitController> GetNeutralUnitList()
    {
        return _neutralUnitList;
    }

    /// <summary>
    /// Gets ref of unit list associated with a player (or neutral)
    /// If null pass is sent, neutral list is returned
    /// </summary>
    /// <param name="player"></param>
    /// <returns>List<CogUnitController></returns>
    private List<CogUnitController> GetUnitList(CogCombatPlayerController player)
    {
        // Any player that is neither playerOne nor playerTwo, null included, falls through to the
        // neutral list.
        List<CogUnitController> unitList;

        if (player == playerOne)
        {
            unitList = _playerOneUnitList;
        }
        else if (player == playerTwo)
        {
            unitList = _playerTwoUnitList;
        }
        else
        {
            unitList = _neutralUnitList;
        }

        return unitList;
    }

    /// <summary>
    /// Get all the units in the game. As the number of units grows, expect this to be expensive.
    /// </summary>
    /// <returns></returns>
    public List<CogUnitController> GetAllUnits()
    {
        // Builds a new list on each call, in the order player one, player two, neutral, so callers
        // can change it without touching the tracked lists.
        List<CogUnitController> units = new List<CogUnitController>();
        units.AddRange(_playerOneUnitList);
        units.AddRange(_playerTwoUnitList);
        units.AddRange(_neutralUnitList);
        return units;
    }

    /// <summary>
    /// Method called when a unit attacks another unit.
    /// </summary>
    /// <param name="attacker">Unit doing the attack</param>
    /// <param name="target">Unit taking the blow</param>
    public CogAttackInfo Attack(CogUnitController attacker, ICogTargetable target)
    {
        // A plain attack: no forced critical, not a retaliation, and counted as an action.
        return Attack(attacker, target, false);
    }

    /// <summary>
    /// Method called when a unit attacks another unit.
    /// </summary>
    /// <param name="attacker">Unit doing the attack</param>
    /// <param name="target">Unit taking the blow</param>
    public CogAttackInfo Attack(CogUnitController attacker, ICogTargetable target, bool forceCrit, bool isRetaliation = false, bool nonAction = false)
    {
        //Filter out attacks targeted on non-units - is that even possible?
        if (!(target is CogUnitController))
        {
            return null;
        }

        // Non-unit targets return null before any notification is sent. The same notificationData
        // dictionary goes to all four notifications: cogBeforeAttack fires before the attacker
        // computes the hit, and cogBeforeDamage before damage is applied. Only the two
        // after-notifications carry appliedDamage, because that entry is added after Defend.
        CogAttackInfo attackInfo = new CogAttackInfo();
        attackInfo.Attacker = attacker;
        attackInfo.Defender = target as CogUnitController;
        attackInfo.IsCrit = forceCrit;
        attackInfo.IsRetaliation = isRetaliation;
        attackInfo.IsNonAction = nonAction;
        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        notificationData.Add("attacker", attacker);
        notificationData.Add("target", target);
        notificationData.Add("attackInfo", attackInfo);
        CogNotificationController.Instance.SendNotification("cogBeforeAttack", notificationData);

        // The attacker's own Attack returns the attack info that is used from here on.
        attackInfo = attacker.Attack(attackInfo);

        CogNotificationController.Instance.SendNotification("cogBeforeDamage", notificationData);

        attackInfo.DamageHitEffect = attacker.UnitData.WeaponHitEffect;

        //Apply the damage of the attack to the target - returns actual damage applied.
        int appliedDamage = ((CogUnitController)target).Defend(attackInfo);
        notificationData.Add("appliedDamage", appliedDamage);
        
        CogNotificationController.Instance.SendNotification("cogAfterUnitGiveAttack", notificationData);
        CogNotificationController.Instance.SendNotification("cogAfterUnitReceiveAttack", notificationData);
        
        return attackInfo;

    }

    /// <summary>
    /// Forwards NoLocationVector as the secondary location when the caller has no second target.
    /// </summary>
    public void UseAbility(CogUnitController unit, string abilityID, Vector2 targetLocation)
    {
        UseAbility(unit, abilityID, targetLocation, CogConstants.NoLocationVector);
    }
    
    public void UseAbility(CogUnitController unit, string abilityID, Vector2 targetLocation, Vector2 secondaryTargetLocation)
    {
        CogActivatedAbility ability = null;
        // Uses the first activated ability on the unit whose CardID matches. When none matches, an
        // error is logged, including whether the unit is dead, and no ability is used.
        foreach(GameObject currentAbility in unit.CurrentAbilities)
        {
            CogActivatedAbility abilityController = currentAbility.GetComponent<CogActivatedAbility>();
            if(abilityController != null && abilityController.AbilityData.CardID == abilityID)
            {
                ability = abilityController;
                break;
            }
        }
        if(ability == null)
        {
            Debug.LogError("[ERROR] Ability '" + abilityID +" not found on unit " + unit.UnitInstanceId + " (" + unit.UnitData.CardID + ") is dead?" + unit.IsDead());
            return;
        }

        UseAbility(ability, targetLocation, secondaryTargetLocation);
    }

    public void UseAbility(CogCombatCardSpell spell, Vector2 targetLocation)
    {
        UseAbility(spell, targetLocation, CogConstants.NoLocationVector);
    }

    public void UseAbility(CogCombatCardSpell spell, Vector2 targetLocation, Vector2 secondaryTargetLocation)
    {
        CogActivatedAbility ability = spell.ability;
        UseAbility(ability, targetLocation, secondaryTargetLocation);
    }

    
    public void UseAbility(CogAbility ability, Vector2 targetLocation, Vector2 secondaryTargetLocation)
    {
        // fire off the spell
        CogActivatedAbility activeAbility = ability as CogActivatedAbility;
        // A null ability, or one that is not an activated ability, fails the cast; it is logged
        // and nothing fires.
        if (activeAbility != null)
        {
            activeAbility.UseAbility(targetLocation, secondaryTargetLocation);
        }
        else
        {
            Debug.Log("[ERROR] Attempting to activate a null ability or an ability that is not an activated ability.");
        }
    }

    /// <summary>
    /// Spawn a shrine for a given player
    /// </summary>
    /// <param name="player"></param>
    /// <param name="shrineData"></param>
    /// <param name="location"></param>
    /// <returns>Returns a CogUnitController for the shrine spawned.</returns>
    public CogUnitController SpawnShrine(CogCombatPlayerController player, CogUnitData shrineData, Vector2 location, CogConstants.SpawnType spawnType = CogConstants.SpawnType.Deployment, int unitInstanceID = -1)
    {
        // The shrine object is created first and given its instance ID, then SpawnUnit reuses it
        // instead of spawning another. With the default of -1, SpawnUnit reads that -1 back from
        // the controller and assigns the next ID from the counter.
        GameObject shrineObject = CogAssetController.Instance.Spawn(shrineData, false, true, player);
        CogUnitController shrineController = shrineObject.GetComponent<CogUnitController>();
        shrineController.UnitInstanceId = unitInstanceID;
        SpawnUnit(player, shrineController, shrineData.id, location, spawnType);
        return shrineController;        
    }
    
    
    /// <summary>
    /// Spawns a unit card from a deck of cards. Tile must be empty.
    /// </summary>
    /// <param name="player"></param>
    /// <param name="cardBehavior"></param>
    /// <param name="location"></param>
    /// <returns></returns>
    public CogUnitController SpawnUnit(CogCombatPlayerController player, CogUnitController unit, long unitDBId, Vector2 location, CogConstants.SpawnType spawnType = CogConstants.SpawnType.Deployment, int exp = 0, int level = 1)
    {
        // Uses the card instance already tracked by the player's deck for the unit's
        // CardInstanceId when there is one. Otherwise it builds a new in-play card instance with
        // the given experience and level, with card instance ID -1 when no unit is passed. The
        // unit's existing instance ID, or -1 for a new unit, is passed on.
        CogCardInstance cardInstance = null;
        if(unit != null && unit.CardInstanceId != -1 && player != null)
        {
            cardInstance = player.deckController.GetCardInstanceForCardInstanceId(unit.CardInstanceId);
        }
        if(cardInstance == null)
        {
            cardInstance = new CogCardInstance(unitDBId, unit != null ? unit.CardInstanceId : -1, CogCardInstance.CardState.InPlay, exp, level);
        } 
        int unitInstanceId = -1;
        if(unit != null)
        {
            unitInstanceId = unit.UnitInstanceId;
        }
        return SpawnUnit(player, unit, cardInstance, unitInstanceId, location, spawnType);
    }

    /// <summary>
    /// Spawns a unit card from a deck of cards. Tile must be empty.
    /// </summary>
    /// <param name="player"></param>
    /// <param name="cardBehavior"></param>
    /// <param name="location"></param>
    /// <returns></returns>
    public CogUnitController SpawnUnit(CogCombatPlayerController player, CogUnitController unit, CogCardInstance cardInstance, int unitInstanceID, Vector2 location, CogConstants.SpawnType spawnType, bool saveAction = true)
    {
        // Either takes over an existing unit object, as SpawnShrine does, or creates one from the
        // card data. It then assigns the instance ID, registers and places the unit, settles costs
        // and card state, records a deploy action when saveAction is set, uses up the deck card
        // and raises the spawn notifications.
        CogUnitData unitData = null;

        //if spawning from a shrine, perhaps short-circuit some stuff below.
        if (unit != null)
        {                        
            // An existing unit keeps its own data and only has DroppedSucceeded set; no new object
            // is spawned.
            unitData = unit.UnitData;
            unit.DroppedSucceeded = true;
        }
        else
        {
            if(cardInstance == null)
            {
                Debug.LogWarning("Attempting to spawn null unit");
            }
            unitData = cardInstance.CardData as CogUnitData;
            if(unitData == null && cardInstance != null)
            {
                Debug.LogError("Failed to get card data from cardInstance. CardInstance [id="+cardInstance.CardInstanceID+",CardData="+cardInstance.CardData+",ItemData="+cardInstance.ItemData+"]");
            }
            // Units rebuilt through deserialization are spawned with isUsed false; every other
            // spawn type passes true.
            bool isUsed = (spawnType != CogConstants.SpawnType.Deserialization);
            GameObject unitObject = CogAssetController.Instance.Spawn(unitData, false, isUsed, player);
            unit = unitObject.GetComponent<CogUnitController>();
            if(player != null)
            {
                player.UpdateHitPoints(unit);
            }

            System.Type type = unit.GetType();
            // AnimateStandStill is scheduled one second later only when the unit's runtime type
            // has a public method of that name, since Invoke calls it by name.
            if (type.GetMethod("AnimateStandStill") != null)
                unit.Invoke("AnimateStandStill", 1.0F);
        }
        
        CogUtil.ChangeDisplayLayer(unit.CogTransform, CogConstants.DisplayLayers.MAP_OBJECTS);

        // -1 means the unit has no ID yet, so it takes the current counter value and the counter
        // advances: a counter of 7 gives ID 7 and leaves 8. Any other value is kept as given.
        if (unitInstanceID == -1)
        {           
            unit.UnitInstanceId = _nextUnitInstanceID++;
            Debug.Log("INCREASING INSTANCE ID FOR: " + unit + " ID IS NOW: " + _nextUnitInstanceID);
        }
        else
        {
            unit.UnitInstanceId = unitInstanceID;
        }


        AddUnit(location, unit, player);

        // Costs start from the unit data and are replaced by the deck card's cost attributes when
        // the card is found in the player's deck, so the recorded action holds the card's current
        // values.
        int amethystCost = unitData.DeployCostAmethyst;
        int emeraldCost = unitData.DeployCostEmerald;
        int goldCost = unitData.DeployCostGold;

        CogCombatCardBehavior cardBehavior = null;
        if(cardInstance.CardInstanceID != -1 && player != null)
        {
            cardBehavior = player.deckController.GetCardByInstanceId(cardInstance.CardInstanceID);
        }
        if (cardBehavior != null)
        {
            amethystCost = cardBehavior.GetAttribute(CogConstants.CardAttribute.AmethystCost);
            emeraldCost = cardBehavior.GetAttribute(CogConstants.CardAttribute.EmeraldCost);
            goldCost = cardBehavior.GetAttribute(CogConstants.CardAttribute.GoldCost);
        }
        // A card coming back from the graveyard is taken out of the player's graveyard and marked
        // in play; with no player, only its state changes.
        if(cardInstance != null && cardInstance.State == CogCardInstance.CardState.InGraveyard)
        {
            if(player != null)
            {
                player.deckController.RemoveCardInstanceFromGraveyard(cardInstance, CogCardInstance.CardState.InPlay);
            }            
            cardInstance.State = CogCardInstance.CardState.InPlay;
        }

        unit.CardLevel = cardInstance.CardLevel;
        unit.CardInstanceId = cardInstance.CardInstanceID;

        // The deploy action stores the card and unit IDs, level, tile and the costs above, plus
        // each ability's data revision keyed by CardID, and is queued with the serialization
        // controller.
        if (saveAction)
        {
            CogSerializableDeployAction action = new CogSerializableDeployAction(cardInstance.CardInstanceID, cardInstance.CardData.id, cardInstance.CardData.Revision, unit.UnitInstanceId, cardInstance.CardLevel, location, amethystCost, emeraldCost, goldCost);

            if (unit.CurrentAbilities != null)
            {
                foreach (GameObject abilityObject in unit.CurrentAbilities)
                {
                    CogAbility ability = abilityObject.GetComponent<CogAbility>();
                    if (ability != null && ability.AbilityData != null)
                    {
                        action.AbilityRevisions[ability.AbilityData.CardID] = ability.AbilityData.Revision;
                    }
                }
            }
            CogCombatSerializationController.Instance.AddAction(action, false);
        }
        
        if (cardBehavior != null)
        {
            player.deckController.UseCard(cardBehavior);
        }
        else if (spawnType != CogConstants.SpawnType.Deserialization && spawnType != CogConstants.SpawnType.ScenarioSetup &&unitData.CardType != CogConstants.CardType.Shrine && unitData.CardType != CogConstants.CardType.Hero)
        {
            // The missing-card warning is left out for deserialization, scenario setup, shrine and
            // hero spawns.
            Debug.LogWarning("Can't use unit card. CardBehavior is null");
        }

        // cogUnitEnteringPlay fires for every spawn type, while cogUnitSpawned, the battle-log
        // entry and the spawn effect happen only for Deployment.
        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        notificationData["unit"] = unit;
        CogNotificationController.Instance.SendNotification("cogUnitEnteringPlay", notificationData);        
        if (spawnType == CogConstants.SpawnType.Deployment)
        {
            CogNotificationController.Instance.SendNotification("cogUnitSpawned", notificationData);
        }

        
        if (spawnType == CogConstants.SpawnType.Deployment)
        {
            CogBattleLogController.AddDeploymentMessage(unit);
        }

        if (spawnType == CogConstants.SpawnType.Deployment)
            SetSpawnEffect(unit);

        // The spawn sound plays for every spawn type when one is assigned, at the world origin.
        if (CogSoundController.Instance.spawnSound != null)
        {
            CogSoundController.PlaySound(CogSoundController.Instance.spawnSound, new Vector3(), 1.0f);
        }

        return unit;
    }

    /// <summary>
    /// Removes a single enhancement from a unit, optionally only a negative one.
    /// </summary>
    /// <param name="unit"></param>
    /// <returns></returns>
    public bool RemoveEnhancement(CogUnitController unit, CogCombatPlayerController requiredPlayer = null, bool negativesOnly = false)
    {
        // Scans the abilities in order and removes the first enhancement or negative enhancement
        // that passes the filters. With requiredPlayer set, only those whose source is that
        // player's hero qualify; with negativesOnly, only negative ones do. Returns false and
        // removes nothing when none qualifies.
        CogAbility targetAbility = null;
        foreach (GameObject ability in unit.CurrentAbilities)
        {
            CogAbility c = ability.GetComponent<CogAbility>();
            if (c != null)
            {
                if (c.type == CogAbility.AbilityType.NegativeEnhancement || c.type == CogAbility.AbilityType.Enhancement)
                {
                    if (requiredPlayer != null)
                    {
                        if (requiredPlayer.hero != c.AbilitySource)
                        {
                            continue;
                        }
                    }
                    if (negativesOnly && c.type != CogAbility.AbilityType.NegativeEnhancement)
                    {
                        continue;
                    }
                    targetAbility = c;
                    break;
                }
            }
        }
        if (targetAbility == null)
        {
            return false;
        }
        unit.RemoveAbility(targetAbility);
        return true;
    }


    /// <summary>
    /// Removes every debuff that is not maintained and returns true. Matching conditions are
    /// gathered first and removed in a second loop, because removing them inside the first foreach
    /// would change the collection being enumerated.
    /// </summary>
    public bool CleanseUnit(CogUnitController unit, bool positiveEffects)
    {
        List<CogUnitCondition> conditions = new List<CogUnitCondition>();

        foreach (CogUnitCondition condition in unit.UnitConditions)
        {
            if (condition.conditionType == CogConstants.ConditionType.Debuff && !condition.Maintained)
            {
                conditions.Add(condition);

            }
        }

        foreach (CogUnitCondition condition in conditions)
        {
            unit.RemoveUnitCondition(condition);
        }

        return true;
    }

    public void ReapplyWeapon(CogSoldierController unit)
    {
        //handle weapon reapply
        foreach (GameObject ability in unit.CurrentAbilities)
        {
            // For each enhancement or negative enhancement that has a
            // CogApplyEquipmentAbilityFunction switching the main or off hand, its main-hand and
            // off-hand atlas paths, names and types are passed to the soldier's ApplyWeapon, in
            // ability order.
            CogAbility c = ability.GetComponent<CogAbility>();
            if (c != null)
            {
                if (c.type == CogAbility.AbilityType.NegativeEnhancement || c.type == CogAbility.AbilityType.Enhancement)
                {
                    CogApplyEquipmentAbilityFunction f = ability.GetComponent<CogApplyEquipmentAbilityFunction>();
                    if (f != null)
                    {
                        if (f.switchMainHand || f.switchOffHand)
                        {
                            unit.ApplyWeapon(f.weaponAtlasPath, f.weaponName, f.weaponType, f.offhandItemAtlasPath, f.offhandItemName, f.offhandItemType);
                        }
                    }

                }
            }
        }
    }
    
    
    /// <summary>
    /// Walks the defender outward one tile per step, up to KnockbackCount steps, and returns the
    /// last free tile. Example: a defender at (5,3), hit from the Front by player one with a count
    /// of 2, tries (6,3), which is free and becomes the result; it then tries (7,3), which is
    /// occupied, so the push stops and (6,3) is returned.
    /// </summary>
    public Vector2 GetKnockbackLocation(CogAttackInfo attackInfo)
    {
        Vector2 knockbackLocation = attackInfo.Defender.GetTile();
        Vector2 NewTarget;

        // A count of zero or less skips the loop and leaves the defender's current tile as the
        // result.
        int numberOfKnockbacks = attackInfo.KnockbackInfo.KnockbackCount;

        if (numberOfKnockbacks > 0)
        {
            int i = 0;
            do
            {
                i++;

                CogConstants.AttackDirection direction;

                // Normally the direction is measured from the attacker's tile. With HowlingWinds
                // it is measured from a fixed tile instead: (0,0) for player one and (14,0) for
                // player two.
                if (!attackInfo.HowlingWinds)
                {
                    direction = CogCombatUtil.AttackingDirection(attackInfo.Attacker.GetTile(), attackInfo.Defender.GetTile(), attackInfo.Attacker.ControllingPlayer.number);
                }
                else
                {
                    if (attackInfo.Attacker.ControllingPlayer.number == 1)
                    {
                        direction = CogCombatUtil.AttackingDirection(new Vector2(0f, 0f), attackInfo.Defender.GetTile(), attackInfo.Attacker.ControllingPlayer.number);
                    }
                    else
                    {
                        direction = CogCombatUtil.AttackingDirection(new Vector2(14f, 0f), attackInfo.Defender.GetTile(), attackInfo.Attacker.ControllingPlayer.number);
                    }
                }

                // Each step offsets the defender's starting tile by i rather than the previous
                // step. Front pushes toward +x for player one and -x for player two, Back does the
                // opposite, Above goes +y, and any other direction goes -y.
                if (direction == CogConstants.AttackDirection.Front)
                {
                    if (attackInfo.Attacker.ControllingPlayer.number == 1)
                    {
                        NewTarget = attackInfo.Defender.GetTile() + new Vector2(i, 0f);
                    }
                    else
                    {
                        NewTarget = attackInfo.Defender.GetTile() + new Vector2(-i, 0f);
                    }
                }
                else if (direction == CogConstants.AttackDirection.Back)
                {
                    if (attackInfo.Attacker.ControllingPlayer.number == 1)
                    {
                        NewTarget = attackInfo.Defender.GetTile() + new Vector2(-i, 0f);
                    }
                    else
                    {
                        NewTarget = attackInfo.Defender.GetTile() + new Vector2(i, 0f);
                    }
                }
                else if (direction == CogConstants.AttackDirection.Above)
                {
                    NewTarget = attackInfo.Defender.GetTile() + new Vector2(0f, i);
                }
                else
                {
                    NewTarget = attackInfo.Defender.GetTile() + new Vector2(0f, -i);
                }

                List<ICogTargetable> unittests = new List<ICogTargetable>();
                unittests.Add((ICogTargetable)attackInfo.Defender);

                List<Vector2> occupiedGroundTiles = CogCombatUtil.OccupiedGroundTiles(null, unittests, false, true, false);


                // An occupied or off-map tile stops the push and keeps the previous free tile as
                // the result. Any occupant is recorded as UnitKnockedInto and revealed if it is
                // stealthed. Setting i to the count makes the do-while condition end the loop.
                if (occupiedGroundTiles.Contains(NewTarget) || !CogCombatUtil.TileIsInMap(NewTarget))
                {
                    attackInfo.KnockbackInfo.UnitKnockedInto = CogCombatUtil.GetUnitOccupyingSpace(NewTarget, null);

                    i = numberOfKnockbacks; //kill loop if we hit something;

                    if (attackInfo.KnockbackInfo.UnitKnockedInto != null)
                    {
                        foreach (CogUnitCondition condition in attackInfo.KnockbackInfo.UnitKnockedInto.UnitConditions)
                        {
                            if (condition.ConditionKey == "Stealthed")
                            {
                                CogCombatUtil.RevealStealthedUnit(attackInfo.KnockbackInfo.UnitKnockedInto);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    knockbackLocation = NewTarget;
                }
            } while (i != numberOfKnockbacks);
        }
        return knockbackLocation;
    }

    private void SetSpawnEffect(CogUnitController unit)
    {
        // no lasting condition for heroes, shrine, totem on spawn or when a unit has the rush ability. Classes are no longer responsible for determining this.
        
        if (unit is CogHeroController || unit is CogShrineController || unit.UnitData.CardType == CogConstants.CardType.Totem || unit.UnitData.Abilities.Contains("rush"))
            return;

        // The Spawn condition is applied with a duration of 1 and not maintained.
        instance.ApplyConditionToUnit("Spawn", unit, 1, false);
    }

    /// <summary>
    /// Convenience overload: no explicit condition ID (-1), and the source unit's instance ID, or
    /// -1 when there is no source.
    /// </summary>
    public GameObject ApplyConditionToUnit(string conditionKey, CogUnitController targetUnit, int duration, bool maintained, CogUnitController source = null, Dictionary<string, object> notificationData = null)
    {
        return ApplyConditionToUnit(conditionKey, targetUnit, duration, maintained, -1, source != null ? source.UnitInstanceId : -1, notificationData);
    }

    /// <summary>
    /// Loads the condition prefab by key from the Conditions game-logic group, sets it up, fills in
    /// any cloned-unit effect from notificationData, then attaches it to the target. Returns null
    /// and attaches nothing when the prefab, or the CogUnitCondition on it, cannot be found.
    /// </summary>
    public GameObject ApplyConditionToUnit(string conditionKey, CogUnitController targetUnit,int duration, bool maintained, int conditionId, int sourceId = -1, Dictionary<string, object> notificationData = null, long[] longData = null, List<List<object>> stateData = null)
    {    
        GameObject condition = CogAssetController.LoadGameLogicPrefab(conditionKey, new CogConstants.GameLogicType[]{CogConstants.GameLogicType.Conditions});
        if (condition == null)
        {
            Debug.LogError("Could not find buff with key '" + conditionKey + "'");
            return null;
        }
        CogUnitCondition conditionController = condition.GetComponent<CogUnitCondition>();
        if (conditionController == null)
        {
            Debug.LogError("Could not find unit condition controller on instantiated object for '" + conditionKey + "'");
            return null;
        }

        //set up downturn count
        if (conditionId != -1)
        {
            // An explicit ID is passed on to Setup; with -1, the Setup overload without an ID is
            // used.
            conditionController.Setup(duration, maintained, conditionKey, conditionId, sourceId);
        }
        else
        {
            conditionController.Setup(duration, maintained, conditionKey, sourceId);
        }

        Debug.LogWarning("Starting Buff " + conditionKey + "#" + conditionController.ConditionInstanceID + " on " + targetUnit + " [" + (targetUnit != null ? targetUnit.UnitInstanceId.ToString() : "?") + "]" + (sourceId != -1 ? " from " + sourceId : ""));

        foreach (CogConditionEffect effect in condition.GetComponents<CogConditionEffect>())
        {
            // A CogClonedEffect takes its targets from a "targeter" entry, or else from "targets".
            // Without a positive "ClonedUnitId", it copies the first target's unit data ID and
            // revision; otherwise it uses the given ID and also needs a "ReapplyWeapon" bool in
            // the same dictionary. With no notificationData or no targets, the effect is left as
            // loaded.
            if (effect is CogClonedEffect)
            {
                if (notificationData != null)
                {
                    List<ICogTargetable> targetArr = null;
                    if (notificationData.ContainsKey("targeter"))
                    {
                        targetArr = ((CogAbilityTargeter)notificationData["targeter"]).targets;
                    }
                    else if(notificationData.ContainsKey("targets"))
                    {
                        targetArr = (List<ICogTargetable>)notificationData["targets"];
                    }
                    if (targetArr != null && targetArr.Count > 0)
                    {
                        if (!notificationData.ContainsKey("ClonedUnitId") || ((long)notificationData["ClonedUnitId"] <= 0))
                        {
                            ((CogClonedEffect)effect).ClonedUnitID = ((CogUnitController)targetArr[0]).UnitData.id;
                            ((CogClonedEffect)effect).ClonedUnitRevision = ((CogUnitController)targetArr[0]).UnitData.Revision;
                        }
                        else
                        {
                            ((CogClonedEffect)effect).ClonedUnitID = (long)notificationData["ClonedUnitId"];
                            ((CogClonedEffect)effect).ReapplyWeapon = (bool)notificationData["ReapplyWeapon"];
                        }
                    }
        
                }
            }
        }
        // targetUnit must be non-null here; longData and stateData are passed through to the unit
        // unchanged.
        targetUnit.AddUnitCondition(conditionController, longData, stateData);
        return condition;
    }

    /// <summary>
    /// Creates the owner's list on first use and adds the unit once, ignoring duplicates. The unit
    /// needs an OwningPlayer, since its number is the key.
    /// </summary>
    public void EssentialUnitAdded(CogUnitController unit)
    {
        if (!_essentialUnits.ContainsKey(unit.OwningPlayer.number))
        {
            _essentialUnits[unit.OwningPlayer.number] = new List<CogUnitController>();
        }

        if (!_essentialUnits[unit.OwningPlayer.number].Contains(unit))
        {
            _essentialUnits[unit.OwningPlayer.number].Add(unit);

            Debug.Log("Adding essential unit " + (unit.UnitData != null ? unit.UnitData.ToString() : string.Empty) + " to player " + unit.OwningPlayer.number + ". Player " + unit.OwningPlayer.number + " now has " + _essentialUnits[unit.OwningPlayer.number].Count + " essential units");
        }
    }

    /// <summary>
    /// Both players' numbers must already have lists, because the dictionary is indexed directly.
    /// After the removal, an empty list on either side ends the game for the other side; if both
    /// are empty, both calls run and playerOne is the winner left set.
    /// </summary>
    public void EssentialUnitRemoved(CogUnitController unit)
    {
        if (_essentialUnits[unit.OwningPlayer.number].Contains(unit))
        {
            _essentialUnits[unit.OwningPlayer.number].Remove(unit);

            Debug.Log("Removing essential unit " + unit.UnitData.DisplayName + " from player " + unit.OwningPlayer.number + ". Player " + unit.OwningPlayer.number + " now has " + _essentialUnits[unit.OwningPlayer.number].Count + " essential units");
        }

        if (_essentialUnits[playerOne.number].Count <= 0)
        {
            EndGameWithWinner(playerTwo);
        }
        if (_essentialUnits[playerTwo.number].Count <= 0)
        {
            EndGameWithWinner(playerOne);
        }

    }

    /// <summary>
    /// Records the winner, then informs the GUI: ordinary games use SetWinner, bot games use
    /// SetBotGameWinner, and tutorials show nothing here. The game-over flag, the phase
    /// controller's GameOver and the cogGameOver notification follow in every case.
    /// </summary>
    public void EndGameWithWinner(CogCombatPlayerController winner)
    {
        WinningPlayer = winner;
        if (!CogGameManager.Instance.TutorialGame && !CogGameManager.Instance.BotGame)
        {
            CogCombatGuiController.Instance.SetWinner(WinningPlayer);
        }
        else if (CogGameManager.Instance.BotGame)
        {
            CogCombatGuiController.Instance.SetBotGameWinner(winner);
        }
        _gameOver = true;

        CogGamePhaseController.Instance.GameOver();

        CogNotificationController.Instance.SendNotification("cogGameOver");
    }

    /// <summary>
    /// The local player becomes the winner. The GUI receives the forfeit details along with the
    /// opposing player's faction, then the same game-over steps as in EndGameWithWinner run.
    /// </summary>
    public void OpponentForfeit(long gameId, long opponentId, string opponentName, int gameTurn)
    {
        WinningPlayer = this.LocalPlayer;
        CogCombatGuiController.Instance.SetOpponentForfeited(gameId, opponentId, opponentName, GetEnemyPlayer(LocalPlayer).Faction, gameTurn);
        _gameOver = true;

        CogGamePhaseController.Instance.GameOver();

        CogNotificationController.Instance.SendNotification("cogGameOver");
    }

    /// <summary>
    /// Clearing the flag releases whichever polling loop in StartNewGame is waiting on the current
    /// fetch.
    /// </summary>
    private void OnContentFetched(Dictionary<string, object> notificationData)
    {
        _fetchingContent = false;
    }

    /// <summary>
    /// Removes the three listeners added in Awake and Start, so the notification controller keeps
    /// no callbacks into this destroyed object.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNewGameRequested", OnNewGameRequested);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogContentFetched", OnContentFetched);
    }

    //////////////////////////////////////
    // TEMPORARY METHODS USED TO SELECT A CARD (CogCombatCardBehavior)
    //

    public void AddDeck(CogCombatDeckController newDeck)
    {
        // Each deck is held once: adding a deck already present, or removing one that is absent,
        // changes nothing.
        if (!decks.Contains(newDeck))
        {
            decks.Add(newDeck);
        }
    }

    public void RemoveDeck(CogCombatDeckController oldDeck)
    {
        if (decks.Contains(oldDeck))
        {
            decks.Remove(oldDeck);
        }
    }
    /// <summary>
    /// Choosing the card that is already selected does nothing. Otherwise the old card is
    /// deselected and cogDeselectAndDisableUnits is sent, even when newCard is null; a non-null
    /// card is then selected and announced with cogCardSelected. Spell cards and unit or totem
    /// cards each get their own GUI display; other card types get none.
    /// </summary>
    public void SelectCard(CogCombatCardBehavior newCard, CogCombatDeckController selectedDeck)
    {
        if (newCard == selectedCard)
        {
            return;
        }

        //deselect the current card
        if (selectedCard != null)
        {
            selectedCard.Deselect();
            selectedCard = null;
        }

        CogNotificationController.Instance.SendNotification("cogDeselectAndDisableUnits");

        //select the card
        if (newCard != null)
        {
            selectedCard = newCard;
            selectedCard.Select();

            Dictionary<string, object> notificationData = new Dictionary<string, object>();
            notificationData.Add("selectedCard", selectedCard);
            CogNotificationController.Instance.SendNotification("cogCardSelected", notificationData);
        }

        if (selectedCard is CogCombatCardSpell)
        {
            CogCombatGuiController.Instance.ShowSpellCardSelected((CogCombatCardSpell)selectedCard);
        }
        else if (selectedCard is CogCombatCardUnit || selectedCard is CogCombatCardTotem)
        {
            CogCombatGuiController.Instance.ShowUnitCardSelected(selectedCard);
        }
    }

    /// <summary>
    /// Method for gui to tell the logic controller to deselect the current card
    /// Logic controller in turn notifies gui to deslect
    /// </summary>
    public void DeselectCard()
    {
        // Clears the selection and always tells the GUI, even when nothing was selected; unlike
        // SelectCard, it sends no notification.
        if (selectedCard != null)
        {
            selectedCard.Deselect();
        }
        selectedCard = null;

        CogCombatGuiController.Instance.DeselectCard();
    }
   

    /// <summary>
    /// Used in gui input code. returns bool for use in gui (true means card was selected, false means it was deselected - so gui can clear a spell zone if was selected)
    /// </summary>
    /// <param name="newCard"></param>
    /// <param name="selectedDeck"></param>
    /// <returns></returns>
    public bool ToggleSelectedCard(CogCombatCardBehavior newCard, CogCombatDeckController selectedDeck)
    {
        // newCard must be non-null, because its CardData is logged. Passing the current card
        // deselects it and returns false; any other card is selected and returns true.
        bool isSelectingCard = (newCard != selectedCard);
        Debug.Log("Selecting " + newCard.CardData.CardID);
        if (isSelectingCard)
        {                        
            SelectCard(newCard, selectedDeck);
        }
        else
        {
            DeselectCard();
        }
        return isSelectingCard;
    }

    //////////////////////////////////////
    // TEMPORARY METHODS USED TO SELECT A UNIT (CogUnitController)
    //

    /// <summary>
    /// Method called to select a unit - this broadcasts to the gui system as well
    /// </summary>
    /// <param name="newUnit"></param>
    public void SelectUnit(CogUnitController newUnit)
    {
        // Records the new selection, ends selection on every other tracked unit and on every mine
        // from GetMineList, then notifies listeners and the GUI. A null newUnit ends selection on
        // all units.
        selectedUnit = newUnit;

        foreach (CogUnitController unit in GetAllUnits())
        {
            if (unit != selectedUnit)
            {
                unit.SelectedEnd();
            }
        }
        foreach (ICogTargetable mine in CogCombatUtil.GetMineList(null, CogCombatUtil.UnitListScope.All))
        {
            CogMineController mineController = (CogMineController)mine;
            mineController.SelectedEnd();
        }

        CogNotificationController.Instance.SendNotification("cogUnitSelected", "unit", newUnit);

        CogCombatGuiController.Instance.ShowUnitSelected(newUnit);
    }

    /// <summary>
    /// Method called to deselect a unit - this broadcasts as well
    /// </summary>
    /// <param name="unit"></param>
    /// <param name="willBeReselected"></param>
    public void DeselectUnit(CogUnitController unit, bool willBeReselected)
    {
        // The selection is cleared only when the given unit is the selected one, so a deselect for
        // any other unit leaves the current selection alone.
        if (unit != selectedUnit)
            return;
        
        selectedUnit = null;        
    }

    /// <summary>
    /// Eek.  Gets the enemy player from the calling player.
    /// </summary>
    /// <param name="myPlayer"></param>
    /// <returns></returns>
    public CogCombatPlayerController GetEnemyPlayer(CogCombatPlayerController myPlayer)
    {
        // Returns the other of the two players, or null for any other argument, including null.
        if (myPlayer == playerOne)
        {
            return playerTwo;
        }
        if (myPlayer == playerTwo)
        {
            return playerOne;
        }
        return null;
    }

    public CogCombatPlayerController WinningPlayer
    {
        get
        {
            return winningPlayer;
        }
        set
        {
            winningPlayer = value;
        }
    }

    public float GetHitDelayForWeapon(CogConstants.WeaponType weaponType)
    {
        switch (weaponType)
        {
            case CogConstants.WeaponType.Axe:
                return axeHitDelay;
            case CogConstants.WeaponType.Claw:
                return clawHitDelay;
            case CogConstants.WeaponType.Dagger:
                return daggerHitDelay;
            case CogConstants.WeaponType.Gun:
                return gunHitDelay;
            case CogConstants.WeaponType.Hammer:
                return hammerHitDelay;
            case CogConstants.WeaponType.Mace:
                return maceHitDelay;
            case CogConstants.WeaponType.Staff:
                return staffHitDelay;
            case CogConstants.WeaponType.Sword:
                return swordHitDelay;
            case CogConstants.WeaponType.Throw:
                return throwHitDelay;
            case CogConstants.WeaponType.None:
                return noWeaponHitDelay;
            default:
                return 0.4F;
        }
    }

    /// <summary>
    /// Example: game 5 on turn 1 gives a seed of 5*128 + 12 = 652. The (int) cast keeps only the
    /// low 32 bits of larger products. Any client with the same game ID and turn gets the same
    /// sequence from RandomRange.
    /// </summary>
    public void SeedRandom(long gameId, int turn)
    {        
        _gameLogicRandom = new System.Random((int)(gameId * 128 + turn * 12));
    }
    /// <summary>
    /// max is exclusive, as in System.Random.Next, so RandomRange(0, 1000) returns 0 through 999.
    /// Clients seeded alike stay in step only while they make the same calls in the same order.
    /// </summary>
    public int RandomRange(int min, int max)
    {
        return _gameLogicRandom.Next(min, max);
    }
    #region "Methods to support retry feature"

    /// <summary>
    /// On the local player's turn, action points are set back to 10 and a reset-turn action is
    /// queued. On any turn, the spendable resources are emptied, cogPhaseInfoUpdated is sent, the
    /// active player's retry count goes up, and the serialization controller's RetryTurn is called.
    /// </summary>
    public void StartRetryMode()
    {
        if(CogGamePhaseController.Instance.IsLocalPlayersTurn())
        {
            CogGamePhaseController.Instance.actionPoints = 10;
        }
        
        CogGamePhaseController.Instance.resourcesToSpend = new Dictionary<CogConstants.ResourceType, int>();
        CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");
        
        if (CogGamePhaseController.Instance.IsLocalPlayersTurn())
        {
            CogCombatSerializationController.Instance.AddAction(new CogSerializableResetTurnAction(), false);
        }
        CogGamePhaseController.Instance.activePlayer.retryModeCount++;
        CogCombatSerializationController.Instance.RetryTurn();
    }

    #endregion
}
