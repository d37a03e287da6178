/*
 * A targetable that carries only a grid tile position, so an empty map space can be targeted like
 * any other CogTargetable.
 */
using UnityEngine;

public class CogEmptySpaceTargetable : CogTargetable
{
	/////////////////////////////////////////////////////////////////////////////////////////

	private Vector2 _tile;

	public CogEmptySpaceTargetable(Vector2 tile)
	{
		_tile = tile;
	}

	/////////////////////////////////////////////////////////////////////////////////////////

	public Vector2 Tile
	{
		get { return _tile; }
	}

	public override Vector2 GetTile()
	{
		return _tile;
	}
}
