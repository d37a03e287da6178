/*
 * Drop target for placing a dragged soldier on a spawn tile. A drop counts when the mouse, or the
 * dragged unit's shadow hotspot, is over this tile. If the selection succeeds, the card is stored
 * on the spawn tile and the unit plays its drop animation. Highlighting is tested against the
 * spawn tile instead of this one.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogTargetSpawnSoldierTile : CogTargeterTile
{
    public CogSpawnTile spawnTile;
    public CogSoldierController UnitToSpawn;
    protected override void Awake()
    {
        base.Awake();
		useFriendly = true;
    }

    protected override bool HandleCardDrop(Dictionary<string, object> dropData)
    {
        // Figure out if the tile was place here
        usingDelegate = false;
        CogSoldierController unit = null;
        if (dropData.ContainsKey("unit"))
        {
            unit = (CogSoldierController)dropData["unit"];
        }

        if (unit == null)
        {
            return false;
        }
        // A zero vector is treated as having no shadow position, so only the mouse test applies.
        Vector3 check = unit.GetPositionForHotSpot("shadow");

        if (CogUtil.MouseIsOver(this) || (check != Vector3.zero && CogUtil.VectorIsOver(this, check, true)))
        {
            // Check out the spawn tile.
            if (spawnTile != null)
            {
                UnitToSpawn = unit;
                if (DoCardDrop())
                {
                    // UI for Spawn Tile
                    spawnTile.unitCardToSpawn = (CogCombatCardUnit)dropData["card"];
                    unit.Dragging = false;
                    unit.AnimateDrop();
                    // After one second the unit switches to its stand-still animation.
                    unit.Invoke("AnimateStandStill", 1);
                    return true;
                }
            }
        }
        
        return false;
    }

    /// <summary>
    /// Sets the source.  makes debugging a little nicer in the end.
    /// </summary>
    /// <param name="unit">Unit.</param>
    public void SetSourceUnit(CogUnitController unit)
    {
        source = unit;
    }

    protected override bool DetermineHighlight()
    {
        bool hovered = false;
        if (source != null)
        {
            Vector3 check = source.GetPositionForHotSpot("shadow");
			
            // The spawn tile highlights when the source's shadow or the mouse is over it.
            if (check != Vector3.zero && CogUtil.VectorIsOver(spawnTile, check, true))
            {
				hovered = true;
			}
        }

        if (CogUtil.MouseIsOver(spawnTile))
        {
            hovered = true;
        }

        return hovered;
    }
}
