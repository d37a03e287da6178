/*
 * Base behaviour for ability targeting. A targeter is configured either as a card (SetupAsCard) or
 * as a unit ability (SetupAsAbility). Both set the source unit and ability, clear the ability's
 * affected targets, append filters and then call the virtual SetupTargets, which subclasses
 * override to place interaction tiles. Input enters through DoCardDrop or DoTileClick, both routed
 * to TargetSelected, and the chosen data reaches the ability through UseAbility. Tiles from
 * FetchTile or AddTile are tracked in interactionTiles so CleanUp and OnDestroy can remove them.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class CogAbilityTargeter : CogMonoBehaviour
{
    /// <summary>
    /// When true, DoTileClick refuses clicks and only DoCardDrop can select.
    /// </summary>
    public bool dragAndDropOnly = false;
    public bool isSecondaryTargeter = false;
    public bool useOriginalSourceForSecondary = false;

    protected CogAbility _sourceAbility = null;
    /// <summary>
    /// Set only by SetupAsCard; it is passed to the range helpers, and in GetTilesInRange it adds
    /// the owner's shrine tiles as range origins.
    /// </summary>
    protected bool isCard = false;
    protected List<CogInteractionTile> interactionTiles = new List<CogInteractionTile>();

    public CogUnitController sourceUnit { get; protected set; }
    public CogCombatUtil.UnitListScope targetScope = CogCombatUtil.UnitListScope.All;
    public bool respectLos = true;
    public bool selfTargetable = true;
    public bool allowCancel = true;
    public bool restrictToHeroesAndSoldiers = true;

    public List<CogAbilityTargetFilter.CogFilter> FilterList = new List<CogAbilityTargetFilter.CogFilter>();
    public List<CogAbilityTargetFilter.CogFilter> AIHintList = new List<CogAbilityTargetFilter.CogFilter>();
    /// <summary>
    /// With every bit but the sign bit set, AvailableForAI accepts any positive hint by default.
    /// </summary>
    [HideInInspector] public int AIOrderingHintFlags = int.MaxValue;

    protected List<ICogTargetable> _targets = new List<ICogTargetable>();
    public List<ICogTargetable> targets {
        get { return _targets; }
    }

    public CogAbility SourceAbility
    {
        get { return _sourceAbility; }
    }

    public void SetupAsCard(CogCombatPlayerController player, CogAbility ability, bool setupTargets = true)
    {
        isCard = true;
        dragAndDropOnly = true;
        // A null casting source is only logged; setup continues with sourceUnit null.
        if (player.CastingSource == null) Debug.LogError("Casting source for ability is null. This will cause fatal errors");
        sourceUnit = player.CastingSource;
        _sourceAbility = ability;
        // Earlier affected targets are cleared so this use starts from an empty list.
        _sourceAbility.AffectedTargets.Clear();
        // Enhancements are narrowed to soldiers. This filter, like the one below, is appended to
        // whatever FilterList already holds, so each setup call adds another copy.
        if (_sourceAbility.type == CogAbility.AbilityType.Enhancement)
        {
            CogAbilityTargetFilter.CogFilter retainSoldier = new CogAbilityTargetFilter.CogFilter();
            retainSoldier.FilterType = CogAbilityTargetFilter.filterType.RemoveAllButSoldiers;
            FilterList.Add(retainSoldier);
        }
        if(restrictToHeroesAndSoldiers)
        {
            CogAbilityTargetFilter.CogFilter retainHeroesAndSoldiers = new CogAbilityTargetFilter.CogFilter();
            retainHeroesAndSoldiers.FilterType = CogAbilityTargetFilter.filterType.RemoveAllButSoldiersAndHeroes;
            FilterList.Add(retainHeroesAndSoldiers);
        }

        if(setupTargets) SetupTargets();
    }

    public void SetupAsAbility(CogUnitController unit, CogAbility ability, bool setupTargets = true)
    {
        sourceUnit = unit;
        _sourceAbility = ability;
        _sourceAbility.AffectedTargets.Clear();
        // Cancellation is disabled only outside playback; OnRetry and CleanUp send the matching
        // enable notification.
        if (!allowCancel && !CogGamePhaseController.Instance.InPlayback)
        {
            CogNotificationController.Instance.SendNotification("cogDisableAbilityCancellation");
        }
        if (restrictToHeroesAndSoldiers)
        {
            CogAbilityTargetFilter.CogFilter retainHeroesAndSoldiers = new CogAbilityTargetFilter.CogFilter();
            retainHeroesAndSoldiers.FilterType = CogAbilityTargetFilter.filterType.RemoveAllButSoldiersAndHeroes;
            FilterList.Add(retainHeroesAndSoldiers);
        }

        if (setupTargets) SetupTargets();
    }

    protected override void Start()
    {
        base.Start();
        // The listener is removed again in OnDestroy.
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogRetryModeStarted", OnRetry);
    }

    /// <summary>
    /// Default hooks: the data comes back unchanged, target lists are null, no tiles are placed and
    /// no selection succeeds, so a subclass that does not override them yields no targets.
    /// </summary>
    public virtual Dictionary<string, object> PopulateTargets(CogUnitController unit, Dictionary<string, object> notificationData)
    {
        return notificationData;
    }

    public virtual List<ICogTargetable> GetTargets(Vector2 location, CogUnitController source)
    {
        return null;
    }

    protected virtual void SetupTargets()
    {
    }

    public virtual List<ICogTargetable> GetAllTargets()
    {
        return null;
    }

    public virtual bool DoCardDrop(CogTargeterTile selectedTile)
    {
        return TargetSelected(selectedTile);
    }

    public virtual bool DoTileClick(CogTargeterTile selectedTile)
    {
        if (dragAndDropOnly) return false;
        return TargetSelected(selectedTile);
    }

    protected virtual bool TargetSelected(CogTargeterTile selectedTile)
    {
        return false;
    }

    /// <summary>
    /// The single-target form stores the value even when it is null, leaving one entry.
    /// </summary>
    public void SetTargets(ICogTargetable target)
    {
        targets.Clear();
        targets.Add(target);
    }

    public void SetTargets(List<ICogTargetable> newTargets)
    {
        targets.Clear();
        targets.AddRange(newTargets);
    }

    public void ClearTargetUnits()
    {
        targets.Clear();
    }

    public bool HasValidTargets()
    {
        return targets.Count > 0;
    }

    protected List<ICogTargetable> GetUnitsInRange(Vector2 center, int range)
    {
        return GetUnitsInRange(center, range, sourceUnit);
    }
    protected List<ICogTargetable> GetUnitsInRange(Vector2 center, int range, CogUnitController source)
    {
        return GetUnitsInRange(center, range, false, source);
    }

    /// <summary>
    /// Builds candidates from the source's controlling player and targetScope, narrows them by
    /// range, adjusts for the source itself, then applies FilterList.
    /// </summary>
    protected List<ICogTargetable> GetUnitsInRange(Vector2 center, int range, bool forceRangeChecking, CogUnitController source)
    {
        //Grab the unit lists available from the player who owns the source unit
        List<ICogTargetable> allUnits = new List<ICogTargetable>();
        // Without a source or controlling player the candidates stay empty and only a warning is
        // logged.
        if (source != null && source.ControllingPlayer != null)
        {
            allUnits = CogCombatUtil.GetUnitList(source.ControllingPlayer, targetScope, true, true, true);
        }
        else
        {
            Debug.LogWarning("[WARN] Source or controlling player missing on: " + source + " while targeting " + this + " for " + gameObject);
        }
          
        //Calculate valid targets in range of the calculated units.
        List<ICogTargetable> unitsInRange = new List<ICogTargetable>();
        // A range of 0 means no distance limit unless forceRangeChecking is set: all scoped units
        // are kept, and the source is added when selfTargetable.
        if (range > 0 || forceRangeChecking)
        {
            // The helper's result is null-checked here and below, and the source is removed when
            // self-targeting is off.
            unitsInRange = CogCombatUtil.GetUnitsInRange(center, range, allUnits, isCard);
            
            //Remove self from return list if selftargetting isn't allowed
            if (!selfTargetable && unitsInRange != null && unitsInRange.Contains(source))
            {
                unitsInRange.Remove(source);
            }
        }
        else
        {
            unitsInRange.AddRange(allUnits);

            if (!unitsInRange.Contains(source) && selfTargetable)
            {
                unitsInRange.Add(source);
            }
        }

        // Filters are skipped on an empty or null list, which is returned as is.
        if (unitsInRange != null && unitsInRange.Count > 0)
        {
            CogAbilityTargetFilter.ApplyFilters(ref unitsInRange, FilterList, source, null);
        }
        
        return unitsInRange;
    }

    public virtual List<ICogTargetable> GetAIPreferredTargetsFromList(List<ICogTargetable> unitsInRange, CogUnitController source)
    {
        // AIHintList narrows candidates the same way FilterList does; the result is the list as
        // ApplyFilters leaves it.
        CogAbilityTargetFilter.ApplyFilters(ref unitsInRange, AIHintList, source, null);
        return unitsInRange;
    }
    
    public virtual void UseAbility(Dictionary<string, object> notificationData)
    {
        // Only activated abilities act on the data; any other ability just logs a warning.
        if (SourceAbility is CogActivatedAbility)
        {
            ((CogActivatedAbility)SourceAbility).OnTargetSelected(notificationData);
        }
        else
        {
            Debug.LogWarning("Source Ability is Not Activated. Nothing will happen on Use");
        }
    }
    protected List<Vector2> GetTilesInRange(CogUnitController unit, int range)
    {
        List<Vector2> rangeTiles = new List<Vector2>();
        // Range origins are the unit's occupied tiles. For cards each shrine's occupied tiles are
        // added too, so a one-tile unit with one two-tile shrine gives three origins before
        // expansion by range.
        rangeTiles.AddRange(unit.GetOccupiedTiles());
        if (isCard)
        {
            foreach (CogShrineController shrine in unit.OwningPlayer.shrines)
            {
                rangeTiles.AddRange(shrine.GetOccupiedTiles());
            }
        }
        return CogCombatUtil.GetTilesInRange(rangeTiles, range);
    }
	
    private void OnRetry(Dictionary<string, object> notificationData)
    {
        if (!allowCancel)
        {
            CogNotificationController.Instance.SendNotification("cogEnableAbilityCancellation");
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Removes the listener added in Start and clears all tracked tiles.
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogRetryModeStarted", OnRetry);
        RemoveAllTiles();
    }

    protected CogInteractionTile AddTile(string prefabName)
    {
        return CogInteractionTile.AddTile(prefabName, ref interactionTiles);
    }

    protected T FetchTile<T>(Vector2 pos) where T : CogInteractionTile
    {
        T tile = CogInteractionTile.FetchTile<T>(pos);
        // Recorded in interactionTiles so RemoveAllTiles clears it later.
        interactionTiles.Add(tile);
        return tile;
    }

    protected void RemoveTile(CogInteractionTile tile)
    {
        CogInteractionTile.RemoveTile<CogInteractionTile>(tile, ref interactionTiles);
    }

    public void RemoveAllTiles()
    {
        try
        {
            // Exceptions are logged instead of thrown, so CleanUp and OnDestroy do not throw from
            // tile removal.
            CogInteractionTile.RemoveAllTiles<CogInteractionTile>(ref interactionTiles);
        }
        catch(System.Exception e)
        {
            Debug.LogError("Error while removing all tiles: " + e.Message);
        }
    }

    public virtual void CleanUp()
    {
        // Matches the disable sent in SetupAsAbility when cancellation is not allowed.
        if (!allowCancel)
        {
            CogNotificationController.Instance.SendNotification("cogEnableAbilityCancellation");
        }
        RemoveAllTiles();
    }

    public bool AvailableForAI(CogAbilityTargetFilter.AIOrderingHint hint)
    {
        // Flags and hint act as bit masks: flags 5 (binary 101) accept hint 4 but not hint 2,
        // since 5 & 2 is 0.
        return (AIOrderingHintFlags & ((int)hint)) > 0;
    }
}
