/*
 * A default targetable with tile zero, no occupied tiles and a compare value of 0.
 */
using UnityEngine;
using System.Collections.Generic; 

public class CogTargetable : ICogTargetable, System.IComparable<ICogTargetable> {

    public virtual Vector2 GetTile()
    {
        return Vector2.zero;   
    }
    public virtual List<Vector2> GetOccupiedTiles()
    {
        return null;
    }

    public virtual int GetCompareValue()
    {
        return 0;
    }

    public int CompareTo(ICogTargetable other)
    {
        // Sorts ascending by compare value: 3 against 7 gives -4.
        return GetCompareValue() - other.GetCompareValue();
    }
}
