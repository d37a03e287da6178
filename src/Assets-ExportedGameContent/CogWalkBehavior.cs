/*
 * Works out where a unit can move and rebuilds paths to chosen tiles. CogCombatUtil gives a normal
 * range and a second, "dangerous" range computed with two flags off. aStarIsh shows move tiles for
 * both ranges on the local player's turn. GetBotMovementArea returns only the valid normal
 * destinations. ReconstructPathTo follows the cameFrom map stored by the last of these calls, so
 * one of them must run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CogWalkBehavior : CogMonoBehaviour
{
    // A component of the unit that uses us
    protected CogUnitController unit;

    private CogCombatUtil.tileRangeInfo moveInfo;
    private CogCombatUtil.tileRangeInfo dangerousMoveInfo;
    public List<CogInteractionTile> moveTiles = new List<CogInteractionTile>();
    /// <summary>
    /// These are tiles reachable only under the dangerous range. ReconstructPathTo uses this list
    /// to choose which cameFrom map to follow.
    /// </summary>
    private List<Vector2> dangerousDestinations = new List<Vector2>();

    protected override void Awake()
    {
        base.Awake();
        
        unit = GetComponent<CogUnitController>();
    }

    public void aStarIsh(Vector2 start, int totalMoves)
    {
        moveInfo = CogCombatUtil.GetTileRangeInfo(unit, start);
        dangerousMoveInfo = CogCombatUtil.GetTileRangeInfo(unit, start, false, false);
        dangerousDestinations.Clear();
        // Both ranges are stored and the dangerous list is cleared before this check. Paths can
        // still be rebuilt during playback or another player's turn, but no tiles are shown.
        if (CogGamePhaseController.Instance.InPlayback || !CogGamePhaseController.Instance.IsLocalPlayersTurn())
            return;
        foreach (Vector2 tilePos in moveInfo.closedSet)
        {
            int distance;
            if (IsValidMove(moveInfo, tilePos, totalMoves, out distance))
            {
                CogMoveTileUnit moveTileUnit = FetchMovementTile(tilePos);
                moveTileUnit.SetupTile(tilePos, (CogAbilityTargeter)null, unit, null, distance);
            }
        }
        foreach (Vector2 tilePos in dangerousMoveInfo.closedSet)
        {
            int dangerousDistance;
            int normalDistance;
            bool validDangerousMove = IsValidMove(dangerousMoveInfo, tilePos, totalMoves, out dangerousDistance);
            bool totalDistanceIsValid = dangerousDistance <= totalMoves;
            bool validNormalMove = IsValidMove(moveInfo, tilePos, totalMoves, out normalDistance);
            // A tile that is already a valid normal move is skipped. Other tiles that pass the
            // dangerous check are recorded and shown in unfriendly colours.
            if (validNormalMove && totalDistanceIsValid)
            {
                // ignore, since this is already a valid move that the player can already make
            }
            else if (validDangerousMove)
            {
                dangerousDestinations.Add(tilePos);
                CogMoveTileUnit movementTileToUse = FetchMovementTile(tilePos);
                movementTileToUse.useUnfriendlyColors = true;
                movementTileToUse.SetupTile(tilePos, (CogAbilityTargeter)null, unit, null, dangerousDistance);
            }
        }
    }

    public CogCombatUtil.tileRangeInfo GetBotMovementArea(Vector2 start, int totalMoves)
    {
        List<Vector2> validMoveTiles = new List<Vector2>();
        moveInfo = CogCombatUtil.GetTileRangeInfo(unit, start);

        // During playback, a bot gets an empty area.
        if (CogGamePhaseController.Instance.InPlayback)
        {
            moveInfo.closedSet.Clear();
            return moveInfo;
        }

        foreach (Vector2 tilePos in moveInfo.closedSet)
        {
            int distanceAtTile;
            if (IsValidMove(moveInfo, tilePos, totalMoves, out distanceAtTile))
            {
                validMoveTiles.Add(tilePos);
            }
        }
        // closedSet is replaced by the filtered list. Callers, and moveInfo itself, then hold only
        // the valid destinations.
        moveInfo.closedSet = validMoveTiles;
        return moveInfo;
    }

    private bool IsValidMove(CogCombatUtil.tileRangeInfo movementInfo, Vector2 tilePos, int totalMoves, out int distance)
    {
        distance = CogCombatUtil.GetDistanceForTile(tilePos, movementInfo.tileDistance);
        // Flying units skip the occupancy check. A valid move must be within totalMoves, must not
        // be the unit's current tile, and must not be blocked.
        bool tileIsNotBlocked = unit.CurrentMovementType != CogConstants.MovementType.Fly ? !this.TileOccupied(tilePos) : true;

        return (distance <= totalMoves) && (tilePos != unit.GetTile()) && tileIsNotBlocked;
    }

    private bool TileOccupied(Vector2 pos)
    {
        // This gathers the occupied ground tiles plus the tiles of stealthed units, and rebuilds
        // that list on every call. It then tests each tile the unit would cover at pos.
        var occupiedByEnemy = CogCombatUtil.OccupiedGroundTiles((ICogTargetable)unit);
        var stealthedEnemies = unit.ControllingPlayer.GetStealthedUnits();
        foreach (var enemy in stealthedEnemies)
        {
            occupiedByEnemy.AddRange(enemy.GetOccupiedTiles());
        }

        foreach (var occupiedTile in unit.GetOccupiedTiles(pos))
        {
            if (occupiedByEnemy.Contains(occupiedTile))
            {
                return true;
            }
        }
        return false;
    }


    private CogMoveTileUnit FetchMovementTile(Vector2 tilePos)
    {
        // Heroes add a tile by the "MoveTileHero" prefab name, while other units fetch a tile at
        // the position. In both cases the tile ends up in moveTiles, which RemoveTiles clears.
        if (this.unit is CogHeroController)
        {
            return CogInteractionTile.AddTile("MoveTileHero", ref this.moveTiles) as CogMoveTileUnit;
        }

        var tile = CogInteractionTile.FetchTile<CogMoveTileUnit>(tilePos);
        this.moveTiles.Add(tile);
        return tile;
    }

    private string MyPrefabName()
    {
        return unit is CogHeroController ? "MoveTileHero" : "MoveTileUnit";
    }

    public virtual List<Vector2> ReconstructPathTo(Vector2 destination)
    {
        var movementToUse = moveInfo;
        if (dangerousDestinations.Contains(destination))
        {
            movementToUse = dangerousMoveInfo;
        }
        List<Vector2> path = new List<Vector2>();
        Vector2 currentPathTraceTile = destination;
        // This walks cameFrom back from the destination, so the path runs from the destination
        // toward the unit and does not include the unit's own tile. If the chain breaks, it stops
        // with a warning.
        while (currentPathTraceTile != unit.GetTile())
        {
            path.Add(currentPathTraceTile);
            if (movementToUse.cameFrom.ContainsKey(currentPathTraceTile))
            {
                currentPathTraceTile = movementToUse.cameFrom[currentPathTraceTile];
            }
            else
            {
                Debug.LogWarning("MoveInfoToUse.cameFrom does not contain key for tile " + currentPathTraceTile);
                break;
            }
        }
        List<Vector2> truePath;

        // Paths with two or more tiles are smoothed. The unit's tile is appended, and a corner
        // tile is dropped when it is not important and the two segments meeting at it are
        // perpendicular. For example, [(2,1),(1,1)] with the unit at (1,0) has segments (-1,0) and
        // (0,-1), whose dot product is 0, so the result is [(2,1)].
        if (path.Count < 2)
        {
            truePath = path;
        }
        else
        {
            truePath = new List<Vector2>();
            path.Add(unit.GetTile());
            for (var i = 0; i < path.Count - 1; i++)
            {
                truePath.Add(path[i]);
                // The check i != Count-2 keeps path[i+2] within range.
                if (i != path.Count - 2 && !CogMapController.Instance.IsTileImportant(path[i + 1]))
                {
                    var vec1 = path[i + 1] - path[i];
                    var vec2 = path[i + 2] - path[i + 1];
                    if (vec1.x * vec2.x + vec1.y * vec2.y == 0)
                    {
                        // these vectors are perpendicular and the tile is not salient
                        i++;
                    }
                }
            }
        }
        return truePath;
    }

    public void RemoveTiles()
    {
        if (this.moveTiles != null)
        {
            CogInteractionTile.RemoveAllTiles<CogMoveTileUnit>(ref this.moveTiles);
        }
    }
}
