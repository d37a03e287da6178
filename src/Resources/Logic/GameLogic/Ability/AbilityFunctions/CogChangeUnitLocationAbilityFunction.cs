/*
 * Moves a CogUnitController target to a random free tile near the tiles `unit` occupies. It widens
 * the search radius by one each round, from range up to 24. If nothing free is found, the target
 * keeps its current tile.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogChangeUnitLocationAbilityFunction : CogAbilityFunction {
	public bool spawnAroundSource;
	public int range = 1;
	
	private Vector2 spawnLocation;
	
	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
		if(!(target is CogUnitController)){
			return false;
		}

		CogUnitController controller = target as CogUnitController;
		// This is the fallback: the target stays put when the search finds no free tile.
		spawnLocation = target.GetTile();
		
		bool foundLocation = false;
		int maxRange = 25;
		int searchRange = range;
		List<Vector2> occupiedTiles = CogCombatUtil.OccupiedGroundTiles(unit, false, true, false); 
		 
		// With range 1, radii 1 through 24 are tried; a range of 25 or more skips the search.
		while(!foundLocation && searchRange < maxRange){
			List<Vector2> tilesInRange = CogCombatUtil.GetTilesInRange(unit.GetOccupiedTiles(), searchRange);
			
			while(!foundLocation && tilesInRange.Count > 0)
			{
				Vector2 testTile = GetRandomTile(tilesInRange);
				
				// Occupied tiles are gathered once, before the loop, so they are not refreshed
				// between rounds.
				if(!occupiedTiles.Contains(testTile) && !unit.GetOccupiedTiles().Contains(testTile))
				{
					spawnLocation = testTile;
					foundLocation = true;
					break;
				}
				
				// Removing rejected tiles ensures the inner loop ends.
				tilesInRange.Remove(testTile);
			}
			
			searchRange++;
		}
		controller.OfficialTile = spawnLocation;
		controller.VisualTile = spawnLocation;

		return true;
	}
	private Vector2 GetRandomTile(List<Vector2> tileList){
		// The list is never empty here, because the caller loops only while Count > 0.
		int index = CogCombatController.Instance.RandomRange(0,tileList.Count);
		return tileList[index];
	}

	public override string[] GetTextureAtlasPaths() {
		return null;
	}
	
	override protected bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
		return (target is CogUnitController);
	}
}
