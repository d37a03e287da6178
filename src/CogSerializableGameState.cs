/// <summary>
/// Holds a serializable snapshot of a whole match. It records the turn and player ID; the map ID,
/// revision and scene name; and the next unit and condition instance IDs. For each player it keeps
/// the hero ID, user ID, faction, deck and conditions. The board contents are stored as arrays of
/// heroes, units, mines, spawn points, traps and resource tiles. The class only stores values
/// through plain properties and runs no logic, so keeping those arrays consistent with each other
/// is up to the code that fills it.
/// </summary>
public class CogSerializableGameState : CogSerializableObject
{
	private int _gameTurn;
	private int _playerID;

    private long _mapId;
    private int _mapRevision;
    private string _mapScene;

    /// <summary>
    /// These counters are the same pair that CogSerializableGameDelta carries, so a delta can bring
    /// them up to date.
    /// </summary>
    private int _nextUnitInstanceID;
    private int _nextConditionInstanceId;
    private CogSerializableHero[] _heroes;
    private CogSerializableUnit[] _units;
    private CogSerializableMine[] _mines;
    private CogSerializableSpawnPoint[] _spawnPoints;
    private CogSerializableTrap[] _traps;
    private CogSerializableResourceTile[] _resourceTiles;
    private int _nextCardId;

    /// <summary>
    /// Per-player data comes in Player1 and Player2 pairs of hero ID, user ID, faction, deck and
    /// conditions. A change to one side's set needs the matching change on the other side.
    /// </summary>
    private long _player1HeroID;
    private long _player2HeroID;

	private long _player1UserID;
	private long _player2UserID;

    private string _player1Faction;
    private string _player2Faction;

    private CogSerializableCard[] _player1Deck;
    private CogSerializableCondition[] _player1Conditions;
    
    private CogSerializableCard[] _player2Deck;
	private CogSerializableCondition[] _player2Conditions;
    	
	/// <summary>
	/// Nothing is allocated here: arrays and strings start null and numbers start at zero. Data
	/// that omits an array therefore leaves that property null rather than empty.
	/// </summary>
	public CogSerializableGameState ()
	{
	}

	public int GameTurn
    {
		get { return _gameTurn;}
		set{ _gameTurn = value;}
	}

	public int PlayerID
    {
		get{return _playerID;}
		set{_playerID = value;}
	}


    public long MapID 
    {
        get { return _mapId;}
        set { _mapId = value; }
    }

    public int MapRevision
    {
        get { return _mapRevision; }
        set { _mapRevision = value; }
    }

    public string MapScene 
    {
        get { return _mapScene; }
        set { _mapScene = value; }
    }

    public int NextUnitInstanceID 
    {
        get { return _nextUnitInstanceID; }
        set { _nextUnitInstanceID = value; }
    }
	
    public int NextConditionInstanceId
    {
        get { return _nextConditionInstanceId; }
        set { _nextConditionInstanceId = value; }
    }

    public long Player1HeroID 
    {
        get { return _player1HeroID;}
        set { _player1HeroID = value; }
    }
	
    public long Player1UserID 
    {
        get { return _player1UserID;}
        set { _player1UserID = value; }
    }

    public string Player1Faction 
    {
        get { return _player1Faction;}
        set { _player1Faction = value; }
    }

    public CogSerializableCard[] Player1Deck 
    {
        get { return _player1Deck;}
        set { _player1Deck = value; }
    }

	public CogSerializableCondition[] Player1Conditions
    {
		get { return _player1Conditions; }
		set { _player1Conditions = value; }
	}

	public CogSerializableCondition[] Player2Conditions
    {
		get { return _player2Conditions; }
		set { _player2Conditions = value; }
	}

	public long Player2HeroID 
    {
        get { return _player2HeroID;}
        set { _player2HeroID = value; }
    }
	
    public long Player2UserID 
    {
        get { return _player2UserID;}
        set { _player2UserID = value; }
    }
	
    public string Player2Faction 
    {
        get { return _player2Faction;}
        set { _player2Faction = value; }
    }

	public CogSerializableCard[] Player2Deck 
    {
        get { return _player2Deck;}
        set { _player2Deck = value; }
    }

	public CogSerializableHero[] Heroes 
    {
        get { return _heroes;}
        set { _heroes = value; }
    }

	public CogSerializableUnit[] Units 
    {
        get { return _units;}
        set { _units = value; }
    }

    public CogSerializableMine[] Mines
    {
	    get { return _mines; }
	    set { _mines = value; }
    }

	public CogSerializableSpawnPoint[] SpawnPoints
    {
		get { return _spawnPoints; }
		set { _spawnPoints = value; }
	}

	public CogSerializableTrap[] Traps
    {
		get { return _traps; }
		set { _traps = value; }
	}

    public CogSerializableResourceTile[] ResourceTiles 
    {
        get { return _resourceTiles;}
        set { _resourceTiles = value; }
    }
}
