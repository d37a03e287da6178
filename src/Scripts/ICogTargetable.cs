using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Anything an ability can target: a unit, an empty space, a card. Lists of them are sorted by GetCompareValue.
/// </summary>
public interface ICogTargetable : System.IComparable<ICogTargetable>
{
    Vector2 GetTile();
    List<Vector2> GetOccupiedTiles();
    int GetCompareValue();
}
