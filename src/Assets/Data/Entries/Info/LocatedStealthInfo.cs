/*
 * Holds the last destination, distance and stealthed unit found at a tile.
 */
using UnityEngine;

public class LocatedStealthInfo {
	public Vector2 lastDestination;
	
	public int lastDistance;

	public bool tileHasStealthUnit;

	public CogUnitController stealthedUnit;

	public LocatedStealthInfo() {
		
	}
}
