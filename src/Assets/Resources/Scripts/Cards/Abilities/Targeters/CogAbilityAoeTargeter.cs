/*
 * Runs area targeting for an ability. SetupTargets marks every tile within range of the source
 * unit. Each Update finds the range tile under the mouse and treats it as the center, then
 * recolors the area tiles and highlights the units inside that area. Clicking a tile fires the
 * ability at the hovered center. Three dictionaries of pooled tiles, keyed by position, hold the
 * range, area and unit highlights. They are kept so that each position shows through at most one
 * extra tile. Once a target is chosen, Update stops.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CogAbilityAoeTargeter : CogAbilityTargeter
{
    /// <summary>
    /// Radius, around the source unit, of the tiles that can be chosen as center.
    /// </summary>
    public int range;
    /// <summary>
    /// Radius of the affected area around the chosen center.
    /// </summary>
    public int aoe;

    /// <summary>
    /// Filled once by SetupTargets and never pruned. Its tiles are recolored instead of replaced.
    /// </summary>
    public Dictionary<Vector2, CogInteractionTile> rangeTiles = new Dictionary<Vector2, CogInteractionTile>();
    /// <summary>
    /// Extra tiles for area positions outside the range. Rebuilt every frame.
    /// </summary>
    public Dictionary<Vector2, CogInteractionTile> aoeTiles = new Dictionary<Vector2, CogInteractionTile>();
    /// <summary>
    /// Extra tiles marking positions occupied by affected units that are in neither of the other
    /// dictionaries.
    /// </summary>
    public Dictionary<Vector2, CogInteractionTile> unitTiles = new Dictionary<Vector2, CogInteractionTile>();

    // Use to change visuals for friendly vs not friendly aoe
    public bool useFriendlyVisuals;

    private bool complete;

    /// <summary>
    /// The center hovered in the last Update, or Vector2.zero when no range tile was under the
    /// mouse. TargetSelected uses it as the ability's location.
    /// </summary>
    private Vector2 _selectedTile;

    /// <summary>
    /// Runs only on the local player's live turn and before a target is chosen. The first range
    /// tile under the mouse wins. Tiles must be updated before units, because unit highlighting
    /// checks the current aoeTiles.
    /// </summary>
    protected override void Update()
    {
        if (CogGamePhaseController.Instance.InPlayback || !CogGamePhaseController.Instance.IsLocalPlayersTurn())
            return;

        if (complete)
            return;

        bool showAoe = false;
        Vector2 centerPosition = Vector2.zero;
        foreach (KeyValuePair<Vector2, CogInteractionTile> rangeTile in rangeTiles)
        {
            if (CogUtil.MouseIsOver(rangeTile.Value))
            {
                showAoe = true;
                centerPosition = rangeTile.Key;
                break;
            }
        }

        UpdateTiles(showAoe, centerPosition);
        UpdateTargetUnits(showAoe, centerPosition);

        _selectedTile = centerPosition;
    }

    /// <summary>
    /// Computes the area around the center, or an empty area when nothing is hovered. Range tiles
    /// inside the area get the selected color. Area positions outside the range get a pooled tile,
    /// reusing any already present. Range tiles outside the area are reset to no color. Stale area
    /// tiles are then returned to the pool.
    /// </summary>
    private void UpdateTiles(bool showAoe, Vector2 centerPosition)
    {
        List<Vector2> aoeLocations = new List<Vector2>();
        if (showAoe)
        {
            aoeLocations = CogCombatUtil.GetTilesInRange(centerPosition, aoe);
        }
        
        // Show for all tiles in range
        foreach (Vector2 pos in aoeLocations)
        {
            if (rangeTiles.ContainsKey(pos))
            {
                ((CogTargeterTile)rangeTiles[pos]).myColorName = useFriendlyVisuals ? CogInteractionTile.tileColor.FriendlySelected : CogInteractionTile.tileColor.UnfriendlySelected;
            }
            else if (!aoeTiles.ContainsKey(pos))
            {
                CogInteractionTile tile = FetchTile<CogInteractionTile>(pos);
                tile.SetupTile(pos, this, sourceUnit);
                tile.myColorName = useFriendlyVisuals ? CogInteractionTile.tileColor.FriendlySelected : CogInteractionTile.tileColor.UnfriendlySelected;

                aoeTiles.Add(pos, tile);
            }
        }

        // Hide all other tiles in range
        foreach (KeyValuePair<Vector2, CogInteractionTile> pair in rangeTiles)
        {
            if (!aoeLocations.Contains(pair.Key))
            {
                ((CogTargeterTile)rangeTiles[pair.Key]).myColorName = CogInteractionTile.tileColor.None;
            }
        }
        RemoveEntriesNotInList(ref aoeTiles, aoeLocations);
    }

    /// <summary>
    /// Rebuilds the ability's targets from the units inside the area and collects every tile those
    /// units occupy, so a multi-tile unit is fully marked. The highlight is placed on an existing
    /// range tile first, then on an area tile. Only when neither exists is a new unit tile fetched.
    /// </summary>
    public void UpdateTargetUnits(bool showAoe, Vector2 centerPosition)
    {
        ClearTargetUnits();
        List<Vector2> targetLocations = new List<Vector2>();
        if (showAoe)
        {
            // Every unit in the area becomes a target. Stealth units are only left out of the
            // highlight below.
            List<ICogTargetable> targets = GetUnitsInRange(centerPosition, aoe);
            SetTargets(targets);

            List<ICogTargetable> units = GetUnitsInRange(centerPosition, aoe);
            foreach (CogUnitController unitController in units)
            {
                // Hide for targeting stealth units
                if (unitController.StealthTargetingCheck)
                    continue;
                
                List<Vector2> tiles = unitController.GetOccupiedTiles();
                foreach (Vector2 pos in tiles)
                {
                    targetLocations.Add(pos);
                }
            }
        }

        // Show for all tiles in range
        foreach (Vector2 pos in targetLocations)
        {
            if (rangeTiles.ContainsKey(pos))
            {
                ((CogTargeterTile)rangeTiles[pos]).myColorName = useFriendlyVisuals? CogInteractionTile.tileColor.Friendly : CogInteractionTile.tileColor.Unfriendly; 
            }
            else if (aoeTiles.ContainsKey(pos))
            {
                aoeTiles[pos].myColorName = useFriendlyVisuals? CogInteractionTile.tileColor.Friendly : CogInteractionTile.tileColor.Unfriendly;
            }
            else if (!unitTiles.ContainsKey(pos))
            {
                CogInteractionTile tile = FetchTile<CogInteractionTile>(pos);
                tile.SetupTile(pos, this, sourceUnit);
                tile.myColorName = useFriendlyVisuals? CogInteractionTile.tileColor.Friendly : CogInteractionTile.tileColor.Unfriendly;

                unitTiles.Add(pos, tile);
            }
        }
        // Three pruning passes keep only unit tiles still occupied this frame. They also drop any
        // tile whose position now has a range or area tile, so no position carries two overlay
        // tiles.
        RemoveEntriesNotInList(ref unitTiles, targetLocations);
        RemoveEntriesInList(ref unitTiles, rangeTiles.Keys.ToList());
        RemoveEntriesInList(ref unitTiles, aoeTiles.Keys.ToList());
    }

    /// <summary>
    /// Produces one target per tile within range of the source unit: the node's unit if there is
    /// one, otherwise a new empty-space target for that position.
    /// </summary>
    public override List<ICogTargetable> GetAllTargets()
    {
        List<Vector2> positions = GetTilesInRange(sourceUnit, range);
        List<ICogTargetable> result = new List<ICogTargetable>();
        foreach (Vector2 pos in positions)
        {
            CogMap.Node node = CogMapController.Instance.GetNode(pos);
            if (node.Unit != null)
            {
                result.Add(node.Unit);
            }
            else
            {
                // If not a unit, build an instance of an empty traget space
                CogEmptySpaceTargetable emptyTarget = new CogEmptySpaceTargetable(pos);
                result.Add(emptyTarget);
            }
        }

        return result;
    }

    /// <summary>
    /// Creates one range tile per target position. Colors are left to UpdateTiles and
    /// UpdateTargetUnits, so the tiles are told not to update their own color.
    /// </summary>
    protected override void SetupTargets()
    {
        // get all the tiles in range
        List<ICogTargetable> result = GetAllTargets();

        // Initially show the tiles in range
        foreach (ICogTargetable target in result)
        {
            Vector2 pos = target.GetTile();
            CogTargeterTile tile = FetchTile<CogTargeterTile>(pos);
			tile.updateColor = false; // handle this ourselfs...
            tile.SetupTile(new Vector2(pos.x, pos.y), this, sourceUnit);
            
            rangeTiles[pos] = tile;
        }
    }

    /// <summary>
    /// Setting complete stops Update from repainting, so the shown area stays put. The clicked tile
    /// is not used directly. The hovered center in _selectedTile is sent under "location", with
    /// this targeter and the source unit.
    /// </summary>
    protected override bool TargetSelected(CogTargeterTile selectedTile)
    {
        complete = true;

        // we need to use the _selectedTile since we will be showing an AOE under it.
        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        notificationData.Add("targeter", this);
        notificationData.Add("source", sourceUnit);
        notificationData.Add("location", _selectedTile);

        UseAbility(notificationData);

        return true;
    }

    /// <summary>
    /// Gathers the units within the area radius of the given location, with the source unit passed
    /// along to GetUnitsInRange.
    /// </summary>
    public override List<ICogTargetable> GetTargets(Vector2 location, CogUnitController source)
    {
        List<ICogTargetable> targets = GetUnitsInRange(location, aoe, source);
        return targets;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }
	
	/// <summary>
	/// Keeps only entries whose position is not in list, and sends the others back to the pool
	/// through RemoveTile. The caller's dictionary is swapped through ref. For example, keys {A, B,
	/// C} with list {B} leave {A, C} and pool B's tile.
	/// </summary>
	public void RemoveEntriesInList(ref Dictionary<Vector2, CogInteractionTile> dict, List<Vector2> list)
    {
        // Build new dictionary with changes
        Dictionary<Vector2, CogInteractionTile> changes = new Dictionary<Vector2, CogInteractionTile>();
        foreach (KeyValuePair<Vector2, CogInteractionTile> entry in dict)
        {
            if (!list.Contains(entry.Key))
            {
                changes[entry.Key] = dict[entry.Key];
            }
        }

        // put all entries we're not planning to keep back in the pool
        foreach (KeyValuePair<Vector2, CogInteractionTile> entry in dict)
        {
            if (!changes.ContainsKey(entry.Key))
            {
                RemoveTile(entry.Value);
            }
        }

        // replace dictionary
        dict = changes;
    }

	/// <summary>
	/// The opposite of RemoveEntriesInList: it keeps only entries whose position is in list and
	/// pools the rest. Positions in list without an entry are ignored. Repeated positions are
	/// harmless, because the new dictionary is written by index.
	/// </summary>
	public void RemoveEntriesNotInList(ref Dictionary<Vector2, CogInteractionTile> dict, List<Vector2> list)
    {
        // Build new dictionary with changes
        Dictionary<Vector2, CogInteractionTile> changes = new Dictionary<Vector2, CogInteractionTile>();
        foreach (Vector2 entry in list)
        {
            if (dict.ContainsKey(entry))
            {
                changes[entry] = dict[entry];
            }
        }

        // put all entries we're not planning to keep back in the pool
        foreach (KeyValuePair<Vector2, CogInteractionTile> entry in dict)
        {
            if (!changes.ContainsKey(entry.Key))
            {
                RemoveTile(entry.Value);
            }
        }

        // replace dictionary
        dict = changes;
    }
}
