/*
 * Snapshot of a resource tile: the owner's player number, its tile coordinates, resource type and
 * amount. The copying constructor needs tile.Player to be non-null.
 */
using UnityEngine;



public class CogSerializableResourceTile : CogSerializableObject
{
	public CogSerializableResourceTile() : base()
	{
	}
	
	public CogSerializableResourceTile(CogResourceTile tile) {
		Player = tile.Player.number;
		Tile = tile.CurrentTile;
		ResourceType = tile.ResourceType;
		ResourceAmount = tile.ResourceAmount;
	}
	
	public Vector2 Tile {
		get;
		set;
	}
	
	public int ResourceAmount {
		get;
		set;
	}
	
	public CogConstants.ResourceType ResourceType {
		get;
		set;
	}
	
	public int Player {
		get;
		set;
	}

}
