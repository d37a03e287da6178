using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SmoothMoves;
using System;

/// <summary>
/// Static grid helpers. Tiles are Vector2 values with whole-number coordinates, x as column and y
/// as row, and all ranges use Manhattan distance.
/// </summary>
public class CogCombatUtil : CogMonoBehaviour {
	/// <summary>
	/// Number of samples taken along a line-of-sight segment. It is a float so it can divide a
	/// Vector2 directly.
	/// </summary>
	protected static float losTestPoints = 100f;

	/// <summary>
	/// Only the four orthogonal steps, so path lengths on an open board equal Manhattan distance.
	/// </summary>
	protected static Vector2[] Actions() {
		// Defines possible movement for units
		// Right, Down, Left, Up
		return new Vector2[] { new Vector2(1, 0), new Vector2(0, 1), new Vector2(-1, 0), new Vector2(0, -1) };
	}

	/// <summary>
	/// Column-major order: 3 columns by 2 rows yield (0,0),(0,1),(1,0),(1,1),(2,0),(2,1). Callers
	/// that reverse this list depend on that order.
	/// </summary>
	public static List<Vector2> GetPlayableTiles() {
		List<Vector2> playableTiles = new List<Vector2>();
		for (int width = 0; width < CogMapController.Instance.playableColumns; width++) {
			for (int height = 0; height < CogMapController.Instance.playableRows; height++) {
				playableTiles.Add(new Vector2(width, height));
			}
		}

		return playableTiles;
	}

	public static List<Vector2> GetTilesInRange(Vector2 start, int range) {
		List<Vector2> tileList = new List<Vector2>();
		tileList.Add(start);

		return GetTilesInRange(tileList, range);
	}

	/// <summary>
	/// Union of Manhattan diamonds around each start tile, clipped to the map and free of
	/// duplicates, with start tiles included at distance 0. For example, start (2,2) with range 1
	/// gives (1,2),(2,1),(2,2),(2,3),(3,2). A negative range gives an empty list.
	/// </summary>
	public static List<Vector2> GetTilesInRange(List<Vector2> start, int range) {
		// Gets the tiles in range disregarding terrain for things like spells and abilities
		List<Vector2> tilesInRange = new List<Vector2>();
		List<Vector2> allTiles = GetPlayableTiles();

		foreach (Vector2 tile in allTiles) {
			foreach (Vector2 startTile in start) {
				if (TilesAreWithinRange(startTile, tile, range) && !tilesInRange.Contains(tile)) {
					tilesInRange.Add(tile);
				}
			}
		}

		return tilesInRange;
	}

	/// <summary>
	/// Picks the blocked tiles by movement type, then searches from start. A null unit gets an
	/// empty blocked list apart from traps.
	/// </summary>
	public static tileRangeInfo GetTileRangeInfo(CogUnitController unit, Vector2 start, bool includeTraps = false, bool affectingTrapsOnly = false) {
		// Movement
		// This method is based on A* Pathfinding, Dijkstra
		List<Vector2> blockedTiles;

		// Figure out which tiles are blocked for this unit
		if (unit != null) {
			blockedTiles = new List<Vector2>();
			if (unit.CurrentMovementType == CogConstants.MovementType.Fly) {
				blockedTiles.AddRange(FlyingUnitLocations());
			} else if (unit.CurrentMovementType != CogConstants.MovementType.Walk) {
				// Charge and other combinations do not have restricted terrain movement
				blockedTiles.AddRange(unit.GetOccupiedTiles());
			} else {
				// Invisible units shouldn't block tiles if you are ground
				blockedTiles = OccupiedGroundTiles(unit, false, true, true);
				// Stealthed units of both sides are dropped above; only the walker's own side's
				// stealthed units are added back. Enemy stealthed units therefore never block a
				// walker.
				List<ICogTargetable> stealthedUnits = unit.ControllingPlayer.GetStealthedUnits();
				foreach (ICogTargetable stealthedUnit in stealthedUnits) {
					blockedTiles.AddRange(stealthedUnit.GetOccupiedTiles());
				}
			}
		} else {
			blockedTiles = OccupiedGroundTiles(unit);
		}

		// With affectingTrapsOnly, only traps for which TrapAffectsUnit(unit) is true block.
		if (includeTraps) {
			if (affectingTrapsOnly) {
				blockedTiles.AddRange(GetTrapLocationsAffectingUnit(unit));
			} else {
				blockedTiles.AddRange(GetTrapLocations());
			}
		}

		return GetTileRangeInfo(unit, start, blockedTiles);
	}

	public static List<Vector2> FlyingUnitLocations() {
		List<Vector2> flyingUnitLocations = new List<Vector2>();
		foreach (CogUnitController unit in CogCombatController.Instance.GetPlayerOneUnitList()) {
			if (unit.CurrentMovementType == CogConstants.MovementType.Fly) {
				flyingUnitLocations.AddRange(unit.GetOccupiedTiles());
			}
		}

		foreach (CogUnitController unit in CogCombatController.Instance.GetPlayerTwoUnitList()) {
			if (unit.CurrentMovementType == CogConstants.MovementType.Fly) {
				flyingUnitLocations.AddRange(unit.GetOccupiedTiles());
			}
		}

		return flyingUnitLocations;
	}

	public static List<Vector2> HeroLocations() {
		List<Vector2> heroTiles = new List<Vector2>();
		if (CogCombatController.Instance.playerOne.hero != null && !CogCombatController.Instance.playerOne.hero.IsDead()) {
			heroTiles.AddRange(CogCombatController.Instance.playerOne.hero.GetOccupiedTiles());
		}
		if (CogCombatController.Instance.playerTwo.hero != null && !CogCombatController.Instance.playerTwo.hero.IsDead()) {
			heroTiles.AddRange(CogCombatController.Instance.playerTwo.hero.GetOccupiedTiles());
		}

		return heroTiles;
	}

	/// <summary>
	/// Uniform-cost Dijkstra with no range limit. It fills tileDistance with step counts and
	/// cameFrom with predecessors for every reachable tile; unreachable tiles have no entry. The
	/// start tile itself is never checked against blockedTiles. For example, from (0,0) on an empty
	/// 3x3 map, (2,2) gets distance 4.
	/// </summary>
	public static tileRangeInfo GetTileRangeInfo(CogUnitController unit, Vector2 start, List<Vector2> blockedTiles) {
		// This method is based on A* Pathfinding, Dijkstra
		tileRangeInfo ti = new tileRangeInfo();
		ti.cameFrom = new Dictionary<Vector2, Vector2>();
		ti.tileDistance = new Dictionary<Vector2, int>();
		ti.closedSet = new List<Vector2>();

		List<Vector2> openSet = new List<Vector2>();
		openSet.Add(start);
		ti.tileDistance.Add(start, 0);

		while (openSet.Count > 0) {
			// Ensure that only valid moves are added to the route
			// fScore is replaced with distances[currentNode] due to not having an updated heuristic
			Vector2 currentNode = openSet[0];
			// Linear scan for the lowest distance. Strict < keeps the earliest-added node on ties.
			foreach (Vector2 node in openSet) {
				if (GetDistanceForTile(node, ti.tileDistance) < GetDistanceForTile(currentNode, ti.tileDistance)) {
					currentNode = node;
				}
			}

			openSet.Remove(currentNode);
			ti.closedSet.Add(currentNode);

			// Go through all of the possible neighbors and add valid ones
			foreach (Vector2 neighbor in GetNeighbors(unit, currentNode, blockedTiles)) {
				// The "move cost" for us is 1, adding a heuristic would go here
				if (ti.closedSet.Contains(neighbor)) {
					continue;
				}

				float neighborDistance = GetDistanceForTile(currentNode, ti.tileDistance) + 1;
				// A tile not yet seen reads as 999, so it always passes. Because the test is <=,
				// an equal-length route found later replaces the stored predecessor.
				if (neighborDistance <= GetDistanceForTile(neighbor, ti.tileDistance) || !openSet.Contains(neighbor)) {
					if (!openSet.Contains(neighbor)) {
						openSet.Add(neighbor);
					}

					// Remove then Add is needed because Dictionary.Add throws on an existing key.
					if (ti.tileDistance.ContainsKey(neighbor)) {
						ti.tileDistance.Remove(neighbor);
					}
					ti.tileDistance.Add(neighbor, (int) neighborDistance);

					if (ti.cameFrom.ContainsKey(neighbor)) {
						ti.cameFrom.Remove(neighbor);
					}
					ti.cameFrom.Add(neighbor, currentNode);
				}
			}
		}

		return ti;
	}

	/// <summary>
	/// Neighbour order (right, down, left, up) decides which equal-cost route is kept.
	/// </summary>
	protected static List<Vector2> GetNeighbors(CogUnitController movingUnit, Vector2 currentNode, List<Vector2> blockedTiles) {
		List<Vector2> neighbors = new List<Vector2>();

		// Each of the four actions in the map constant
		// for each direction other considerations need to be made
		// for example, diagonal moves would go here as well
		foreach (Vector2 action in Actions()) {
			Vector2 newNeighbor = currentNode + action;
			if (TileIsValid(movingUnit, newNeighbor, blockedTiles)) {
				neighbors.Add(newNeighbor);
			}
		}
		return neighbors;
	}

	/// <summary>
	/// A unit's whole footprint, anchored at position, must be on the map and unblocked. A null
	/// unit tests the single tile.
	/// </summary>
	protected static bool TileIsValid(CogUnitController movingUnit, Vector2 position, List<Vector2> blockedTiles) {
		List<Vector2> itemsToEvaluate = new List<Vector2>();

		// Null is like a spell or some sort of ability that doesn't care about terrain
		if (movingUnit == null) {
			itemsToEvaluate.Add(position);
		} else {
			itemsToEvaluate.AddRange(movingUnit.GetOccupiedTiles(position));
		}

		foreach (Vector2 tile in itemsToEvaluate) {
			// If the tile is not on the map, or it is blocked
			// we return that there is not a valid tile here
			if (!TileIsInMap(tile) || blockedTiles.Contains(tile)) {
				return false;
			}
		}

		// If it isn't blocked and is on the map, then it's valid
		return true;
	}

	/// <summary>
	/// 999 marks a tile with no recorded distance, so real distances must stay below it.
	/// tileRangeInfo.GetTileDistance uses int.MaxValue for the same case.
	/// </summary>
	public static int GetDistanceForTile(Vector2 tile, Dictionary<Vector2, int> distances) {
		return distances.ContainsKey(tile) ? distances[tile] : 999;
	}

	/// <summary>
	/// Picks the empty spawn tile nearest to any hero tile, keeping the first on ties. It returns
	/// (0,0) when no spawn tile is empty, which looks like a real tile; check
	/// IsThereAnEmptySpawnTile first.
	/// </summary>
	public static Vector2 GetClosestEmptySpawnTile(CogCombatPlayerController player) {
		Vector2 closestPosition = Vector2.zero;
		int shortestDistance = -1;
		if (player.hero != null) {
			foreach (CogSpawnTile tile in player.GetEmptySpawnTiles()) {
				List<Vector2> heroTiles = player.hero.GetOccupiedTiles();
				foreach (Vector2 heroTile in heroTiles) {
					int distance = DistanceBetweenTiles(heroTile, tile.CurrentTile);
					if (shortestDistance == -1 || distance < shortestDistance) {
						closestPosition = tile.CurrentTile;
						shortestDistance = distance;
					}
				}
			}
		} else {
			// Shrine land, if we don't have a hero to go off of we just use the first shrine
			CogShrineController shrine = null;
			foreach (CogShrineController value in player.shrines) {
				shrine = value;
				break;
			}
			foreach (CogSpawnTile tile in player.GetEmptySpawnTiles()) {
				List<Vector2> shrineTiles = shrine.GetOccupiedTiles();
				foreach (Vector2 shrineTile in shrineTiles) {
					int distance = DistanceBetweenTiles(shrineTile, tile.CurrentTile);
					if (shortestDistance == -1 || distance < shortestDistance) {
						closestPosition = tile.CurrentTile;
						shortestDistance = distance;
					}
				}
			}
		}
		return closestPosition;
	}

	public static bool IsThereAnEmptySpawnTile(CogCombatPlayerController player) {
		return (player.GetEmptySpawnTiles().Count > 0);
	}

	public enum UnitListScope {
		Friendly,
		Enemy,
		All
	};

	/// <summary>
	/// Distances are measured from every tile the unit occupies. With isCard, the owning player's
	/// shrine tiles become extra sources.
	/// </summary>
	public static unitRangeInfo GetUnitsInRangeOfUnit(CogUnitController unit, int range, UnitListScope scope, bool respectLineOfSight, bool selfTargetable, bool includeShrines = true, bool isCard = false) {
		List<ICogTargetable> validUnits = CogCombatUtil.GetUnitList(unit.ControllingPlayer, scope, includeShrines);

		return GetUnitsInRange(unit, unit.GetOccupiedTiles(), range, validUnits, respectLineOfSight, selfTargetable, isCard);
	}

	public static unitRangeInfo GetMinesInRangeOfUnit(CogUnitController unit, int range, UnitListScope scope, bool respectLineOfSight, bool selfTargetable) {
		List<ICogTargetable> validUnits = CogCombatUtil.GetMineList(unit.ControllingPlayer, scope);

		return GetUnitsInRange(unit, unit.GetOccupiedTiles(), range, validUnits, respectLineOfSight, selfTargetable, false);
	}

	public static List<ICogTargetable> GetUnitsInRange(Vector2 sourceLocation, int range, bool includeShrines, bool isCard) {
		List<ICogTargetable> validUnits = CogCombatUtil.GetUnitList(null, CogCombatUtil.UnitListScope.All, includeShrines);
		return GetUnitsInRange(sourceLocation, range, validUnits, isCard);
	}

	public static List<ICogTargetable> GetUnitsInRange(Vector2 sourceLocation, int range, List<ICogTargetable> validUnits, bool isCard) {
		List<Vector2> vectors = new List<Vector2>();
		vectors.Add(sourceLocation);
		return GetUnitsInRange(null, vectors, range, validUnits, false, false, isCard).allowedUnits;
	}

	/// <summary>
	/// A unit is in range when any of its tiles is within range of any source tile. For example,
	/// from (0,0) with range 2, a unit on (2,1),(3,1) is out (distances 3 and 4), but one on (1,1)
	/// is in.
	/// </summary>
	public static unitRangeInfo GetUnitsInRange(CogUnitController sourceUnit, List<Vector2> sourceLocation, int range, List<ICogTargetable> validUnits, bool respectLineOfSight, bool selfTargetable, bool isCard) {
		// Actions may have ranges that are not based on movement ranges and do not account for terrain (Cards, or abilities)
		/*
		 * For each unit in validUnits
		 *		For each tile selected
		 *			get distance to source location's tile
		 *			if <= range
		 *				allowedUnits.add(unit)
		 * */
		if (sourceUnit != null && isCard) {
			// AddRange writes into the list the caller passed. A caller that keeps using that list
			// afterwards also sees the shrine tiles.
			foreach (CogShrineController shrine in sourceUnit.OwningPlayer.shrines) {
				sourceLocation.AddRange(shrine.GetOccupiedTiles());
			}
		}
			
		unitRangeInfo ti = new unitRangeInfo();
		ti.allowedUnits = new List<ICogTargetable>();
		ti.blockedUnits = new List<ICogTargetable>();

		// Make a list of valid targets, these will probably include friendlies, enemies, and terrain
		Dictionary<ICogTargetable, List<Vector2>> candidateUnits = new Dictionary<ICogTargetable, List<Vector2>>(); // unit, valid tiles
		foreach (ICogTargetable unit in validUnits) {
			// When sourceUnit is set, every entry in validUnits must be a unit controller, or this
			// cast throws.
			if (sourceUnit == null || (CogUnitController) unit != sourceUnit || selfTargetable) {
				// Find if there are valid tiles
				List<Vector2> validTiles = new List<Vector2>();
				foreach (Vector2 tileSelected in sourceLocation) {
					foreach (Vector2 tileTargeted in unit.GetOccupiedTiles()) {
						if (TilesAreWithinRange(tileSelected, tileTargeted, range) && !validTiles.Contains(tileTargeted)) {
							validTiles.Add(tileTargeted);
						}
					}
				}

				if (validTiles.Count > 0) {
					candidateUnits[unit] = validTiles;
				}
			}
		}

		foreach (KeyValuePair<ICogTargetable, List<Vector2>> kvp in candidateUnits) {
			bool posOk = true;

			if (posOk) {
				if (!ti.allowedUnits.Contains(kvp.Key)) {
					ti.allowedUnits.Add(kvp.Key);
				}
			} else {
				if (!ti.blockedUnits.Contains(kvp.Key)) {
					ti.blockedUnits.Add(kvp.Key);
				}
			}
		}

		return ti;
	}

	/// <summary>
	/// True if any tile of sourceUnit has a clear line to any candidate tile. The attacker and the
	/// target are never treated as blockers.
	/// </summary>
	protected static bool LosShotExists(ICogTargetable attacker, ICogTargetable sourceUnit, KeyValuePair<ICogTargetable, List<Vector2>> target) {
		List<ICogTargetable> ignoreUnits = new List<ICogTargetable>();
		ignoreUnits.Add(attacker);
		ignoreUnits.Add(target.Key);

		bool posAttackFound = false;
		foreach (Vector2 sourceTile in sourceUnit.GetOccupiedTiles()) {
			foreach (Vector2 tile in target.Value) {
				if (IsLosBetweenPoints(sourceUnit, sourceTile, tile, ignoreUnits)) {
					posAttackFound = true;
				}
			}
		}
		return posAttackFound;
	}

	/// <summary>
	/// Samples the segment from sourceUnit's tile in 100 equal steps, rounding each point to a
	/// tile, and skips tile1 and tile2. For example, from (0,0) to (4,0) it tests
	/// (1,0),(2,0),(3,0). Math.Round rounds halves to even, so 2.5 becomes 2.
	/// </summary>
	protected static bool IsLosBetweenPoints(ICogTargetable sourceUnit, Vector2 tile1, Vector2 tile2, List<ICogTargetable> ignoreUnits) {
		// our test points are every tile between the source unit and the targeted tile
		// at a granularity of losTestPoints - 1
		// so first calculate the difference vectors between t1 and t2 column wise, and row wise
		Vector2 totalDiff = tile2 - tile1;

		// then divide those by the number of points to test between the source unit and the target tile
		Vector2 eachTestPoint = totalDiff / losTestPoints;

		// Build a list of unique tiles to test, don't test the start or end tile
		List<Vector2> testTiles = new List<Vector2>();
		for (int pointIndex = 0; pointIndex < losTestPoints; pointIndex++) {
			Vector2 testPointOnMap = sourceUnit.GetTile() + ((float) pointIndex * eachTestPoint);

			// round to closest whole
			testPointOnMap.x = (int) Math.Round(testPointOnMap.x);
			testPointOnMap.y = (int) Math.Round(testPointOnMap.y);

			if (testPointOnMap == tile1 || testPointOnMap == tile2) {
				continue;
			}
			if (!testTiles.Contains(testPointOnMap)) {
				testTiles.Add(testPointOnMap);
			}
		}

		// LOS is broken if a unit is anywhere in that path
		bool blocked = false;
		foreach (Vector2 testTile in testTiles) {
			// The source's own side is skipped and mines are ignored. Enemy units, including
			// stealthed ones, and neutral anchor tiles block. sourceUnit must be a unit controller
			// for this cast.
			List<Vector2> groundTiles = OccupiedGroundTiles(((CogUnitController) sourceUnit).ControllingPlayer, ignoreUnits, true, true, false);
			if (!TileIsInMap(testTile) || groundTiles.Contains(testTile)) {
				blocked = true;
			}
		}

		return !blocked;
	}

	/**
	 * Gets any selected deck cards that match the criteria the user has selected
	 * **/
	public static List<ICogTargetable> GetDeckTargets(CogCombatPlayerController controllingPlayer, CogCardSelectionProperties cardSelectionProperties, CardSource cardSource = CardSource.Deck, CogCardInstance.CardState stateForCardsFromGraveyard = CogCardInstance.CardState.InHand) {
		// For the graveyard source, the chosen cards are removed from the graveyard as soon as
		// they are selected.
		List<ICogTargetable> randomTargets = new List<ICogTargetable>();
		if (cardSource == CardSource.Deck) {
			randomTargets = controllingPlayer.deckController.GetCardsInDeckWithCriteria(cardSelectionProperties);
		} else if (cardSource == CardSource.Graveyard) {
			randomTargets = controllingPlayer.deckController.RemoveCardFromGraveyard(cardSelectionProperties.numberToDraw, cardSelectionProperties.cardType, stateForCardsFromGraveyard);
		} else {
			// Get random cards from the hand and return them
			List<CogCombatCardBehavior> handController = controllingPlayer.deckController.GetHand();
			// Sorting first makes the chosen indexes independent of the hand's current order.
			handController.Sort();

			List<int> alreadyDrawnIndex = new List<int>();
			// Picks min(numberToDraw, hand size) distinct cards. For example, a hand of 3 with
			// numberToDraw 5 returns all three in random order, and numberToDraw 0 returns none.
			while (alreadyDrawnIndex.Count < cardSelectionProperties.numberToDraw && handController.Count - alreadyDrawnIndex.Count > 0) {
				// Make sure we don't find the same card twice
				int randomCardIndex = -1;
				// Repeats until it gets an unused index. RandomRange(0, Count) must return indexes
				// inside the hand.
				do {
					randomCardIndex = CogCombatController.Instance.RandomRange(0, handController.Count);
				} while (alreadyDrawnIndex.Contains(randomCardIndex));
				alreadyDrawnIndex.Add(randomCardIndex);
			}

			// Once we select them, we retrieve them in the order they were drawn
			randomTargets = new List<ICogTargetable>();
			foreach (int index in alreadyDrawnIndex) {
				CogCombatCardBehavior card = handController[index];
				randomTargets.Add(new CogCardTargetable(card));
			}
		}

		return randomTargets;
	}

	/// <summary>
	/// The nearest target to previousTarget. Both must be ICogMapOccupiable. previousTarget itself,
	/// if listed, is at distance 0 and wins. An empty list returns null.
	/// </summary>
	public static ICogTargetable GetNextClosestTargetInList(ICogTargetable previousTarget, List<ICogTargetable> affectedUnitList) {
		int nextClosestDistance = 999;
		ICogTargetable nextClosest = null;
		foreach (ICogTargetable target in affectedUnitList) {
			int currentDistance = CogCombatUtil.DistanceBetweenTiles((ICogMapOccupiable) target, (ICogMapOccupiable) previousTarget);
			// With <=, the last of several equally near targets wins.
			if (currentDistance <= nextClosestDistance) {
				nextClosestDistance = currentDistance;
				nextClosest = target;
			}
		}

		return nextClosest;
	}

	/// <summary>
	/// Searches both players and neutral units. Returns null with a warning when no unit matches.
	/// </summary>
	public static CogUnitController GetUnitByUnitInstanceID(int unitInstanceID) {
		List<ICogTargetable> validUnits = CogCombatUtil.GetUnitList(null, UnitListScope.All);
		foreach (ICogTargetable unit in validUnits) {
			if (unit is CogUnitController && ((CogUnitController) unit).UnitInstanceId == unitInstanceID) {
				return (CogUnitController) unit;
			}
		}
		Debug.LogWarning("[WARN] Could not Find unit with instance ID: " + unitInstanceID);
		return null;
	}

	/// <summary>
	/// Friendly means units of the given player. Enemy means units of any player slot that is not
	/// it, so a null player with Enemy returns both sides and Friendly returns none.
	/// </summary>
	public static List<ICogTargetable> GetUnitList(CogCombatPlayerController player, UnitListScope scope, bool includeShrines = true, bool includeHeroes = true, bool includeNeutral = true) {
		List<ICogTargetable> validUnits = new List<ICogTargetable>();
		for (int playerIndex = 1; playerIndex <= 2; playerIndex++) {
			if (scope == UnitListScope.All || (player == CogCombatController.Instance.GetPlayer(playerIndex) && scope == UnitListScope.Friendly) || (player != CogCombatController.Instance.GetPlayer(playerIndex) && scope == UnitListScope.Enemy)) {
				List<CogUnitController> playableUnits = CogCombatController.Instance.GetPlayerUnitList(playerIndex);
				foreach (CogUnitController playableUnit in playableUnits) {
					if (!includeShrines && playableUnit is CogShrineController) {
						continue;
					} else if (!includeHeroes && playableUnit is CogHeroController) {
						continue;
					}
					if (!validUnits.Contains(playableUnit)) {
						validUnits.Add(playableUnit);
					}
				}
			}
		}

		// Neutral units are added for every scope, including Friendly, and are not filtered by
		// includeShrines or includeHeroes.
		if (includeNeutral) {
			List<CogUnitController> neutralUnits = CogCombatController.Instance.GetNeutralUnitList();
			foreach (CogUnitController neutralUnit in neutralUnits) {
				if (!validUnits.Contains(neutralUnit)) {
					validUnits.Add(neutralUnit);
				}
			}
		}

		return validUnits;
	}

	/// <summary>
	/// Unowned mines count as Friendly. A non-null player also sees them as Enemy, because their
	/// owner differs. countOnlyProducing keeps only mines whose Progress equals 2.
	/// </summary>
	public static List<ICogTargetable> GetMineList(CogCombatPlayerController player, UnitListScope scope, bool countOnlyProducing = false) {
		List<ICogTargetable> selectedMines = new List<ICogTargetable>();
		foreach (CogMineController mineController in CogMapController.Instance.mines) {
			if ((scope == UnitListScope.All || (mineController.OwningPlayer == player || mineController.OwningPlayer == null) && scope == UnitListScope.Friendly) ) {
				if (!countOnlyProducing || (countOnlyProducing && mineController.Progress == 2)) {
					selectedMines.Add(mineController);
				}
			} else if ((scope == UnitListScope.All || (mineController.OwningPlayer != player && scope == UnitListScope.Enemy))) {
				if (!countOnlyProducing || (countOnlyProducing && mineController.Progress == 2)) {
					selectedMines.Add(mineController);
				}
			}
		}
		return selectedMines;
	}

	public static List<Vector2> GetMineLocations(CogCombatPlayerController player, UnitListScope scope, bool countOnlyProducing = false) {
		List<ICogTargetable> mines = GetMineList(player, scope, countOnlyProducing);
		List<Vector2> mineLocations = new List<Vector2>();
		foreach (ICogTargetable mine in mines) {
			mineLocations.Add(mine.GetTile());
		}
		return mineLocations;
	}

	/// <summary>
	/// A null ignoreUnit returns an empty list, which means nothing is blocked, not everything.
	/// </summary>
	public static List<Vector2> OccupiedGroundTiles(ICogTargetable ignoreUnit, bool ignoreMines = false, bool ignoreTraps = true, bool ignoreStealthed = false) {
		if (ignoreUnit == null) {
			return new List<Vector2>();
		}
		List<ICogTargetable> ignoreUnits = new List<ICogTargetable>();
		ignoreUnits.Add(ignoreUnit);
		return OccupiedGroundTiles(null, ignoreUnits, ignoreMines, ignoreTraps, ignoreStealthed);
	}

	/// <summary>
	/// Tiles are returned with possible duplicates; callers only test membership.
	/// </summary>
	public static List<Vector2> OccupiedGroundTiles(CogCombatPlayerController ignorePlayer, List<ICogTargetable> ignoreUnits, bool ignoreMines = false, bool ignoreTraps = true, bool ignoreStealthed = false) {
		// These units cannot pass, so we add units for the targeting player, the
		// hero's they control, all available mines (they are places you can spawn too)
		List<Vector2> blockedTiles = new List<Vector2>();
		// This appends to the caller's ignoreUnits list, so a reused list keeps the stealthed
		// units.
		if (ignoreStealthed) {
			ignoreUnits.AddRange(CogCombatController.Instance.playerOne.GetStealthedUnits());
			ignoreUnits.AddRange(CogCombatController.Instance.playerTwo.GetStealthedUnits());
		}
		if (ignorePlayer != CogCombatController.Instance.playerOne) {
			blockedTiles.AddRange(CogCombatController.Instance.playerOne.GetOccupiedTiles(ignoreUnits));
		}
		if (ignorePlayer != CogCombatController.Instance.playerTwo) {
			blockedTiles.AddRange(CogCombatController.Instance.playerTwo.GetOccupiedTiles(ignoreUnits));
		}

		if (!ignoreMines) {
			foreach (CogMineController mine in CogMapController.Instance.mines) {
				blockedTiles.Add(mine.GetTile());
			}
		}

		if (!ignoreTraps) {
			blockedTiles.AddRange(GetTrapLocations());
		}

		// Neutral units always block, even if listed in ignoreUnits, and only at their anchor
		// tile.
		foreach (CogUnitController neutralUnit in CogCombatController.Instance.GetNeutralUnitList()) {
			blockedTiles.Add(neutralUnit.GetTile());
		}

		return blockedTiles;
	}

	/// <summary>
	/// Same as Math.Min(limit, available) floored at 0. For example, limit 5 with 3 available gives
	/// 3.
	/// </summary>
	public static int FindMaxSpend(int limit, CogConstants.ResourceType resourceType) {
		int currentAmount = CogGamePhaseController.Instance.GetAmountOfAvailableResources(resourceType);
		int uselessCost = 0;
		while (limit > 0 && currentAmount > 0) {
			limit--;
			currentAmount--;
			uselessCost++;
		}

		return uselessCost;
	}

	public static bool SpendNeutralResources(int neutralCost, CogUnitController sourceUnit, CogActivatedAbility activatedAbility = null, string serializedAction = null) {

		// Only logs; the main resource type is still looked up for a null unit.
		if (sourceUnit == null) {
			Debug.LogError("[Error] Null Source Unit while trying to spend Neutral Resources");
		}
		// The resource type we are going to use first is their main one
		CogConstants.ResourceType mainResourceType = CogUtil.GetMainResourceType(sourceUnit);
		return CogCombatUtil.SpendNeutralResources(neutralCost, mainResourceType, activatedAbility, serializedAction);
	}

	/// <summary>
	/// Other resources pay first and the main one last. For example, cost 4 with main Gold and
	/// Emerald 1, Amethyst 2, Gold 5 available spends Emerald 1, Amethyst 2, Gold 1. Nothing is
	/// deducted until SpendResources.
	/// </summary>
	public static bool SpendNeutralResources(int neutralCost, CogConstants.ResourceType mainResourceType, CogActivatedAbility activatedAbility = null, string serializedAction = null) {
		// Resources other than the main one are spent first, the main resource type is spent last
		if (neutralCost < 1) {
			// A cost below 1 counts as paid without spending anything.
			Debug.LogError("[ERROR] Attempting to spend less than 1 neutral resource");
			return true;
		}

		// Record of aggregate spending
		int[] resourcesSpent = new int[3];

		// Cost of all resources that are not the main resource type
		foreach (CogConstants.ResourceType resourceType in Enum.GetValues(typeof(CogConstants.ResourceType))) {
			if (resourceType == CogConstants.ResourceType.None || resourceType == CogConstants.ResourceType.Invalid || resourceType == mainResourceType) {
				continue;
			}

			int amountToSpend = CogCombatUtil.FindMaxSpend(neutralCost, resourceType);
			// Index (int)type - 1 requires Gold, Emerald and Amethyst to be 1, 2 and 3, matching
			// SpendResources' index order. A fourth real resource type would overflow this array.
			resourcesSpent[(int)resourceType - 1] = amountToSpend;

			neutralCost -= amountToSpend;
		}

		// Main Resource Type Cost
		if (neutralCost > 0 && mainResourceType != CogConstants.ResourceType.Invalid) {
			int amountToSpend = CogCombatUtil.FindMaxSpend(neutralCost, mainResourceType);
			neutralCost -= amountToSpend;
			resourcesSpent[(int)mainResourceType - 1] = amountToSpend;
		}

		// Not enough resources: returns false before anything is spent.
		if (neutralCost > 0) {
			return false;
		} 

		return SpendResources(resourcesSpent, activatedAbility, serializedAction);
	}

	/// <summary>
	/// Index 0 is Gold, 1 Emerald, 2 Amethyst. The phase controller takes them in the reverse
	/// order.
	/// </summary>
	public static bool SpendResources(int[] resourcesToSpend, CogActivatedAbility activatedAbility = null, string serializedAction = null) {
		// Spent amounts are indexed Gold, Emerald, Amethyst
		bool resourcesPaid = CogGamePhaseController.Instance.SpendResources(resourcesToSpend[2],
			resourcesToSpend[1], resourcesToSpend[0]);

		// The notification, the amounts recorded on the ability and the serialized action all
		// happen only when payment succeeded.
		if (resourcesPaid) {
			// Update the maximum resource types
			CogNotificationController.Instance.SendNotification("cogPhaseInfoUpdated");

			// Store amount paid on certain cards to allow activations for player AI
			if (activatedAbility != null) {
				activatedAbility.AmethystSpentForNeutralCosts = resourcesToSpend[2];
				activatedAbility.EmeraldSpentForNeutralCosts = resourcesToSpend[1];
				activatedAbility.GoldSpentForNeutralCosts = resourcesToSpend[0];
			}
			if (serializedAction != null) {
				CogCombatSerializationController.Instance.AddAction(new CogSerializableSpendResourceAction(resourcesToSpend, serializedAction), false);
			}
		}

		return resourcesPaid;
	}

	/// <summary>
	/// Unknown factions log an error and fall back to Gold.
	/// </summary>
	public static CogConstants.ResourceType GetDefaultResourceType(CogConstants.Faction faction) {
		// Gives a default resource type for faction types whenever one is needed
		if (faction == CogConstants.Faction.Briarwood) {
			return CogConstants.ResourceType.Emerald;
		} else if (faction == CogConstants.Faction.Embercult) {
			return CogConstants.ResourceType.Amethyst;
		} else if (faction == CogConstants.Faction.Stonehold) {
			return CogConstants.ResourceType.Gold;
		} else {
			Debug.LogError("Could not find default resource type for faction" + faction);
			return CogConstants.ResourceType.Gold;
		}
	}

	public static CogMineController GetMineByInstanceID(int mineInstanceID) {
		foreach (CogMineController mine in CogMapController.Instance.mines) {
			if (mine.UnitInstanceId == mineInstanceID) {
				return mine;
			}
		}
		return null;
	}

	public static List<Vector2> GetTrapLocations() {
		List<Vector2> trapLocations = new List<Vector2>();
		foreach (CogTrapTile trapTile in CogMapController.Instance.traps) {
			trapLocations.Add(trapTile.CurrentTile);
		}
		return trapLocations;
	}

	public static List<Vector2> GetTrapLocationsAffectingUnit(CogUnitController unit) {
		List<Vector2> trapLocations = new List<Vector2>();
		foreach (CogTrapTile trapTile in CogMapController.Instance.traps) {
			if (trapTile.TrapAffectsUnit(unit)) {
				trapLocations.Add(trapTile.CurrentTile);
			}
		}
		return trapLocations;
	}

	/// <summary>
	/// Only the first modifier found is set. A null target leaves it unchanged.
	/// </summary>
	public static void ApplyEffectModifiers(GameObject effect, GameObject target) {
		CogEffectModifier modifier = effect.GetComponentInChildren<CogEffectModifier>();
		if (modifier != null && target != null) {
			modifier.targetObject = target;
		}
	}

	public static void AttachEffectToTile(GameObject effect, Vector2 tile) {
		Vector3 pos = CogMapController.Instance.GetPositionForEntry(tile, 10f);
		// Card Effects are built with scale behaviors
		CogScaleTransformBehavior scaleParent = effect.GetComponent<CogScaleTransformBehavior>();
		if (scaleParent != null) {
			scaleParent.SetLocalPosition(pos);
		} else {
			effect.transform.localPosition = pos;
		}

		effect.transform.parent = CogMapController.Instance.transform.FindChild("Units");
		CogUtil.ChangeDisplayLayer(effect.transform, CogConstants.DisplayLayers.MAP_OBJECTS);
		ApplyEffectModifiers(effect, null);
	}

	public static GameObject BuildEffectAtTile(string path, Vector2 tile) {
		GameObject effect = (GameObject) UnityEngine.Object.Instantiate(Resources.Load(path));
		if (effect != null) {
			CogCombatUtil.AttachEffectToTile(effect, tile);
		} else {
			Debug.LogError("[ERROR] Could not load effect at: " + path);
		}
		return effect;
	}

	/// <summary>
	/// target must have a scaleBehavior. Only the first follow behaviour is attached.
	/// </summary>
	public static GameObject BuildEffectOnTarget(string path, CogMonoBehaviour target, bool applyPrefabOffset = false) {
		GameObject effect = CogUtil.InstantiatePrefabAtLocation(path, target.scaleBehavior.GetPosition(), applyPrefabOffset);
		CogFollowBehavior followBehavior = effect.GetComponentInChildren<CogFollowBehavior>();
		if (followBehavior != null) {
			followBehavior.SetObjectToFollow(target.gameObject);
			if (target is ICogTargetable) {
				followBehavior.TargetableObject = (ICogTargetable) target;
			}
		}
		ApplyEffectModifiers(effect, target.gameObject);
		return effect;
	}

	public static GameObject ApplyEffect(CogUnitController target, string path, CogUnitController attacker = null, CogConstants.ProjectileInfo projectileInfo = null, bool matchUnitOpacity = true) {
		GameObject prefab = (GameObject) CogAssetController.LoadResource(path);
		if (prefab == null) {
			return null;
		}
		return ApplyEffect(target, prefab, attacker, projectileInfo, matchUnitOpacity);
	}

	/// <summary>
	/// attacker may be null only when the prefab has no falling-path behaviour and no projectile is
	/// fired with a Self, PriorTarget or Hero origin; those paths read attacker.
	/// </summary>
	public static GameObject ApplyEffect(CogUnitController target, GameObject prefab, CogUnitController attacker, CogConstants.ProjectileInfo projectileInfo = null, bool matchUnitOpacity = true) {
		if (prefab == null) {
			Debug.LogError("Attempting to load an effect from a null prefab");
			return null;
		}

		GameObject effect = (GameObject) UnityEngine.Object.Instantiate(prefab);

		if (matchUnitOpacity) {
			// Make sure that the target will override the effect's opacity
			target.AddEffect(effect);
		}

		CogFollowBehavior[] followBehaviors = effect.GetComponentsInChildren<CogFollowBehavior>();
		foreach (CogFollowBehavior followBehavior in followBehaviors) {
			// If they are supposed to be stationary, attach them to the target's tile
			if (followBehavior.AttachToTargetTile) {
				// Runs once per follow behaviour that has the flag, before that behaviour is told
				// what to follow.
				AttachEffectToTile(effect, target.GetTile());
			}

			followBehavior.SetObjectToFollow(target.gameObject);
			if (target is ICogTargetable) {
				followBehavior.TargetableObject = target;
			}
		}

		ApplyEffectModifiers(effect, target.gameObject);
		CogUnitBehavior[] unitBehaviors = effect.GetComponentsInChildren<CogUnitBehavior>();
		foreach (CogUnitBehavior unitBehavior in unitBehaviors) {
			unitBehavior.SetUnit(target, attacker);
		}

		// set target for falling path behavior
		CogFallingPathBehavior[] fallingPath = effect.GetComponentsInChildren<CogFallingPathBehavior>();
		// attacker's controlling player becomes the falling path's player.
		foreach (CogFallingPathBehavior falling in fallingPath) {
			falling.SetupTarget(attacker.ControllingPlayer, target);
		}

		if (projectileInfo != null) {
			CogProjectileBehavior[] projectileBehaviors = effect.GetComponentsInChildren<CogProjectileBehavior>();
			foreach (CogProjectileBehavior projectileBehavior in projectileBehaviors) {
				// Location fires with no shooter. Hero fires from the attacker's side's hero.
				// Every other origin fires from the attacker.
				switch (projectileInfo.origin) {
					case CogConstants.ProjectileOrigin.Location:
						projectileBehavior.FireProjectile(projectileInfo, target);
						break;
					case CogConstants.ProjectileOrigin.Hero:
						projectileBehavior.FireProjectile(attacker.ControllingPlayer.hero, projectileInfo, target);
						break;
					case CogConstants.ProjectileOrigin.Self:
					case CogConstants.ProjectileOrigin.PriorTarget:
					default:
						projectileBehavior.FireProjectile(attacker, projectileInfo, target);
						break;
				}
			}
		}
		return effect;
	}

	public static void ApplyEffectToBoneAnimation(string path, BoneAnimation boneAnimation, CogScaleTransformBehavior scaleParent = null) {
		GameObject effect = UnityEngine.Object.Instantiate(Resources.Load(path)) as GameObject;
		if (effect == null) {
			Debug.LogError("Attempting to load an effect from a null prefab");
			return;
		}

		CogHotSpotFollowBehavior[] hotspotFollows = effect.GetComponentsInChildren<CogHotSpotFollowBehavior>();
		foreach (CogHotSpotFollowBehavior hotspotFollow in hotspotFollows) {
			hotspotFollow.SetBoneAnimation(boneAnimation, scaleParent);
		}
	}

	/// <summary>
	/// Smallest Manhattan distance over all tile pairs, capped at 99; empty footprints also give
	/// 99. For example, (0,0) against a unit on (3,1),(3,2) gives 4.
	/// </summary>
	public static int DistanceBetweenTiles(ICogMapOccupiable one, ICogMapOccupiable two) {
		/* This method returns the 'distance' between two CogUnits on the map
		 * as an int.  It is calculated by going through all occupied tiles of both units
		 * and calculating the 'distance' between each other, returning the lowest number.
		 * We consider larger than one tile units to be only as distant as the closest
		 * of their occupied tiles. 
		 * */
		int minDistance = 99;

		// Calculating the distance is also fairly simple, find the difference of the items along
		// both axes (the absolute value) and add those differences
		foreach (Vector2 occupiedTile in one.GetOccupiedTiles()) {
			foreach (Vector2 targetTile in two.GetOccupiedTiles()) {
				int distanceFromTarget = DistanceBetweenTiles(occupiedTile, targetTile);
				if (distanceFromTarget < minDistance) {
					minDistance = distanceFromTarget;
				}
			}
		}

		return minDistance;
	}

	/// <summary>
	/// A Vector2 argument converts to Vector3 implicitly and z is ignored. For example, (1,2) to
	/// (4,0) gives 3 + 2 = 5.
	/// </summary>
	public static int DistanceBetweenTiles(Vector2 one, Vector3 two) {

		// Calculating the distance is also fairly simple, find the difference of the items along
		// both axes (the absolute value) and add those differences
		int dist = (int) System.Math.Abs(one.x - two.x) + (int) System.Math.Abs(one.y - two.y);

		return dist;
	}

	/// <summary>
	/// Inclusive: range 0 accepts only the same tile.
	/// </summary>
	public static bool TilesAreWithinRange(Vector2 one, Vector2 two, int range) {
		int tilesPerUnitMoved = DistanceBetweenTiles(one, two);
		return tilesPerUnitMoved <= range;
	}

	/// <summary>
	/// Valid x is 0 to playableColumns - 1 and valid y is 0 to playableRows - 1.
	/// </summary>
	public static bool TileIsInMap(Vector2 tile) {
		// This method returns if a tile is located on the map
		// It checks things like negatives and is pretty straightforward
		if (tile.x < 0 || tile.x >= CogMapController.Instance.playableColumns ||
		    tile.y < 0 || tile.y >= CogMapController.Instance.playableRows) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Player 1 faces +x and every other player number faces -x. For example, player 1 at (2,3)
	/// attacking (5,3) is Front.
	/// </summary>
	public static CogConstants.AttackDirection AttackingDirection(Vector2 attacker, Vector2 defender, int player) {
		bool playerOneFlag = (player == 1) ? true : false;
		if ((playerOneFlag && attacker.x < defender.x) || (!playerOneFlag && attacker.x > defender.x)) {
			return CogConstants.AttackDirection.Front;
		} else if ((playerOneFlag && attacker.x > defender.x) || (!playerOneFlag && attacker.x < defender.x)) {
			return CogConstants.AttackDirection.Back;
		} else if (attacker.y < defender.y) {
			// Same column: a lower attacker y is Above. Anything else, including the same tile, is
			// Below.
			return CogConstants.AttackDirection.Above;
		}

		// Below
		return CogConstants.AttackDirection.Below;
	}

	public static CogCombatPlayerController GetCurrentTurnPlayer() {
		return CogGamePhaseController.Instance.activePlayer;
	}

	/// <summary>
	/// Anything other than playerOne, including null, returns playerOne.
	/// </summary>
	public static CogCombatPlayerController GetOtherPlayer(CogCombatPlayerController player) {
		if (player == null) {
			Debug.LogError("[ERROR] Null player passed into GetOtherPlayer");
		}
		if (player == CogCombatController.Instance.playerOne) {
			return CogCombatController.Instance.playerTwo;
		}
		return CogCombatController.Instance.playerOne;
	}

	public static string GetUnitPrefabPath(CogUnitData unitData) {
		string unavaiableUnit = "Units/Prefabs/soldier";
		return unavaiableUnit;
	}

	public static string GetHeroPrefabPath(CogUnitData unitData) {
		string unavailableHero = "Heroes/Prefabs/hero";
		return unavailableHero;
	}

	/// <summary>
	/// Only "spell", in any case, maps to Spell; every other string maps to Unit. A null string
	/// throws.
	/// </summary>
	public static CogConstants.CardType GetCardTypeFromString(string cardTypeString) {
		CogConstants.CardType foundType = CogConstants.CardType.Unit;
		if (cardTypeString.ToLower().Equals("spell")) {
			foundType = CogConstants.CardType.Spell;
		}
		return foundType;
	}

	/// <summary>
	/// The first match in player one, player two, then neutral order wins. Returns null for an
	/// empty tile.
	/// </summary>
	public static CogUnitController GetUnitOccupyingSpace(Vector2 location, CogUnitController IgnoredUnit = null) {
		// Need to go through all the current available units, ensure they don't occupy the space of the target
		CogUnitController occupyingUnit = null;

		List<CogUnitController> allUnits = new List<CogUnitController>();
		allUnits.AddRange(CogCombatController.Instance.GetPlayerOneUnitList());
		allUnits.AddRange(CogCombatController.Instance.GetPlayerTwoUnitList());
		allUnits.AddRange(CogCombatController.Instance.GetNeutralUnitList());
		foreach (CogUnitController unit in allUnits) {
			if (unit.GetOccupiedTiles().Contains(location) && unit != IgnoredUnit) {
				occupyingUnit = unit;
				break;
			}
		}

		return occupyingUnit;
	}

	/// <summary>
	/// Matches the mine's anchor tile only. Returns null when no mine is there.
	/// </summary>
	public static CogUnitController GetMineOccupyingSpace(Vector2 location) {
		// Need to go through all the current available mines, find the one occupying the location
		CogUnitController occupyingUnit = null;

		List<ICogTargetable> mines = CogCombatUtil.GetMineList(null, UnitListScope.All);
		foreach (ICogTargetable mine in mines) {
			if (mine.GetTile() == location) {
				CogMineController occupyingMine = (CogMineController) mine;
				return occupyingMine;
			}
		}

		return occupyingUnit;
	}

	/// <summary>
	/// Removes every "Stealthed" condition, walking a copy while removing. The reveal effect plays
	/// even if none was found.
	/// </summary>
	public static void RevealStealthedUnit(CogUnitController unit) {
		List<CogUnitCondition> unitConditions = new List<CogUnitCondition>();
		unitConditions.AddRange(unit.UnitConditions);
		foreach (CogUnitCondition condition in unitConditions) {
			if (condition.ConditionKey == "Stealthed") {
				unit.RemoveUnitCondition(condition);
			}
		}
		ApplyEffect(unit, "Effects/Assassin_Stealth", null);
	}

	// Cost is not available on network cards, we need this to figure out how much damage Triad gets when a direct targeted spell
	// is played
	public static Cost GetActualCost(CogCardData card, CogCombatPlayerController player) {
		// The neutral cost is folded into the first coloured cost present, checking Amethyst, then
		// Emerald, then Gold. For example, Emerald 2 with Neutral 1 gives Emerald 3, and a
		// neutral-only cost of 3 becomes Gold 3.
		Cost withoutNeutralCost = new Cost();
		withoutNeutralCost.Amethyst = card.DeployCostAmethyst;
		withoutNeutralCost.Emerald = card.DeployCostEmerald;
		withoutNeutralCost.Gold = card.DeployCostGold;

		if (card.DeployCostNeutral == 0) {
			return withoutNeutralCost;
		}

		Cost availableResources = CogGamePhaseController.Instance.GetAvailableResources();
		CogConstants.ResourceType usedResourceType = CogConstants.ResourceType.None;

		if (withoutNeutralCost.Amethyst > 0) {
			withoutNeutralCost.Amethyst += card.DeployCostNeutral;
		} else if (withoutNeutralCost.Emerald > 0) {
			withoutNeutralCost.Emerald += card.DeployCostNeutral;
		} else {
			withoutNeutralCost.Gold += card.DeployCostNeutral;
		}

		return withoutNeutralCost;
	}

	/// <summary>
	/// Returns an empty string for units with no controller. The local player gets localized text.
	/// </summary>
	public static string GetUnitOwnerName(CogUnitController unit, bool possessive = true) {
		string unitOwnerName = string.Empty;
		if (unit.ControllingPlayer == null) {
			// Used for neutral cards or random cards, the player is essentially nobody
			return unitOwnerName;
		} else if (unit.ControllingPlayer == CogCombatController.Instance.LocalPlayer) {
			if (possessive) {
				unitOwnerName = Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Game, "combatYour");
			} else {
				unitOwnerName = Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Game, "combatYou");
			}
		} else {
			if (possessive) {
				// The trailing space lets callers append the unit name directly.
				unitOwnerName = unit.ControllingPlayer.Username + "'s ";
			} else {
				unitOwnerName = unit.ControllingPlayer.Username;
			}
		}
		return unitOwnerName;
	}

	public enum CardSource {
		Deck,
		Graveyard,
		Hand
	}

	/// <summary>
	/// Result of GetTileRangeInfo. Tiles missing from tileDistance were not reachable from the
	/// start.
	/// </summary>
	public struct tileRangeInfo {
		public Dictionary<Vector2, Vector2> cameFrom; // currTile -> prevTile
		public Dictionary<Vector2, int> tileDistance; // tilePos -> distanceRequired
		public List<Vector2> closedSet; // tiles that have been searched already

		// Not very clean, but since we are returning this as a lump of information and could be
		// null, then we have it as a method, so it may cleanly evaluate default results
		public int GetTileDistance(Vector2 target) {
			// Unreached tiles report int.MaxValue, unlike the 999 used during the search.
			if (!tileDistance.ContainsKey(target)) {
				return int.MaxValue;
			} else {
				return tileDistance[target];
			}
		}
	}

	// Targeting information for a game condition that could have multiple allowed targets
	public struct unitRangeInfo {
		public List<ICogTargetable> allowedUnits; // List of units that can be targeted
		public List<ICogTargetable> blockedUnits; // List of units that could have been targeted, but not due to situation
	}

	/// <summary>
	/// Defaults select any card. numberToDraw limits the graveyard and hand sources; the deck
	/// source passes the whole object on.
	/// </summary>
	[Serializable]
	public class CogCardSelectionProperties {
		public CogConstants.CardType cardType = CogConstants.CardType.Any;
		public string cardId = string.Empty;
		public CogConstants.Faction faction = CogConstants.Faction.None;
		public CogConstants.Race race = CogConstants.Race.Any;
		public CogConstants.MovementType movementType = CogConstants.MovementType.Any;
		public int numberToDraw = 1;
	}
}
