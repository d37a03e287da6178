/*
 * Holds a serializable container for one turn's data: the turn number and player ID, a list of
 * actions, and arrays of heroes, units, each player's deck and conditions, and resource tiles. It
 * also carries the next unit and condition instance ID counters. Unlike CogSerializableGameState,
 * it has no map, mines, spawn points, traps, player IDs or factions.
 */
using UnityEngine;

public class CogSerializableGameDelta : CogSerializableObject
{
	private int _gameTurn;
	private int _playerID;
	private CogSerializableAction[] _actions;
	private CogSerializableHero[] _heroes;
	private CogSerializableUnit[] _units;
    private CogSerializableCard[] _player1Deck;
    private CogSerializableCard[] _player2Deck;
	private CogSerializableCondition[] _player1Conditions;
	private CogSerializableCondition[] _player2Conditions;
    private CogSerializableResourceTile[] _resourceTiles;
    /// <summary>
    /// These are the next IDs to hand out, carried alongside the objects so that whoever applies
    /// the data can continue numbering from them.
    /// </summary>
    private int _nextUnitInstanceID;
    private int _nextConditionInstanceId;

	public CogSerializableGameDelta ()
	{
		// Only Actions starts as an empty array. Every other array stays null until it is set, so
		// readers must check those arrays for null.
		_actions = new CogSerializableAction[0];
	}

	public int GameTurn {
		get { return _gameTurn; }
		set { _gameTurn = value; }
	}

	public int PlayerID {
		get { return _playerID; }
		set { _playerID = value; }
	}

	public CogSerializableAction[] Actions {
		get { return _actions; }
		set { _actions = value; }
	}

	public CogSerializableHero[] Heroes {
		get { return _heroes; }
		set { _heroes = value; }
	}

	public CogSerializableUnit[] Units {
		get { return _units; }
		set { _units = value; }
	}

    public CogSerializableCard[] Player1Deck
    {
        get { return _player1Deck; }
        set { _player1Deck = value; }
    }

	public CogSerializableCondition[] Player1Conditions {
		get { return _player1Conditions; }
		set { _player1Conditions = value; }
	}

	public CogSerializableCondition[] Player2Conditions {
		get { return _player2Conditions; }
		set { _player2Conditions = value; }
	}

    public CogSerializableCard[] Player2Deck
    {
        get { return _player2Deck; }
        set { _player2Deck = value; }
    }

    public CogSerializableResourceTile[] ResourceTiles
    {
        get { return _resourceTiles; }
        set { _resourceTiles = value; }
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
}
