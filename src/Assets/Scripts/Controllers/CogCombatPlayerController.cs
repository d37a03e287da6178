/*
 * Represents one side in a combat. Setup sets the player number, adds a deck controller and
 * creates a drag-area group named after that number. StartGame relies on that number to pick the
 * hero spawn point, then reads the spawned hero's data to set up starting mines. Friendly and
 * enemy unit lists are fetched from CogCombatController on every access, so each query reflects
 * the current combat state. Spawn tiles keep a back-reference to this player that is set and
 * cleared as they enter and leave the spawnPoints list.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class CogCombatPlayerController : CogMonoBehaviour
{
	//--------------------------------------
	//  Inspector Setup
	//--------------------------------------
	// Basic
	public int								number;
	public long								HeroId;
	public long								UserId;
	public string							Username;
	
	// Controller/Prefab Assets
	public Object							heroPrefab;
	public CogHeroController				hero;
	public CogCombatDeckController			deckController;

	// Trackers
	public int								retryModeCount;
	public CogConstants.Faction				Faction = CogConstants.Faction.None;
	/// <summary>
	/// Percentage applied to the next unit passed to UpdateHitPoints, then reset to 100.
	/// </summary>
	public float							healthPercentOfNextSpawn = 100f;
	public List<CogShrineController>		shrines = new List<CogShrineController>();
	public List<CogSpawnTile>				spawnPoints = new List<CogSpawnTile>();

	//--------------------------------------
	//  Properties
	//--------------------------------------
	private List<CogPlayerCondition>		_playerConditions = new List<CogPlayerCondition>();
	public int[]							spentResources = new int[3];
	private static float					_defaultHitPointPercent = 100f;

	// Lists
	public List<CogUnitController> FriendlyUnitList {
		get { return CogCombatController.Instance.GetFriendlyUnitsOfPlayer(this); }
	}
	public List<CogUnitController> EnemeyUnitList {
		get { return CogCombatController.Instance.GetEnemyUnitsOfPlayer(this); }
	}

	public List<CogPlayerCondition> PlayerConditions {
		get { return _playerConditions; }
		set { _playerConditions = value; }
	}
	
	// Casting
	public CogUnitController CastingSource {
		// The hero is preferred while it is alive; otherwise the first living shrine in list order
		// is used, and null is returned when there is neither.
		get	{
			if (hero != null && !hero.IsDead())
			{
				return hero;
			}
			else
			{
				foreach (CogShrineController shrine in shrines)
				{
					if (!shrine.IsDead())
					{
						return shrine;
					}
				}
			}

			return null;
		}
	}



	//--------------------------------------
	//  Initialization
	//--------------------------------------
	protected override void Awake()
	{
	}

	public void Setup ()
	{
		// Any player other than the combat controller's playerOne is numbered 2.
		number = (this == CogCombatController.Instance.playerOne ? 1 : 2);

		// Add DeckController
		deckController = gameObject.AddComponent<CogCombatDeckController>();
		deckController.InitWithPlayer(this);

		// Create group for group spells
		CogCombatGuiController.Instance.dragArea.CreateGroup(Name(), false);
	}
	
	//--------------------------------------
	//  Callbacks
	//--------------------------------------
	public void StartGame(int heroId)
	{
	    print ("Player " + number + " has hero " + heroId);

        // A negative id skips both hero spawning and mine setup, so hero stays unset.
        if (heroId >= 0)
        {
            CogAssetController.Instance.RegisterAssetsForUnit(heroId);
            BuildHeroAtLocation((long)heroId, number == 1 ? CogMapController.Instance.MapData.HeroSpawnPointP1 : CogMapController.Instance.MapData.HeroSpawnPointP2 );

            // Give minds
            CogMapController.Instance.SetupMinesForPlayer(this, hero.UnitData.StartingGoldMines, hero.UnitData.StartingEmeraldMines, hero.UnitData.StartingAmethystMines);
        }
	}
	
	public void UpdateHitPoints (CogUnitController unit) {
		if( healthPercentOfNextSpawn != _defaultHitPointPercent) {
			// Example: 80 current HP at 50 percent gives (80 * 50) / 100 = 40; the float result is
			// truncated toward zero by the cast.
			unit.SetCurrentHitPoints((int) ((unit.GetCurrentHitPoints() * healthPercentOfNextSpawn) / _defaultHitPointPercent));
			// Resetting makes the modifier affect only one spawn.
			healthPercentOfNextSpawn = _defaultHitPointPercent;
		}
	}

	//--------------------------------------
	//  Unit Management
	//--------------------------------------
	public void BuildHeroAtLocation( long? heroId, Vector2 location ) {
		// Casting a null heroId to long throws, so callers must pass a value.
		CogCardInstance heroInstance 		= CogInventoryManager.Instance.GetHeroInstance( (long)heroId );
		hero 								= (CogHeroController)CogCombatController.Instance.SpawnUnit( this, null, heroInstance, -1, location, CogConstants.SpawnType.Deployment, true);
		// The player's faction comes from the spawned hero's data.
		Faction								= hero.UnitData.Faction;
	}

	public void RemoveHero() {
		// Unity's object bool check is also false for an already destroyed hero.
		if (hero)
		{
            // The unit is removed from combat tracking before its GameObject is destroyed.
            CogCombatController.Instance.RemoveUnit(hero);
			GameObject.Destroy(hero.gameObject);
			hero							= null;
		}
	}

    public List<ICogTargetable> GetStealthedUnits()
    {
        List<ICogTargetable> stealthedUnits = new List<ICogTargetable>();
        foreach (CogUnitController unit in FriendlyUnitList)
        {
            if (unit.Stealthed())
            {
                stealthedUnits.Add(unit);
            }
        }
        return stealthedUnits;
    }

    public List<Vector2> GetStealthedUnitTiles()
    {
        List<Vector2> stealthedUnitTiles = new List<Vector2>();
        foreach (CogUnitController unit in FriendlyUnitList)
        {
            if (unit.Stealthed())
            {
                // A stealthed unit may cover several tiles, and all of them are added.
                stealthedUnitTiles.AddRange(unit.GetOccupiedTiles());
            }
        }
        return stealthedUnitTiles;
    }

	// Spawn points
	public void AddSpawnPoint(CogSpawnTile spawnPoint)
	{
		// Duplicate adds are ignored, so the owner is only assigned on the first add.
		if ( ! spawnPoints.Contains(spawnPoint))
		{
			spawnPoints.Add(spawnPoint);
			spawnPoint.player		= this;
		}
	}
	
	public void RemoveSpawnPoint(CogSpawnTile spawnPoint)
	{
		if (spawnPoints.Contains(spawnPoint))
		{
			spawnPoints.Remove(spawnPoint);
			// The owner is cleared only for tiles this player actually held.
			spawnPoint.player		= null;
		}
	}

	public List<CogSpawnTile> GetEmptySpawnTiles()
	{
		List<CogSpawnTile> emptySpawnPoints = new List<CogSpawnTile>();

		foreach (CogSpawnTile spawnPoint in spawnPoints)
		{
			if ( ! spawnPoint.IsOccupied()) emptySpawnPoints.Add(spawnPoint);
		}

		return emptySpawnPoints;
	}

	public CogSpawnTile GetSpawnTile(Vector2 tile)
	{
		foreach (CogSpawnTile spawnPoint in spawnPoints)
		{
			// Returns the first matching spawn point in list order, or null when none matches.
			if (spawnPoint.currentTile == tile) return spawnPoint;
		}
		
		return null;
	}

	public List<Vector2> GetOccupiedTiles(List<ICogTargetable> ignoreUnits = null)
	{
		List<Vector2> tiles = new List<Vector2>();

		foreach (CogUnitController unit in FriendlyUnitList)
		{
			// Friendly units add only their single GetTile position, while the hero below adds
			// every tile it occupies.
			if (ignoreUnits == null || (! ignoreUnits.Contains(unit))) tiles.Add(unit.GetTile());
		}

		if (hero != null)
		{
			if (ignoreUnits == null || (! ignoreUnits.Contains(hero))) tiles.AddRange(hero.GetOccupiedTiles());
		}

		return tiles;
	}

	//--------------------------------------
	//  Convenience Methods
	//--------------------------------------
	public string Name() {
		// The player number as text, also used as the drag-area group key in Setup.
		return number.ToString();
	}

	public override string ToString ()
	{
		string p = base.ToString();
		return p + " " + Name () + "  " + Username;
	}
}
