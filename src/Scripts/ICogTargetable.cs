using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Anything an ability can target: a unit, an empty space, a card.
/// </summary>
public interface ICogTargetable
{
	Vector2 GetTile();
	List<Vector2> GetOccupiedTiles();
	int GetCompareValue();
}
