using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Anything that stands on tiles of the map.
/// </summary>
public interface ICogMapOccupiable
{
	List<Vector2> GetOccupiedTiles();
}
