/*
 * Lets the player pick one mine within range of the source unit. GetAllTargets asks CogCombatUtil
 * for mines by range, scope, line of sight and self-targeting. It then narrows them with
 * FilterList. SetupTargets puts a unit tile on each mine. TargetSelected records the chosen mine
 * and passes it to UseAbility with stage-specific keys.
 */
using System.Collections.Generic;
using UnityEngine;


public class CogAbilityMineTargeter : CogAbilityTargeter {

    public int range;
    public override List<ICogTargetable> GetAllTargets() {
        // This only logs; execution continues and the lookup below still uses sourceUnit.
        if (sourceUnit == null) {
            Debug.LogError("Source unit not set for mine targeter. Fatal errors incoming");
        }
        CogCombatUtil.unitRangeInfo range = CogCombatUtil.GetMinesInRangeOfUnit(sourceUnit, this.range, targetScope, respectLos, selfTargetable);
        // Filters edit allowedUnits in place through ref, so the list returned is the filtered
        // one.
        CogAbilityTargetFilter.ApplyFilters(ref range.allowedUnits, FilterList, null);
        return range.allowedUnits;
    }

    protected override void SetupTargets() {
        List<ICogTargetable> targets = GetAllTargets();
        // With no mines the loop below places no tiles, so the player has nothing to pick.
        if (targets.Count == 0) {
            Debug.LogWarning("Could not find any allowed mines to target.");
        }
        // Every entry must be a CogMineController, because the foreach casts each item to that
        // type.
        foreach (CogMineController target in targets) {
            CogTargetUnitTile cogTargeterTile = FetchTile<CogTargetUnitTile>(target.GetTile());
            cogTargeterTile.SetupTile(target.GetTile(), this, sourceUnit, target, 0);
            cogTargeterTile.useFriendly = true;
        }
    }

    protected override bool TargetSelected(CogTargeterTile selectedTile) {
        Debug.Log("[MINE] Mine Targeter: " + selectedTile);
        if(selectedTile != null) {
            Debug.Log("[MINE] selectedTile Target for Mine: " + selectedTile.target);
        }
        SetTargets(selectedTile.target);
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("targeter", this);
        dictionary.Add("source", (selectedTile.source));
        dictionary.Add("target", (selectedTile.target));
        // The key depends on whether this targeter serves the first or the secondary stage.
        if (isSecondaryTargeter) {
            dictionary.Add("secondaryTarget", (selectedTile.target));
        } else {
            dictionary.Add("initialTarget", (selectedTile.target));
        }
        UseAbility(dictionary);
        return true; //indicate that we should transition to the next stage instead of closing
    }

    public override List<ICogTargetable> GetTargets(Vector2 location, CogUnitController source) {
        // Fetches every mine with scope All and keeps those whose tile equals location exactly.
        List<ICogTargetable> targets = CogCombatUtil.GetMineList(null, CogCombatUtil.UnitListScope.All, false);
        List<ICogTargetable> rtn = new List<ICogTargetable>();
        foreach (ICogTargetable t in targets) {
            if (t.GetTile() == location) {
                rtn.Add(t);
            }
        }
        return rtn;
    }

}
