/*
 * Targets units around the source unit. GetAllTargets collects units within range (100 for spell
 * abilities) and applies FilterList. SetupTargets picks the first candidate automatically when
 * bypassUserInput is set and it is not a bot turn; otherwise it draws target and range tiles on
 * the local player's turn. Both the automatic path and TargetSelected build data with "targeter",
 * "source", "target" and either "initialTarget" or "secondaryTarget", and UseAbility hands that
 * data to OnSingleTargetSelected.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogAbilityUnitTargeter : CogAbilityTargeter
{
    public int range;
    public bool useFriendlyColors = false;
    public bool bypassUserInput = false;
    public bool showRange = true;

    public override List<ICogTargetable> GetAllTargets()
    {
        // Spell abilities overwrite range and showRange on the component itself; the same step in
        // SetupTargets means GetAllTargets applies it even when called directly.
        if (_sourceAbility is CogSpellAbility)
        {
            range = 100;
            showRange = false;
        }
        CogCombatUtil.unitRangeInfo unitInfo = CogCombatUtil.GetUnitsInRangeOfUnit(sourceUnit, range, targetScope, respectLos, selfTargetable, true, isCard);
        CogAbilityTargetFilter.ApplyFilters(ref unitInfo.allowedUnits, FilterList, sourceUnit, null);

        return unitInfo.allowedUnits;
    }

    protected override void SetupTargets()
    {
        if (_sourceAbility is CogSpellAbility)
        {
            range = 100;
            showRange = false;
        }
        List<ICogTargetable> allTargets = GetAllTargets();

        if (bypassUserInput && !(CogGamePhaseController.Instance.IsBotTurn()))
        {
            // The first candidate in list order is taken; with none, null is stored and still
            // passed to UseAbility.
            ICogTargetable target = allTargets.Count > 0? allTargets[0] : null;
            SetTargets(target);
            Dictionary<string, object> notificationData = new Dictionary<string, object>();
            notificationData.Add("targeter", this);
            notificationData.Add("source", sourceUnit);
            notificationData.Add("target", target);
            if (isSecondaryTargeter) notificationData.Add("secondaryTarget", target);
            else notificationData.Add("initialTarget", target);
            UseAbility(notificationData);
            // Returning here skips tile drawing and the cancellation check below.
            return;
        }

        List<Vector2> occupiedTiles = new List<Vector2>();

        // Outside the local player's turn, or during playback, no tiles are drawn and
        // occupiedTiles stays empty.
        if (!CogGamePhaseController.Instance.InPlayback && CogGamePhaseController.Instance.IsLocalPlayersTurn())
        {
            // The foreach casts each candidate to CogUnitController, so a non-unit target would
            // throw InvalidCastException.
            foreach (CogUnitController unit in allTargets)
            {
                // Do not create indicator tiles for stealthed/cloaked units
                if (unit.StealthTargetingCheck) continue;

                List<Vector2> unitTiles = unit.GetOccupiedTiles();
                foreach (Vector2 tile in unitTiles)
                {
                    // Select a preferred appearance
                    if (_sourceAbility.IsPreferredTarget(unit))
                    {
                        // Preferred tiles come from the ability rather than FetchTile, so they are
                        // added to interactionTiles by hand to be removed with the rest.
                        var obj = _sourceAbility.GetPreferredTargetTile(tile, this, sourceUnit, unit, 0);
                        interactionTiles.Add(obj.GetComponent<CogInteractionTile>());
                    } 
                    else 
                    {
                        CogTargetUnitTile targetTile = FetchTile<CogTargetUnitTile>(tile);
                        targetTile.SetupTile(tile, this, sourceUnit, unit, 0);
                        targetTile.useFriendly = useFriendlyColors;
                    }

                    occupiedTiles.Add(tile); // Still add the target unit tile to a list to avoid creating redundant indicators
                    
                }
            }

            if (showRange)
            {
                //Get all the tiles within the spell's range
                List<Vector2> tilesInRange = GetTilesInRange(sourceUnit, range);
                foreach (Vector2 tile in tilesInRange)
                {
                    //Tiles that already hold a target indicator get no range highlight,
                    //	so the two do not overlap
                    if (!occupiedTiles.Contains(tile))
                    {
                        CogInteractionTile targetTile = FetchTile<CogInteractionTile>(tile);
                        targetTile.SetupTile(tile, this, sourceUnit, null, 0);
                    }
                }
            }
        }

        // When no target tile was placed, the cancellation that SetupAsAbility disabled is turned
        // back on.
        if (!allowCancel && occupiedTiles.Count == 0)
        {
            CogNotificationController.Instance.SendNotification("cogEnableAbilityCancellation");
        }
    }

    protected override bool TargetSelected(CogTargeterTile selectedTile)
    {
        // The source is taken from the tile rather than sourceUnit; selection always reports
        // success.
        SetTargets(selectedTile.target);
        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        notificationData.Add("targeter", this);
        notificationData.Add("source", selectedTile.source);
        notificationData.Add("target", selectedTile.target);
        if (isSecondaryTargeter) notificationData.Add("secondaryTarget", selectedTile.target);
        else notificationData.Add("initialTarget", selectedTile.target);
        UseAbility(notificationData);
        return true;
    }

    public override List<ICogTargetable> GetTargets(Vector2 location, CogUnitController source)
    {
        // Get any unit targetables at the location -> does not check the 'range' as input
        List<ICogTargetable> unitsInRange = GetUnitsInRange(location, 0, true, source);
        return unitsInRange;
    }

    public override void UseAbility(Dictionary<string, object> notificationData)
    {
        // Unlike the base method, non-activated abilities are ignored without a warning.
        if (SourceAbility is CogActivatedAbility)
        {
            ((CogActivatedAbility)SourceAbility).OnSingleTargetSelected(notificationData);
        }
    }
}
