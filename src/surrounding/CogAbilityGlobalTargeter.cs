/*
 * Targets every unit on the map as one group rather than letting the player choose a unit. Setup
 * stores all units as targets and covers every playable tile with an uncoloured global tile.
 * Clicking any of them uses the ability with the stored set.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used to target every unit on the map.
/// </summary>
public class CogAbilityGlobalTargeter : CogAbilityTargeter {
    public bool useFriendlyColors = true;
    public override List<ICogTargetable> GetAllTargets() {
        // Centred on the source unit's tile with range -1.
        return GetUnitsInRange(sourceUnit.GetTile(), -1);
    }

    protected override void SetupTargets() {
        SetTargets(GetAllTargets());
        List< Vector2> activeTiles = new List<Vector2>();
        foreach (ICogTargetable target in targets) {
            activeTiles.AddRange(target.GetOccupiedTiles());
        }
        // Tiles go on every playable tile, not only target tiles, with no target attached and
        // colour cleared, so any click counts as a selection.
        foreach (Vector2 targetable in CogCombatUtil.GetPlayableTiles()) {
            CogTargetGlobalTile cTargeterTile = FetchTile<CogTargetGlobalTile>(targetable);
            cTargeterTile.SetupTile(targetable, this, sourceUnit, null, 0);
            cTargeterTile.useFriendly = useFriendlyColors;
            cTargeterTile.SetColor(CogInteractionTile.tileColor.None);
        }
    }

    /// <summary>
    /// The clicked tile is ignored; the dictionary carries only targeter and source, since targets
    /// were fixed in SetupTargets.
    /// </summary>
    protected override bool TargetSelected(CogTargeterTile selectedTile) {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("targeter", this);
        dictionary.Add("source", (sourceUnit));
        UseAbility(dictionary);
        return true; //indicate that we should transition to the next stage instead of closing
    }

    public override List<ICogTargetable> GetTargets(Vector2 location, CogUnitController source) {
        // Range 0 keeps only units at the given location; isCard is passed through.
        List<ICogTargetable> range = CogCombatUtil.GetUnitsInRange(location, 0, true, isCard);
        return range;
    }
}
