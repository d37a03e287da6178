/*
 * Plain C# singleton, not a MonoBehaviour, that holds the state of the current game: game type,
 * opponent, both heroes and decks, serialized state and map scene. It also drives the asynchronous
 * loading of a game. LoadGameFromRetrievalNotification stores the server notification and requests
 * the player's deck. OnDeckReceived then either loads a bot scenario and waits for the bot deck
 * (OnBotDeckAvailable), or waits for missing opponent hero data (OnContentFetched). Each path ends
 * in LoadGameFromStoredNotificationData, which hands the stored data to LoadGame once. LoadGame
 * fills the fields, builds the local deck and loads the map scene.
 */
using System.Collections.Generic;
using CogNetwork.GameService;
using CogNetwork.DeckService;
using CogNetwork.Shared;
using CogNetwork;
using UnityEngine;

/// <summary>
/// our friendly neighborhood game manager.
/// Stores sudo-global information about the current game.
/// Currently used as a singleton.
/// </summary>
public class CogGameManager {
    /// <summary>
    /// Assigned both by the constructor and by the Instance getter.
    /// </summary>
    private static CogGameManager instance;
    
    /// <summary>
    /// Keyed by ability CardID and rebuilt on every LoadGame. Deck cards that have ability data for
    /// their item and revision go here instead of into LocalPlayerDeck.
    /// </summary>
    public Dictionary<string, CogAbilityData> AbilityVersionPool = new Dictionary<string, CogAbilityData>();
    /// <summary>
    /// Comes from "currentTurn" and is forced true for new bot games. It decides which seat the
    /// local hero takes on turn 0.
    /// </summary>
    public bool CurrentPlayer = true;

    public float GameTimerLength = 120f;
    /// <summary>
    /// LoadGame sets this to true when gameTurn is 0 and to false otherwise.
    /// </summary>
    public bool NewGame = true;
    
    [HideInInspector]
    public CogMapData MapData;

    /// <summary>
    /// These three fields are null for a new game. For a continued game they are copied from the
    /// notification.
    /// </summary>
    public string SerializedGameState;
    public string SerializedGameDelta;
    public string SerializedActivity;
    
    public long GameId;
    public CogNetwork.EGameStatus GameStatus;
    public long MapId;
    public string MapScene;  // scene for the map to load.
    public string OpponentName;
    public long OpponentUserId;
    public long OpponentHeroId;
    public bool LoadRequested;
    public CogNetwork.GameService.Activity Activity;
    public Goal Goal;
    // game turn, 0 == new game, 1 == 1st move, 2 == 2nd move
    public int GameTurn;
    public CogConstants.GameType CurrentGameType;
    // user id of the league member or friend that is currently challenging  (This is the opponent outside the opponents view)
    public long ChallengingUserId;  //put here instead of CogChallengeOptionsUI because  that object gets deleted between scenes, so the value gets lost at game time
    // in creation of a challenge
    
    protected long? hero_P1 = null;
    /// <summary>
    /// Rebuilt by LoadGame from the player's deck cards that have no ability data.
    /// </summary>
    public List<CogCardInstance> LocalPlayerDeck = new List<CogCardInstance>();

    protected CogConstants.Faction faction_P1 = CogConstants.Faction.None;    
    
    /// <summary>
    /// Null means no opponent-side hero has been chosen. GetHero_P2 and GetTestDeck_P2 fill in the
    /// default hero.
    /// </summary>
    protected long? hero_P2 = null;
    /// <summary>
    /// Replaced wholesale from the scenario's second player in OnBotDeckAvailable.
    /// </summary>
    public List<CogCardInstance> BotPlayerDeck = new List<CogCardInstance>();

    protected CogConstants.Faction faction_P2 = CogConstants.Faction.None;

    #region Singleton implementation    
    private static object lockObject = new object();

    /// <summary>
    /// Lazily creates the instance on first access. Because the constructor registers notification
    /// listeners, that first access also subscribes the manager to deck and content notifications.
    /// </summary>
    public static CogGameManager Instance {
        get {

            if (instance == null) {
                lock (lockObject) {
                    instance = new CogGameManager();
                }
            }

          return instance;
        }
    }
    
    #endregion Singleton implementation

    /// <summary>
    /// The opponent hero id whose data is still being fetched. OnContentFetched resumes the load
    /// once that data exists.
    /// </summary>
    private long? _heroBeingFetched = null;

    protected List<CogCardInstance> _testDeck_P1 = new List<CogCardInstance>();

    protected List<CogCardInstance> _testDeck_P2 = new List<CogCardInstance>();

    // set once we receive a player deck back from inventory manager
    public ScenarioAsset ScenarioToLoad;

    
    // Briarwood
    private static string defaultHeroCardId = "crag_ironbark";
    /// <summary>
    /// The hero id the getters fall back to when none has been set.
    /// </summary>
    private static int defaultHero = 3;

    /// <summary>
    /// Private, so Instance is the only way to create the manager. Registering here means the
    /// listeners exist as soon as the singleton does.
    /// </summary>
    private CogGameManager()
    {
        instance = this;

        UnityEngine.Debug.LogWarning("[mg] Listener added for CogGameManager but no  RemoveListener cleanup function for when its destroyed");
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnNetworkContentReceived);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDeckManagerDeckAvailable", OnDeckReceived);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogContentFetched", OnContentFetched);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogBotDeckAvailable", OnBotDeckAvailable);
    }

    public bool TestGame
    {
        get
        {
            return ( CurrentGameType == CogConstants.GameType.Test );
        }
    }

    /// <summary>
    /// Bot games count as online here, while Test and Tutorial games do not.
    /// </summary>
    public bool OnlineGame
    {
        get
        {
            return  ( CurrentGameType == CogConstants.GameType.Bot || 
                    CurrentGameType == CogConstants.GameType.Ranked || 
                    CurrentGameType == CogConstants.GameType.Friendly || 
                    CurrentGameType == CogConstants.GameType.FriendlyQuick ||
                    CurrentGameType == CogConstants.GameType.RankedQuick );
        }
    }

    public bool TimedGame
    {
        get
        {
            return ( CurrentGameType == CogConstants.GameType.FriendlyQuick ||
                     CurrentGameType == CogConstants.GameType.RankedQuick );
        }
    }

    /// <summary>
    /// Mirrors TimedGame, so only the two quick game types play back in real time.
    /// </summary>
    public bool RealtimePlayback
    {
        get
        {
            return TimedGame;
        }
    }

    public bool TutorialGame
    {
        get
        {
            return ( CurrentGameType == CogConstants.GameType.Tutorial );
        }
    }

    public bool BotGame
    {
        get
        {
            return ( CurrentGameType == CogConstants.GameType.Bot ); 
        }
    }

    /// <summary>
    /// Builds a new list on each call, with local cards first and then bot cards. Changing the
    /// result does not change either source deck.
    /// </summary>
    public List<CogCardInstance> AllPlayerDecks { 
        get {
            List<CogCardInstance> retList = new List<CogCardInstance>();
            retList.AddRange(LocalPlayerDeck);
            retList.AddRange(BotPlayerDeck);
     
            return retList;
        } 
    }
    /// <summary>
    /// Replaces the hero and always empties the test deck. It refills the deck from the inventory's
    /// current deck for that hero only when asked.
    /// </summary>
    public void SetHero_P1(long id, bool setTestDeck)
    {
        hero_P1 = id;
        _testDeck_P1.Clear();

        if (setTestDeck)
        {
            _testDeck_P1.AddRange(CogInventoryManager.Instance.GetCurrentDeckForHero(id));
        }
    }

    // for sp challenge
    public void SetHero_P1(long id, List<CogCardInstance> deck)
    {
        // The given list is stored by reference, so later changes the caller makes to it show up
        // here.
        hero_P1 = id;
        // Clear empties the previous list object, which a caller may still hold from
        // GetTestDeck_P1.
        _testDeck_P1.Clear();
        _testDeck_P1 = deck;
    }

    /// <summary>
    /// The order is: an already set hero is returned; a tutorial returns -1 without setting
    /// anything; otherwise the default hero is assigned, with a test deck only in Test games. For
    /// example, unset in a Ranked game gives SetHero_P1(3, false) and returns 3. The long id is
    /// truncated by the int cast.
    /// </summary>
    public int GetHero_P1()
    {
        if (hero_P1 != null)
        {
            return (int)hero_P1;
        }

        if (TutorialGame)
        {
            return -1;
        }

        if (TestGame)
        {
            CogDataManager.GetUnitDataFromAssetFile(defaultHeroCardId);
        }

        SetHero_P1(defaultHero, TestGame);

        if (hero_P1 != null)
        {
            return (int)hero_P1;

        }

        return 0;
    }
    
    /// <summary>
    /// A non-empty deck is returned as the stored list itself. Otherwise, outside tutorials, the
    /// default hero and its inventory deck are assigned, which replaces any hero_P1 that was
    /// already set. For example, hero 5 with an empty deck becomes hero 3.
    /// </summary>
    public List<CogCardInstance> GetTestDeck_P1()
    {
        if (_testDeck_P1.Count > 0)
        {
            return _testDeck_P1;
        }

        if (TutorialGame)
        {
            return new List<CogCardInstance>();
        }

        SetHero_P1(defaultHero, true);
        
        return _testDeck_P1;
    }
    

    // ---- P2 ---

    public void SetHero_P2(long id, bool setTestDeck)
    {
        // Same contract as SetHero_P1: it replaces the hero, empties the deck and optionally
        // refills it from inventory.
        hero_P2 = id;
        _testDeck_P2.Clear();
        if (setTestDeck)
        {
            _testDeck_P2.AddRange(CogInventoryManager.Instance.GetCurrentDeckForHero(id));
        }
    }

    public void SetHero_P2(long id, List<CogCardInstance> deck)
    {
        // Stores the caller's list by reference after emptying the previous one.
        hero_P2 = id;
        _testDeck_P2.Clear();
        _testDeck_P2 = deck;
    }

    /// <summary>
    /// Same fallback order as GetHero_P1, applied to the second seat.
    /// </summary>
    public int GetHero_P2()
    {
        if (hero_P2 != null)
        {
            return (int)hero_P2;
        }

        if (TutorialGame)
        {
            return -1;
        }

        if (TestGame)
        {
            CogDataManager.GetUnitDataFromAssetFile(defaultHeroCardId);
        }

        SetHero_P2(defaultHero, TestGame);

        if (hero_P2 != null)
        {
            return (int)hero_P2;
        }
        return 0;
    }
    /// <summary>
    /// Unlike GetTestDeck_P1, this checks whether the hero is set rather than whether the deck has
    /// cards. So a set hero with an empty deck returns that empty list.
    /// </summary>
    public List<CogCardInstance> GetTestDeck_P2()
    {
        if ( hero_P2 != null)
        {
            return _testDeck_P2;
        }

        if ( TutorialGame )
        {
            return new List<CogCardInstance>();
        }

        SetHero_P2( defaultHero, true );
        
        return _testDeck_P2;
    }

    /// <summary>
    /// Load a game when challenge is accepted. Need to go get a deck object to fetch cards.
    /// </summary>
    /// <param name="notificationData"></param>
    public void LoadGameFromRetrievalNotification(Dictionary<string, object> notificationData)
    {
        // Starts the load. The notification must carry "playerDeckId" as a long. Loading continues
        // in OnDeckReceived when the inventory reports the deck.
        _loadingNotificationData = notificationData;
        
        long playerDeckId = (long)notificationData["playerDeckId"];
        
        CogInventoryManager.Instance.RequestGameDeck(playerDeckId);
    }

    /// <summary>
    /// Non-null only while a load is pending. OnDeckReceived ignores deck notifications while it is
    /// null.
    /// </summary>
    private Dictionary<string, object> _loadingNotificationData = null;
    private void OnDeckReceived(Dictionary<string, object> notificationData){
        bool heroBeingFetched = false;
        if (_loadingNotificationData == null){
            return;
        }
        // if we're here we have non-null load dictionary
        long gameTypeId = (long)(((CogNetwork.Shared.GameType)_loadingNotificationData["gameType"]).id);
        // Converts the numeric game type id into CogConstants.GameType. An id with no matching
        // member produces a value that is not Bot, so it takes the non-bot path.
        CogConstants.GameType gameType = (CogConstants.GameType)System.Enum.ToObject(typeof(CogConstants.GameType), gameTypeId);

        Goal = null;
        // for offline game handling.
        if (gameType == CogConstants.GameType.Bot ){

            // The fallback scenario when the notification has no goal.
            string scenarioResourcePath = "Scenarios/AI/default";
            Goal = (Goal) _loadingNotificationData["goal"];
            if (Goal != null ){
                // The goal's contentId selects the level, and the level supplies the scenario path
                // to load.
                CogLevelData levelData = CogDataManager.GetLevel((long)Goal.contentId);
                scenarioResourcePath = levelData.GetFullScenarioPath();
            }
            else
            {
                Debug.LogError("Goal is null!");
            }
            
            ScenarioToLoad = Resources.Load(scenarioResourcePath) as ScenarioAsset;
            List<DeckCardGame> deckCardsP2 = ScenarioToLoad.player2.CreateDeckCards();
            // "gameTurn" must be a boxed int, unlike the long ids. A new bot game also adds the
            // scenario's unit cards to the bot deck.
            if ((int) _loadingNotificationData["gameTurn"] == 0 ){
                deckCardsP2.AddRange( ScenarioToLoad.player2.CreateUnitCards() );
            }
            // Returns here, and the load continues in OnBotDeckAvailable when the inventory
            // reports the bot deck.
            CogInventoryManager.Instance.RefreshAndFetchBotDeck(deckCardsP2);
            return;            
        } else {
            long opponentHeroId = (long)_loadingNotificationData["opponentHeroId"];
            // When the opponent hero's data is missing, the load pauses until OnContentFetched
            // sees it.
            if( !CogDataManager.HasUnitData( opponentHeroId ) ) {
                heroBeingFetched = true;
                _heroBeingFetched = opponentHeroId;
                CogDataManager.FetchAndNotifyWhenComplete( CogNetworkController.Instance, new List<long>(){ opponentHeroId } );
                return;

            }            
        }
        
        // Reached only for non-bot games whose opponent hero data is already present.
        if (!heroBeingFetched && _loadingNotificationData != null ){
            LoadGameFromStoredNotificationData();
        }
    }
    
    /// <param name="notificationData"></param>
    private void OnBotDeckAvailable(Dictionary<string, object> notificationData)
    {
        //delete the old Bot Ai Cards
        BotPlayerDeck.Clear();
        // Uses the ScenarioToLoad set by the bot branch of OnDeckReceived, so it relies on that
        // step having run first.
        BotPlayerDeck = ScenarioToLoad.player2.GetCardInstances();
        LoadGameFromStoredNotificationData();
    }
    
    private void OnNetworkContentReceived(Dictionary<string, object> notificationData)
    {
    }

    /// <summary>
    /// Runs on every content fetch. The load resumes only when the pending hero's data is now
    /// present; otherwise it keeps waiting for a later fetch.
    /// </summary>
    private void OnContentFetched(Dictionary<string, object> notificationData) {
        if (_heroBeingFetched != null) {
            long heroId = (long)_heroBeingFetched;
            if (CogDataManager.HasUnitData(heroId)) {
                _heroBeingFetched = null;
                LoadGameFromStoredNotificationData();
            }
       
        }
    }
    
    private void LoadGameFromStoredNotificationData() {
         var notificationData = _loadingNotificationData;
         // Clearing the field before LoadGame stops later deck notifications from starting the
         // same load again.
         _loadingNotificationData = null;
        LoadGame(notificationData);
    }

    /// <summary>
    /// Expects boxed types to match exactly: gameId and playerDeckId as long, gameTurn and status
    /// as int, currentTurn as bool, gameType as a GameType object. A mismatch throws on unboxing or
    /// casting.
    /// </summary>
    private void LoadGame(Dictionary<string, object> notificationData)
    {
        long gameId = (long)notificationData["gameId"];
        int gameTurn = (int)notificationData["gameTurn"];
        CogNetwork.EGameStatus gameStatus = (CogNetwork.EGameStatus)(int)notificationData["status"];

        long gameTypeId = (long)(((CogNetwork.Shared.GameType)notificationData["gameType"]).id);
        
        
        CogConstants.GameType gameType = (CogConstants.GameType)System.Enum.ToObject(typeof(CogConstants.GameType), gameTypeId);
        Debug.Log("Game Type: " + gameType);

        long mapId = 0;  

        string opponentName = (string)notificationData["opponentName"];
        
        long playerDeckId = (long)notificationData["playerDeckId"];
        // The deck must already be in GameDecks, which the earlier RequestGameDeck step arranges.
        CogDeck playerDeck = CogInventoryManager.Instance.GameDecks[ playerDeckId ];

        long opponentHeroId = 0;
        long opponentUserId = 0;

        CurrentPlayer = (bool)notificationData["currentTurn"];

        // Bot games take the map and opponent from the scenario. The opponent user id is -1, and
        // the name comes from the hero's display name when its data exists.
        if (gameType == CogConstants.GameType.Bot)
        {
             
            CogMapData mapData = Resources.Load( ScenarioToLoad.Map, typeof(CogMapData) ) as CogMapData; 
            mapId = mapData.id;

            opponentHeroId = ScenarioToLoad.player2.GetHero().DBId;
            opponentUserId = -1;
            CogData objData = CogDataManager.GetUnitData( opponentHeroId );   
            if (objData !=  null )
            {
                opponentName = objData.DisplayName;
            }
        }
        else
        {   
            // mapId is optional for online games and stays 0 when absent or null.
            if ( notificationData.ContainsKey("mapId") && notificationData["mapId"] != null)
            {
                mapId = (long)notificationData["mapId"];
            }
            opponentHeroId = (long)notificationData["opponentHeroId"];
            opponentUserId = (long)notificationData["opponentUserId"];
        }
        
        
        string serializedGameState = (string)notificationData["gameState"];
        string serializedGameDelta = (string)notificationData["gameDelta"];
        string serializedLastActivity = (string)notificationData["lastActivity"];   
        var act =  (CogNetwork.GameService.Activity)notificationData["activity"];
        LoadGame(gameId, gameType, gameStatus, gameTurn, mapId, opponentName, opponentUserId, playerDeck, opponentHeroId, serializedGameState, serializedGameDelta, act, serializedLastActivity);
    }

    /// <summary>
    /// Decode target for reading only MapScene out of the serialized game state.
    /// </summary>
    public class MapWrapper {
        public string MapScene;
    }

    /// <summary>
    /// Loads the game, (or tutorial)
    /// </summary>
    public void LoadGame(long gameId, CogConstants.GameType gameType, CogNetwork.EGameStatus gameStatus, int gameTurn, long mapId, string opponentName, long opponentUserId, CogDeck playerDeck, long opponentHeroId, string serializedGameState, string serializedGameDelta, CogNetwork.GameService.Activity activity , string serializedActivity)
    {
        // Copies the game identity first, so the game type properties reflect the new game from
        // here on.
        CurrentGameType = gameType;
        OpponentName = opponentName;
        OpponentUserId = opponentUserId;
        OpponentHeroId = opponentHeroId;
        GameId = gameId;
        GameStatus = gameStatus;
        Activity = activity;

        GameTurn = gameTurn;
        
        AbilityVersionPool.Clear();
        

        LocalPlayerDeck.Clear();

        if (playerDeck == null)
        {            
            Debug.LogError("Player deck is null");
        }
        
        
        // Splits the deck: cards with ability data for their item and revision go to
        // AbilityVersionPool, and the rest become card instances in LocalPlayerDeck.
        foreach (DeckCardGame deckCard in playerDeck.deckCards)
        {
            // see if there are any ability versions available
            if (CogDataManager.HasAbilityData(deckCard.itemId, deckCard.revision))
            {
                CogAbilityData abilityData = CogDataManager.GetAbilityData(deckCard.itemId, deckCard.revision);

                AbilityVersionPool[abilityData.CardID] = abilityData;
            }
            else
            {
                CogCardInstance cardInstance = new CogCardInstance(deckCard);
                
                LocalPlayerDeck.Add(cardInstance);
            }
        }
        
        Debug.Log("Local player deck has " + LocalPlayerDeck.Count + " cards (" + AbilityVersionPool.Count + " unique abilities)");

        // Sent before the level load starts, for both new and continued games.
        CogNotificationController.Instance.SendNotification("cogLoadingMap");        
        
        if(gameTurn == 0) {
            NewGame = true;
            MapId = mapId;
            SerializedGameState = null;
            SerializedGameDelta = null;
            SerializedActivity = null;
            
            Debug.Log("playerDeckId=" + playerDeck.deckId + " opponentHeroId=" + opponentHeroId) ;
            
            // In bot games the local player always moves first.
            if (gameType == CogConstants.GameType.Bot)
            {
                CurrentPlayer = true;
            }

            // If CurrentPlayer is true, the local hero takes seat 1 and the opponent seat 2; if
            // false, the seats swap.
            if (CurrentPlayer)
            {
                SetHero_P1(playerDeck.heroId, false);
                
                SetHero_P2(opponentHeroId, false);
                // should we remove the hero card for player2?
            }
            else
            {
                SetHero_P1(opponentHeroId, false);
                
                SetHero_P2(playerDeck.heroId, false);
            }

            // The map comes from the seat 2 hero's faction. For example, a local player who moves
            // first plays on the opponent hero's home map.
            MapScene = MapForHero(hero_P2.Value);
            

            CogWindowController.Instance.LoadLevel( MapScene, true , false, false);
        }
        else
        {
            Debug.Log("gameState=" + serializedGameState);
            Debug.Log("gameDelta=" + serializedGameDelta);

            // On turn 1 only the local hero is assigned, to seat 2. Seat 1 keeps whatever it
            // already held.
            if (gameTurn == 1)
            {
                SetHero_P2(playerDeck.heroId, false);
            }

            NewGame = false;
            SerializedGameState = serializedGameState;
            SerializedGameDelta = serializedGameDelta;
            SerializedActivity = serializedActivity;

            // Used when the serialized state cannot be decoded or names no map scene.
            string mapScene = "Briarwood";
            MapWrapper mw = CogUtil.Decode< MapWrapper >(serializedGameState);
            if (mw  != null && !string.IsNullOrEmpty( mw.MapScene)) {
                mapScene = mw.MapScene;
            }

            MapScene = mapScene;

            // Clearing the scenario keeps a continued game from reusing scenario data left by an
            // earlier bot load.
            ScenarioToLoad = null;
            CogWindowController.Instance.LoadLevel( mapScene, true , false, false);

        }
    }
    
    /// <summary>
    /// Returns "Embercult" when the hero data is not loaded or its faction is not one of the three
    /// listed cases.
    /// </summary>
    private string MapForHero(long heroId)
    {
        string retVal = "Embercult";

        CogUnitData heroAbility = CogDataManager.GetUnitData( heroId );
        if (heroAbility != null)
        {
            switch(heroAbility.Faction)
            {
                case CogConstants.Faction.Briarwood:
                    retVal = "Briarwood";
                    break;
                case CogConstants.Faction.Embercult:
                    retVal = "Embercult";
                    break;
                case CogConstants.Faction.Stonehold:
                    retVal = "Stonehold";
                    break;
            }    
        }
        else // ability data not loaded
        {
            Debug.LogWarning("Hero data not loaded. Defaulting to Briarwood map");
        }
        return retVal;
    }
}
