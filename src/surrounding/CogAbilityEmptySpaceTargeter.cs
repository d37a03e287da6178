/*
 * Offers empty board tiles near the source unit as targets and hands the chosen tile to the
 * ability. GetAllTargets measures range from the unit's tiles, plus its owner's shrines for cards.
 * It then drops tiles that are occupied ground, spawn points, traps (optionally) or the unit
 * itself. SetupTargets places a selectable tile on each remaining space. TargetSelected stores the
 * pick and sends it through UseAbility to the activated ability.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogAbilityEmptySpaceTargeter : CogAbilityTargeter {
    public int range;
    /// <summary>
    /// When true, trap tiles are excluded from targets; spawn points are excluded either way.
    /// </summary>
    public bool trapsAreOccupied = true;
    protected override void SetupTargets() {
        List<ICogTargetable> list = GetAllTargets();
        foreach (ICogTargetable target in list) {
            CreateTile(target);
        }
        if (!allowCancel && list.Count == 0) { //doesnt have targets in range, so it will instantly cancel
            CogNotificationController.Instance.SendNotification("cogEnableAbilityCancellation");
        }
    }

    protected override bool TargetSelected(CogTargeterTile selectedTile) {
        SetTargets(selectedTile.target);
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("targeter", this);
        dictionary.Add("source", (selectedTile.source));
        dictionary.Add("target", (selectedTile.target));
        // The same target goes under secondaryTarget or initialTarget depending on which stage
        // this targeter serves.
        if (isSecondaryTargeter) {
            dictionary.Add("secondaryTarget", (selectedTile.target));
        } else {
            dictionary.Add("initialTarget", (selectedTile.target));

        }
        UseAbility(dictionary);

        return true; //indicate that we should transition to the next stage instead of closing
    }

    /// <summary>
    /// Virtual, so subclasses can change how each space's tile is set up; here it is set up with
    /// value 0.
    /// </summary>
    protected virtual void CreateTile(ICogTargetable space) {
        CogTargeterTile cogTargeterTile = FetchTile<CogTargeterTile>(space.GetTile());
        cogTargeterTile.SetupTile(space.GetTile(), this, sourceUnit, space, 0);
    }

    /// <summary>
    /// Range is measured from every tile the unit occupies, and for cards also from every shrine of
    /// the owning player.
    /// </summary>
    public override List<ICogTargetable> GetAllTargets() {
        List<ICogTargetable> targets = new List<ICogTargetable>();
        List<Vector2> occupiedSpaces = new List<Vector2>();
        occupiedSpaces.AddRange(sourceUnit.GetOccupiedTiles());
        if (isCard) {
            foreach (CogShrineController shrine in sourceUnit.OwningPlayer.shrines) {
                occupiedSpaces.AddRange(shrine.GetOccupiedTiles());
            }
        }
        List<Vector2> occupiedGroundTiles = CogCombatUtil.OccupiedGroundTiles(sourceUnit, false, true, false);
        List<Vector2> newSpaces = CogCombatUtil.GetTilesInRange(occupiedSpaces, range);
        foreach (CogSpawnTile point in CogMapController.Instance.spawnPoints) {
            occupiedGroundTiles.Add(point.CurrentTile);
        }
        if (trapsAreOccupied) {
            foreach (CogTrapTile trap in CogMapController.Instance.traps) {
                occupiedGroundTiles.Add(trap.CurrentTile);
            }
        }
        // The unit's own tiles are added so they are never offered, even if GetTilesInRange
        // returns them.
        foreach (Vector2 space2 in sourceUnit.GetOccupiedTiles()) {
            if (!occupiedGroundTiles.Contains(space2)) {
                occupiedGroundTiles.Add(space2);
            }
        }
        // E.g. range 1 around a one-tile unit with a trap beside it gives the neighbouring tiles
        // minus the trap tile when trapsAreOccupied is true.
        foreach (Vector2 space in newSpaces) {
            if (!occupiedGroundTiles.Contains(space)) {
                targets.Add(new CogEmptySpaceTargetable(space));
            }
        }

        return targets;
    }

    /// <summary>
    /// Only a CogActivatedAbility is notified; any other source ability gets no callback from this
    /// targeter.
    /// </summary>
    public override void UseAbility(Dictionary<string, object> notificationData) {
        if (SourceAbility is CogActivatedAbility) {
            ((CogActivatedAbility)SourceAbility).OnSingleTargetSelected(notificationData);
        }
    }

    /// <summary>
    /// Sets sourceUnit as a side effect and wraps the location as one empty-space target.
    /// </summary>
    public override List<ICogTargetable> GetTargets(Vector2 location, CogUnitController source) {
        sourceUnit = source;
        List<ICogTargetable> result = new List<ICogTargetable>();
        result.Add(new CogEmptySpaceTargetable(location));
        return result;
    }
}
