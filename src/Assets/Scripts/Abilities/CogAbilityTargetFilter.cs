/*
 * Narrows a list of candidate targets for an ability by running an ordered chain of serializable
 * filter entries over it. ApplyFilters copies the incoming list, then visits each CogFilter in
 * turn and hands the working list to a private static helper chosen by its FilterType, replacing
 * the working list with what the helper returns; the final list is written back through the ref
 * parameter. Helpers keep or drop single entries (by type, hit points, cost, ability, race, owner
 * or range), cut the list to one entry, or act as gates that return the whole list or an empty one
 * depending on the source unit and on keyed entries in notificationData. Each filter sees only
 * what earlier ones left, so the order of the filter list changes the result.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CogAbilityTargetFilter : CogMonoBehaviour
{
    /// <summary>
    /// Each value selects one case in ApplyFilters. CogFilter holds it in a serializable field, and
    /// Unity stores enum fields by their integer value, so inserting or reordering members changes
    /// which member an already stored number maps to.
    /// </summary>
    public enum filterType
    {
        RemoveNotStraightLine,
        RemoveHeroes,
        RemoveSoldiers,
        RemoveTooMuchHp,
        RemoveNotEnoughHp,
        RemoveUnbuiltMines,
		RemoveUpgradedMines,
		RemoveEnhancements,
		RemoveUnitsCostLessThan,
        RemoveSourceUnit,
		UnitsWithinRange,
		MinesOnly,
		RemoveUnitsCostMoreThan,
		RemoveUnitsWithBuffFromSource,
		UnitsWithAbility,
		RemoveUnitsWithAbility,
		UnitsWithRace,
		RemoveFriendlies,
		RemoveUnfriendlies,
		SourceIsAttacker,
		SourceIsDefender,
        SourceIsSpawnedUnit,
        SpawedUnitIsRace,
		UnitsCanBeCharged,
		KeepOnlyLowestHP,
		MinimumRange,
		UnitsWithCondition,
		RemoveAllButSource,
		RemoveFlyingUnits,
		FriendlyMine,
        KeepOnlyEnhancements,
        RemoveEnemyEnhancements,
        RemoveFriendlyEnhancements,
        UnitsInRangeOfPreviousTarget,
        DrawnCardIsFaction,
        PlayerOwnsCard,
        FlyingUnits,
        IfUnitIsFriendly,
        IfUnitIsEnemy,
        UnitClosestToTarget,
        EnhancementsAndTotems,
        ClosestEnhancementOrTotem,
        RemoveAllButSoldiers,
        UnitClosestToSource,
        RemoveTotems,
        RemoveShrines,
        RemoveAllButSoldiersAndHeroes,
        SortUnitsBasedOnDistance,
        UnitsInSpecificRangeOfTarget,
        HeroesOnly,
        IfUnitIsRaceAffectSource,
        ControllingPlayerIsOwningPlayer,
        DestroyedUnitIsFriendly,
        DestroyedUnitIsSoldier,
        RemoveUnitsOfUnitId,
        SourceOnly
    }

    public enum AIOrderingHint
    {
        BeforeMine = 1,
        AfterMine = 2,
        BeforeAttack = 2,
        AfterAttack = 4,
        BeforeMove = 4,
        AfterMove = 8
    }

    /// <summary>
    /// One step of a filter chain; ApplyFilters reads FilterType to pick a helper and passes
    /// FilterValue only to the filters that need it.
    /// </summary>
    [System.Serializable]
    public class CogFilter
    {
        public CogAbilityTargetFilter.filterType FilterType;
        /// <summary>
        /// Read per filter: parsed with Convert.ToInt32 for the hit point percent, cost, range and
        /// unit id filters, compared as a key, race or faction text for others, and ignored by the
        /// rest. Convert.ToInt32 turns a null string into 0 and throws FormatException on
        /// non-numeric text.
        /// </summary>
        public string FilterValue;
    }

    /// <summary>
    /// Passes a null source, so it only suits filters that never read members of the source;
    /// filters such as RemoveFriendlies, MinimumRange or UnitsWithinRange with a value of 0 throw
    /// NullReferenceException here.
    /// </summary>
    public static void ApplyFilters(ref List<ICogTargetable> targetableList, List<CogFilter> filters, Dictionary<string,object> notificationData)
    {
        ApplyFilters(ref targetableList, filters, null, notificationData);
    }

    /// <summary>
    /// Filters run strictly in list order, each on what the previous one left. Example:
    /// [RemoveHeroes, KeepOnlyLowestHP] yields the most damaged non-hero, while [KeepOnlyLowestHP,
    /// RemoveHeroes] can pick a hero first and then remove it, leaving an empty list.
    /// </summary>
    public static void ApplyFilters(ref List<ICogTargetable> targetableList, List<CogFilter> filters, CogUnitController sourceUnit,
        Dictionary<string, object> notificationData)
    {
        // Working on a copy means the in-place steps below (Remove, Clear, the sort that empties
        // its input) never alter the caller's list; the caller only sees the result at the final
        // assignment.
        List<ICogTargetable> unitList = new List<ICogTargetable>();

        unitList.AddRange(targetableList);

        for (int i = 0; i < filters.Count; i++)
        {
            // Most cases reassign unitList to a new list built by a helper; a few mutate the
            // working list in place or replace it outright with a gate result.
            switch (filters[i].FilterType)
            {
                case filterType.RemoveNotStraightLine:
                    unitList = RemoveNotStraightLine(unitList);
                    break;
                case filterType.RemoveHeroes:
                    unitList = RemoveHeroes(unitList);
                    break;
                case filterType.RemoveSoldiers:
                    unitList = RemoveSoldiers(unitList);
                    break;
                case filterType.RemoveTotems:
                    unitList = RemoveTotems(unitList);
                    break;
                case filterType.RemoveShrines:
                    unitList = RemoveShrines(unitList);
                    break;
                case filterType.RemoveAllButSoldiersAndHeroes:
                    unitList = RemoveAllButSoldiersAndHeroes(unitList);
                    break;
                case filterType.RemoveAllButSoldiers:
                    unitList = RemoveAllButSoldiers(unitList);
                    break;
                case filterType.RemoveTooMuchHp:
                    unitList = RemoveTooMuchHp(unitList, Convert.ToInt32(filters[i].FilterValue));
                    break;
                case filterType.RemoveNotEnoughHp:
                    unitList = RemoveNotEnoughHp(unitList, Convert.ToInt32(filters[i].FilterValue));
                    break;
                case filterType.RemoveUnbuiltMines:
                    unitList = RemoveUnbuiltMines(unitList);
                    break;
                case filterType.RemoveUpgradedMines:
                    unitList = RemoveUpgradedMines(unitList);
                    break;
                case filterType.RemoveEnhancements:
                    unitList = RemoveEnhancements(unitList);
                    break;
                case filterType.RemoveUnitsCostLessThan:
                    unitList = RemoveUnitsCostLessThan(unitList, Convert.ToInt32(filters[i].FilterValue));
                    break;
                case filterType.SourceOnly:
                    // Cuts the list to the source alone, but only if an earlier filter left the
                    // source in it; otherwise the list becomes empty. RemoveAllButSource gives the
                    // same result.
                    if (unitList.Contains(sourceUnit))
                    {
                        unitList = new List<ICogTargetable>();
                        unitList.Add(sourceUnit);
                    }
                    else 
                    {
                        unitList = new List<ICogTargetable>();
                    }
                    break;
                case filterType.RemoveSourceUnit:
                    // List.Remove drops only the first matching entry and leaves the list
                    // unchanged when the source isn't in it.
                    unitList.Remove(sourceUnit);
                    break;
                case filterType.UnitsWithinRange:
                    int range = System.Convert.ToInt32(filters[i].FilterValue);
                    // A value of 0 means use the source's own Range attribute. Example:
                    // FilterValue "0" with a Range attribute of 3 gives 3, while "2" gives 2
                    // whatever the attribute is.
                    if (range == 0)
                    {
                        range = sourceUnit.GetAttribute(CogConstants.UnitAttribute.Range);
                    }
                    unitList = UnitsWithinRange(unitList, range, sourceUnit);
                    break;
                case filterType.MinesOnly:
                    unitList = MinesOnly(unitList);
                    break;
                case filterType.RemoveUnitsCostMoreThan:
                    unitList = RemoveUnitsCostMoreThan(unitList, Convert.ToInt32(filters[i].FilterValue));
                    break;
                case filterType.RemoveUnitsWithBuffFromSource:
                    unitList = RemoveUnitsWithBuffFromSource(unitList, filters[i].FilterValue, sourceUnit);
                    break;
                case filterType.UnitsWithAbility:
                    unitList = UnitsWithAbility(unitList, filters[i].FilterValue);
                    break;
                case filterType.RemoveUnitsWithAbility:
                    unitList = RemoveUnitsWithAbilty(unitList, filters[i].FilterValue, sourceUnit);
                    break;
                case filterType.UnitsWithRace:
                    unitList = UnitsWithRace(unitList, filters[i].FilterValue);
                    break;
                case filterType.RemoveFriendlies:
                    // The helper also drops every entry that is not a CogUnitController, so
                    // non-unit targets never survive this filter.
                    unitList = RemoveUnitsBelongingToPlayer(unitList, sourceUnit.ControllingPlayer);
                    break;
                case filterType.RemoveUnfriendlies:
                    // Removes units of the player opposite to the source's controller: playerTwo
                    // when the source is controlled by playerOne, and playerOne in every other
                    // case, including a source with no controlling player.
                    unitList = RemoveUnitsBelongingToPlayer(unitList, sourceUnit.ControllingPlayer == CogCombatController.Instance.playerOne ? CogCombatController.Instance.playerTwo : CogCombatController.Instance.playerOne);
                    break;
                case filterType.SourceIsAttacker:
                    // Gate: the list survives only when "attackInfo" exists, is non-null and names
                    // the source as Attacker; a missing or null entry clears the list as well.
                    if (notificationData != null && notificationData.ContainsKey("attackInfo") && notificationData["attackInfo"] != null)
                    {
                        CogAttackInfo attackInfo = (CogAttackInfo) notificationData["attackInfo"];
                        if (attackInfo.Attacker != sourceUnit)
                        {
                            unitList.Clear(); //return empty list, the source is not the attacker
                        }
                    }
                    else
                    {
                        unitList.Clear(); //return empty list, the source is not the attacker
                    }
                    break;
                case filterType.SourceIsDefender:
                    // Same gate as SourceIsAttacker but matched against the Defender of the
                    // attack.
                    if (notificationData != null && notificationData.ContainsKey("attackInfo") && notificationData["attackInfo"] != null)
                    {
                        CogAttackInfo defenseInfo = (CogAttackInfo) notificationData["attackInfo"];
                        if (defenseInfo.Defender != sourceUnit)
                        {
                            unitList.Clear(); //return empty list, the source is not the defender
                        }
                    }
                    else
                    {
                        unitList.Clear(); //return empty list, the source is not the defender
                    }
                    break;
                case filterType.SourceIsSpawnedUnit:
                    unitList = CheckSourceIsSpawned(unitList, notificationData, sourceUnit);
                    break;
                case filterType.SpawedUnitIsRace:
                    unitList = CheckSpawnedIsRace(unitList, notificationData, sourceUnit, filters[i].FilterValue);
                    break;
                case filterType.KeepOnlyLowestHP:
                    unitList = KeepOnlyLowestHP(unitList);
                    break;
                case filterType.UnitsCanBeCharged:
                    unitList = UnitsCanBeCharged(unitList, sourceUnit);
                    break;
                case filterType.MinimumRange:
                    unitList = MinimumRange(unitList,sourceUnit, Convert.ToInt32(filters[i].FilterValue));
                    break;
                case filterType.RemoveAllButSource:
                    unitList = RemoveAllButSource(unitList, sourceUnit);
                    break;
                case filterType.UnitsWithCondition:
                    unitList = UnitsWithCondition(unitList, filters[i].FilterValue);
                    break;
                case filterType.RemoveFlyingUnits:
                    unitList = RemoveFlying(unitList);
                    break;
                case filterType.FriendlyMine:
                    unitList = FriendlyMines(unitList, sourceUnit);
                    break;
                case filterType.KeepOnlyEnhancements:
                    unitList = KeepOnlyEnhancements(unitList, CogCombatUtil.UnitListScope.All);
                    break;
                case filterType.RemoveEnemyEnhancements:
                    unitList = KeepOnlyEnhancements(unitList, CogCombatUtil.UnitListScope.Enemy);
                    break;
                case filterType.RemoveFriendlyEnhancements:
                    unitList = KeepOnlyEnhancements(unitList, CogCombatUtil.UnitListScope.Friendly);
                    break;
                case filterType.PlayerOwnsCard:
                    // Unlike the attack gates, a missing "player" entry leaves the list as it is;
                    // only a present player that differs from the source's OwningPlayer clears it.
                    if (notificationData != null && notificationData.ContainsKey("player") && notificationData["player"] != null)
                    {
                        CogCombatPlayerController player = (CogCombatPlayerController) notificationData["player"];
                        if (player != sourceUnit.OwningPlayer)
                        {
                            unitList.Clear(); //return empty list, the player is not the owner of the source
                        }
                    }
                    break;
                case filterType.DrawnCardIsFaction:
                    // Compares FilterValue with CogUtil.GetDescription of the card's faction by
                    // plain, case-sensitive string equality; without "cardData" the list passes
                    // unchanged.
                    if (notificationData != null && notificationData.ContainsKey("cardData") && notificationData["cardData"] != null)
                    {
                        CogCardData card = (CogCardData) notificationData["cardData"];
                        if (filters[i].FilterValue != CogUtil.GetDescription(card.Faction))
                        {
                            unitList.Clear();
                        }
                    }
                    break;
                case filterType.UnitsInRangeOfPreviousTarget:
                    unitList = UnitsInRangeOfPreviousTarget(unitList, Convert.ToInt32(filters[i].FilterValue), notificationData);
                    break;
                case filterType.FlyingUnits:
                    unitList = FlyingUnits(unitList);
                    break;
                case filterType.IfUnitIsFriendly:
                    // When "unit" is present the earlier working list is discarded and replaced by
                    // either the source alone or nothing; without the key the list passes
                    // unchanged.
                    if (notificationData != null && notificationData.ContainsKey("unit"))
                    {
                        unitList = IfUnitIsFriendly(sourceUnit, (CogUnitController) notificationData["unit"]);
                    }
                    break;
                case filterType.IfUnitIsEnemy:
                    // Same replacement as IfUnitIsFriendly; a missing "unit" key only logs and
                    // keeps the current list.
                    if (notificationData != null && notificationData.ContainsKey("unit"))
                    {
                        unitList = IfUnitIsEnemy(sourceUnit, (CogUnitController) notificationData["unit"]);
                    }
                    else
                    {
                        Debug.Log("doesn't have unit in it");
                    }
                    break;
                case filterType.UnitClosestToTarget:
                    // The "target" entry is cast to CogUnitController and used as the reference
                    // point; without the key the list passes unchanged.
                    if (notificationData != null && notificationData.ContainsKey("target"))
                    {
                        unitList = UnitClosestToTarget(unitList, (CogUnitController)notificationData["target"]);
                    }
                    break;
                case filterType.EnhancementsAndTotems:
                    unitList = EnhancementsAndTotems(unitList);
                    break;
                case filterType.ClosestEnhancementOrTotem:
                    unitList = ClosestEnhancementOrTotem(unitList, sourceUnit);
                    break;
                case filterType.UnitClosestToSource:
                    // Reuses the closest-to-target search with the source as the reference point.
                    unitList = UnitClosestToTarget(unitList, sourceUnit);
                    break;
                case filterType.SortUnitsBasedOnDistance:
                    // Reorders rather than removes: every remaining unit stays, sorted by
                    // descending distance from a fixed point chosen by the source's player.
                    unitList = SortUnitsBasedOnDistance(unitList, sourceUnit);
                    break;
                case filterType.UnitsInSpecificRangeOfTarget:
                    unitList = UnitsInSpecificRangeOfTarget(unitList, Convert.ToInt32(filters[i].FilterValue), notificationData);
                    break;
                case filterType.HeroesOnly:
                    unitList = HeroesOnly(unitList);
                    break;
                case filterType.IfUnitIsRaceAffectSource:
                    unitList = IfUnitIsRaceAffectSource(unitList, filters[i].FilterValue, sourceUnit);
                    break;
                case filterType.ControllingPlayerIsOwningPlayer:
                    unitList = IfControllingPlayerIsOwningPlayer(unitList);
                    break;
                case filterType.DestroyedUnitIsSoldier:
                    unitList = DestroyedUnitIsSoldier(unitList, notificationData);
                    break;
                case filterType.DestroyedUnitIsFriendly:
                    unitList = DestroyedUnitIsFriendly(unitList, notificationData, sourceUnit);
                    break;
                case filterType.RemoveUnitsOfUnitId:
                    unitList = RemoveUnitsOfUnitId(unitList, Convert.ToInt32(filters[i].FilterValue), sourceUnit);
                    break;
            }
        }
        // The caller's variable now refers to the new working list; the list object originally
        // passed in is left unmodified.
        targetableList = unitList;
    }

    private static List<ICogTargetable> RemoveNotStraightLine(List<ICogTargetable> unitList)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();
        result.AddRange(unitList);
        return result;
    }

    /// <summary>
    /// Uses exact type comparison, so only objects whose runtime type is CogHeroController are
    /// removed; classes deriving from it stay. Each matching iteration removes one occurrence, so
    /// duplicate entries all go.
    /// </summary>
    private static List<ICogTargetable> RemoveHeroes(List<ICogTargetable> unitList)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();

        result.AddRange(unitList);

        foreach (ICogTargetable unit in unitList)
        {
            if (unit.GetType() == typeof(CogHeroController))
            {
                result.Remove(unit);
            }
        }

        return result;
    }

    /// <summary>
    /// Same exact-type removal as RemoveHeroes, applied to CogSoldierController.
    /// </summary>
    private static List<ICogTargetable> RemoveSoldiers(List<ICogTargetable> unitList)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();

        result.AddRange(unitList);
        foreach (ICogTargetable unit in unitList)
        {
            if (unit.GetType() == typeof(CogSoldierController))
            {
                result.Remove(unit);
            }
        }

        return result;
    }

    /// <summary>
    /// Same exact-type removal, applied to CogTotemController.
    /// </summary>
    private static List<ICogTargetable> RemoveTotems(List<ICogTargetable> unitList)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();

        result.AddRange(unitList);
        foreach (ICogTargetable unit in unitList)
        {
            if (unit.GetType() == typeof(CogTotemController))
            {
                result.Remove(unit);
            }
        }

        return result;
    }

    /// <summary>
    /// Same exact-type removal, applied to CogShrineController.
    /// </summary>
    private static List<ICogTargetable> RemoveShrines(List<ICogTargetable> unitList)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();

        result.AddRange(unitList);
        foreach (ICogTargetable unit in unitList)
        {
            if (unit.GetType() == typeof(CogShrineController))
            {
                result.Remove(unit);
            }
        }

        return result;
    }

    /// <summary>
    /// Removes only exact totem and shrine types; entries of every other type, mines included, pass
    /// through.
    /// </summary>
    private static List<ICogTargetable> RemoveAllButSoldiersAndHeroes(List<ICogTargetable> unitList)
    {
        unitList = RemoveTotems(unitList);
        unitList = RemoveShrines(unitList);
        return unitList;
    }

	/// <summary>
	/// Result is every entry whose exact type is not a hero, totem or shrine.
	/// </summary>
	private static List<ICogTargetable> RemoveAllButSoldiers(List<ICogTargetable> unitList)
	{
		unitList = RemoveAllButSoldiersAndHeroes(unitList);
		unitList = RemoveHeroes(unitList);
		return unitList;
	}

    /// <summary>
    /// Non-units pass untouched; a unit is removed when its current to maximum hit point ratio is
    /// above FilterValue percent.
    /// </summary>
    private static List<ICogTargetable> RemoveTooMuchHp(List<ICogTargetable> unitList, int requiredPercent)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();

        result.AddRange(unitList);
        foreach (ICogTargetable unit in unitList)
        {
            if (!(unit is CogUnitController))
            {
                continue;
            }
            // Float division keeps fractions that integer division would truncate to 0. Example
            // with FilterValue 50: 30 of 40 is 0.75, above 0.5, so removed; 20 of 40 is exactly
            // 0.5, not above, so kept.
            if (((float)((CogUnitController)unit).GetCurrentHitPoints() / (float)(((CogUnitController)unit).GetAttribute(CogConstants.UnitAttribute.MaximumHitPoints))) > (requiredPercent / 100f))
            {
                result.Remove(unit);
            }
        }

        return result;
    }

    /// <summary>
    /// Mirror of RemoveTooMuchHp: units below the percent are removed and units exactly at it are
    /// kept.
    /// </summary>
    private static List<ICogTargetable> RemoveNotEnoughHp(List<ICogTargetable> unitList, int requiredPercent)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();

        result.AddRange(unitList);
        foreach (ICogTargetable unit in unitList)
        {
            if (!(unit is CogUnitController))
            {
                continue;
            }
            // Example with FilterValue 50: 19 of 40 is 0.475, below 0.5, so removed; 20 of 40
            // stays.
            if (((float)((CogUnitController)unit).GetCurrentHitPoints() / (float)(((CogUnitController)unit).GetAttribute(CogConstants.UnitAttribute.MaximumHitPoints))) < (requiredPercent / 100f))
            {
                result.Remove(unit);
            }
        }

        return result;
    }

    /// <summary>
    /// Non-mines pass untouched; only mines whose Built flag is false are removed.
    /// </summary>
    private static List<ICogTargetable> RemoveUnbuiltMines(List<ICogTargetable> unitList)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();

        result.AddRange(unitList);
        foreach (ICogTargetable unit in unitList)
        {
            if (!(unit is CogMineController))
            {
                continue;
            }
            if (((CogMineController)unit).Built == false)
            {
                result.Remove(unit);
            }
        }

        return result;
    }

    /// <summary>
    /// Non-mines pass untouched; only mines whose Upgraded flag is true are removed.
    /// </summary>
    private static List<ICogTargetable> RemoveUpgradedMines(List<ICogTargetable> unitList)
	{
		List<ICogTargetable> result = new List<ICogTargetable>();

		result.AddRange(unitList);
		foreach (ICogTargetable unit in unitList)
		{
			if (!(unit is CogMineController))
			{
				continue;
			}
			if (((CogMineController)unit).Upgraded == true)
			{
				result.Remove(unit);
			}
		}
		
		return result;
	}

    /// <summary>
    /// Removes any unit carrying at least one ability of type Enhancement or NegativeEnhancement;
    /// non-units pass untouched.
    /// </summary>
    private static List<ICogTargetable> RemoveEnhancements(List<ICogTargetable> unitList)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();

        result.AddRange(unitList);
        foreach (ICogTargetable unit in unitList)
        {
            if (!(unit is CogUnitController))
            {
                continue;
            }
            foreach (GameObject ability in ((CogUnitController) unit).CurrentAbilities)
            {
                CogAbility abilityScript = ability.GetComponent<CogAbility>();
                if (abilityScript.type == CogAbility.AbilityType.Enhancement ||
                    abilityScript.type == CogAbility.AbilityType.NegativeEnhancement)
                {
                    result.Remove(unit);
                    // Stops scanning at the first match so the unit is removed once.
                    break;
                }
            }
        }

        return result;
    }

	/// <summary>
	/// The foreach casts every entry to CogUnitController, so a non-unit entry throws
	/// InvalidCastException. Strict comparison: with cost 3, a unit costing 2 is removed and one
	/// costing 3 is kept.
	/// </summary>
	private static List<ICogTargetable> RemoveUnitsCostLessThan(List<ICogTargetable> unitList, int cost)
	{
		List<ICogTargetable> result = new List<ICogTargetable>();

		result.AddRange(unitList);
		foreach (CogUnitController unit in unitList)
		{
			if (unit.UnitData.TotalDeployCost < cost)
			{
				result.Remove(unit);
			}
		}
		
		return result;	
	}

	/// <summary>
	/// Same cast requirement as RemoveUnitsCostLessThan; with cost 3, a unit costing 4 is removed
	/// and one costing 3 is kept.
	/// </summary>
	private static List<ICogTargetable> RemoveUnitsCostMoreThan(List<ICogTargetable> unitList, int cost)
	{
		List<ICogTargetable> result = new List<ICogTargetable>();

		result.AddRange(unitList);
		foreach (CogUnitController unit in unitList)
		{
			if (unit.UnitData.TotalDeployCost > cost)
			{
				result.Remove(unit);
			}
		}
		
		return result;	
	}

	/// <summary>
	/// Delegates the range test to CogCombatUtil.GetUnitsInRange, measured from all tiles the
	/// source occupies, and returns only its allowedUnits list.
	/// </summary>
	private static List<ICogTargetable> UnitsWithinRange(List<ICogTargetable> unitList, int range, CogUnitController source)
	{
		return CogCombatUtil.GetUnitsInRange(source, source.GetOccupiedTiles(), range, unitList, false, false, false).allowedUnits;
	}

	/// <summary>
	/// Builds a fresh list of entries that are CogMineController or derive from it; everything else
	/// is dropped.
	/// </summary>
	private static List<ICogTargetable> MinesOnly(List<ICogTargetable> unitList)
	{
		List<ICogTargetable> result = new List<ICogTargetable>();
		foreach (ICogTargetable unit in unitList)
		{
			if (unit is CogMineController)
			{
				result.Add(unit);
			}
		}
		
		return result;
	}

	/// <summary>
	/// A unit is removed only when one of its conditions matches both the key and the source's
	/// UnitInstanceId as BuffSourceId; the same key from another source keeps it. Non-units pass
	/// untouched.
	/// </summary>
	private static List<ICogTargetable> RemoveUnitsWithBuffFromSource(List<ICogTargetable> unitList, string key, CogUnitController source)
	{
		List<ICogTargetable> result = new List<ICogTargetable>();

		result.AddRange(unitList);
		foreach (ICogTargetable unit in unitList)
		{
			CogUnitController cogUnit = unit as CogUnitController;
			if (cogUnit != null)
			{
				foreach (CogUnitCondition condition in cogUnit.UnitConditions)
				{
					if (condition.ConditionKey == key && condition.BuffSourceId == source.UnitInstanceId)
					{
						result.Remove(cogUnit);
						break;
					}
				}
			}
		}
		
		return result;
	}

	/// <summary>
	/// Keep-list built from scratch: non-units are dropped, ability objects without a CogAbility
	/// component are skipped, and a unit is added once on its first ability whose CardID equals the
	/// key.
	/// </summary>
	private static List<ICogTargetable> UnitsWithAbility(List<ICogTargetable> unitList, string key)
	{
		List<ICogTargetable> result = new List<ICogTargetable>();
		foreach (ICogTargetable unit in unitList)
		{
			CogUnitController cogUnit = unit as CogUnitController;
			if (cogUnit != null)
			{
				foreach (GameObject ability in cogUnit.CurrentAbilities)
				{
					CogAbility abilityScript = ability.GetComponent<CogAbility>();
					if(abilityScript!= null && abilityScript.AbilityData.CardID == key)
					{
                        result.Add(cogUnit);
						break;
					}
				}
			}
		}
		
		return result;
	}

	/// <summary>
	/// Mirror of UnitsWithAbility: non-units pass untouched and a unit is removed on its first
	/// ability whose CardID equals the key.
	/// </summary>
	private static List<ICogTargetable>RemoveUnitsWithAbilty(List<ICogTargetable> unitList, string key, CogUnitController source)
	{
		List<ICogTargetable> result = new List<ICogTargetable>();

		result.AddRange(unitList);
		foreach (ICogTargetable unit in unitList)
		{
			CogUnitController cogUnit = unit as CogUnitController;
			if (cogUnit != null)
			{
				foreach (GameObject ability in cogUnit.CurrentAbilities)
				{
					CogAbility abilityScript = ability.GetComponent<CogAbility>();
					if(abilityScript!= null && abilityScript.AbilityData.CardID == key)
					{
						result.Remove(cogUnit);
						break;
					}
				}
			}
		}
		
		return result;
	}

	/// <summary>
	/// Race is matched by lowering both the enum's ToString and the key, so the key's casing does
	/// not matter; non-units are dropped.
	/// </summary>
	private static List<ICogTargetable> UnitsWithRace(List<ICogTargetable> unitList, string key)
	{
		List<ICogTargetable> result = new List<ICogTargetable>();
		
		foreach (ICogTargetable unit in unitList)
		{
			CogUnitController cogUnit = unit as CogUnitController;
			if (cogUnit != null)
			{
				string race = cogUnit.UnitData.Race.ToString();
				string keyLower = key.ToLower();
				race = race.ToLower();
				if(keyLower == race)
				{
					result.Add(cogUnit);					
				}
			}
		}
		return result;
	}

    /// <summary>
    /// Builds a keep-list of units whose controlling player differs from the given one; non-unit
    /// entries are dropped as well.
    /// </summary>
    private static List<ICogTargetable> RemoveUnitsBelongingToPlayer(List<ICogTargetable> unitList, CogCombatPlayerController player)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();
        foreach (ICogTargetable unit in unitList)
        {
            CogUnitController cogUnit = unit as CogUnitController;

            if (cogUnit != null && cogUnit.ControllingPlayer != player)

            {
                result.Add(cogUnit);
            }
        }
        return result;
    }

    /// <summary>
    /// Gate: with a non-null "unit" entry the list survives only if that unit is the source; a
    /// missing or null entry leaves the list unchanged, unlike the SourceIsAttacker gate.
    /// </summary>
    private static List<ICogTargetable> CheckSourceIsSpawned(List<ICogTargetable> unitList, Dictionary<string, object> notificationData, CogUnitController source)
    {
        if (notificationData != null && notificationData.ContainsKey("unit") && notificationData["unit"] != null)
        {
           CogUnitController unit = (CogUnitController) notificationData["unit"];
           if (source != unit)
           {
               return new List<ICogTargetable>(); //return empty list because the source is not the spawned unit
           }
           return unitList;
        }
        return unitList;
    }

    /// <summary>
    /// Gate on the spawned unit's race, compared case-insensitively with FilterValue; a missing or
    /// null "unit" entry leaves the list unchanged.
    /// </summary>
    private static List<ICogTargetable> CheckSpawnedIsRace(List<ICogTargetable> unitList, Dictionary<string, object> notificationData, CogUnitController source, string race)
    {
        if (notificationData != null && notificationData.ContainsKey("unit") && notificationData["unit"] != null)
        {
            CogUnitController unit = (CogUnitController) notificationData["unit"];
            if (unit.UnitData.Race.ToString().ToLower() != race.ToLower())
            {
                return new List<ICogTargetable>(); //return empty list because the spawned unit is not of the race
            }
            return unitList;
        }
        return unitList;
    }

    /// <summary>
    /// Computes missing hit points (maximum minus current) and keeps the single unit with the
    /// largest value; because of &gt;=, a later unit wins ties. Example: A at 4 of 10 and B at 14
    /// of 20 both miss 6, so B is kept. Non-units are ignored and the result holds at most one
    /// entry.
    /// </summary>
    private static List<ICogTargetable> KeepOnlyLowestHP(List<ICogTargetable> unitList)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();
        CogUnitController foundUnit = null;
        int lowestHp = 0;
        foreach (ICogTargetable target in unitList)
        {
            if (target is CogUnitController)
            {
                CogUnitController unit = (CogUnitController)target;
                int damage = unit.GetAttribute(CogConstants.UnitAttribute.MaximumHitPoints) - unit.GetCurrentHitPoints();
                // The null check seeds the first unit even when its missing hit points would
                // compare below the starting 0.
                if (damage >= lowestHp || foundUnit == null)
                {
                    foundUnit = unit;
                    lowestHp = damage;
                }
            }
        }

        if (foundUnit != null)
        {
            result.Add(foundUnit);
        }
        return result;
    }

    /// <summary>
    /// For each unit target, finds its occupied tile nearest to the source along the same row or
    /// column, then walks the tiles between them; a target with no aligned tile, or with a blocked
    /// or off-map tile on the way, is dropped.
    /// </summary>
    private static List<ICogTargetable> UnitsCanBeCharged(List<ICogTargetable> unitList, CogUnitController source)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();
        foreach (ICogTargetable target in unitList)
        {
            Vector2 bestTile = new Vector2(0f,0f);
            int lowestDistance = 0;
            bool unitInWay = true;
            if (!(target is CogUnitController))
            {
                continue;
            }
            foreach(Vector2 tile in target.GetOccupiedTiles())
            {
                int dist = 0;
                // Tiles sharing neither x nor y with the source cannot be reached in a straight
                // line. Example: source at (2,3) and tile (5,3) share y, giving distance 3.
                if (tile.x != source.GetTile().x && tile.y != source.GetTile().y)
                {
                    continue;
                }
                if (tile.x == source.GetTile().x)
                {
                    dist = Math.Abs(((int)tile.y) - ((int)source.GetTile().y));
                }
                else if (tile.y == source.GetTile().y)
                {
                    dist = Math.Abs(((int)tile.x) - ((int)source.GetTile().x));
                }
                // The first non-zero distance seeds lowestDistance and later smaller ones replace
                // it; finding any aligned tile marks the target as reachable so far.
                if ((lowestDistance == 0 && dist != 0) || lowestDistance > dist)
                {
                    lowestDistance = dist;
                    bestTile = tile;
                    unitInWay = false;                    
                }
            }
            if (unitInWay)
            {
                continue;
            }
            int count = 1;
            // An adjacent target at distance 1 needs no path check and is accepted directly.
            if (lowestDistance > 1)
            {
                // Checks the tiles 1 to lowestDistance minus 1 steps from the source and stops at
                // the first blocked one. Example: distance 3 checks the tiles 1 and 2 steps away.
                do
                {
                    Vector2 newTile;

                    // Front steps along +x for player number 1 and along -x otherwise, Back is the
                    // reverse, Above steps along +y, and any other direction along -y.
                    CogConstants.AttackDirection attackDirection = CogCombatUtil.AttackingDirection(source.GetTile(), bestTile, source.ControllingPlayer.number);

                    if (attackDirection == CogConstants.AttackDirection.Front)
                    {
                        if (source.ControllingPlayer.number == 1)
                        {
                            newTile = source.GetTile() + new Vector2(count, 0f);
                        }
                        else
                        {
                            newTile = source.GetTile() + new Vector2(-count, 0f);
                        }
                    }
                    else if (attackDirection == CogConstants.AttackDirection.Back)
                    {
                        if (source.ControllingPlayer.number == 1)
                        {
                            newTile = source.GetTile() + new Vector2(-count, 0f);
                        }
                        else
                        {
                            newTile = source.GetTile() + new Vector2(count, 0f);
                        }
                    }
                    else if (attackDirection == CogConstants.AttackDirection.Above)
                    {
                        newTile = source.GetTile() + new Vector2(0f, count);
                    }
                    else
                    {
                        newTile = source.GetTile() + new Vector2(0f,-count);
                    }

                    List<ICogTargetable> tmpList = new List<ICogTargetable>();
                    tmpList.Add(source);
                    List<Vector2> tilesNeeded = CogCombatUtil.OccupiedGroundTiles(null, tmpList, false, true, false);
                    // The step is blocked when it appears in the tile list
                    // CogCombatUtil.OccupiedGroundTiles returns for a list holding only the
                    // source, or when CogCombatUtil.TileIsInMap rejects it.
                    if (tilesNeeded.Contains(newTile) || !CogCombatUtil.TileIsInMap(newTile))
                    {
                        unitInWay = true;
                    }
                    count++;
                } while (count < lowestDistance && !unitInWay);
            }
            if (!unitInWay)
            {
                result.Add(target);
            }
        }
        return result;
    }

    /// <summary>
    /// A target is rejected as soon as any of its occupied tiles lies closer than range to the
    /// source's tile. Example with range 2: a target covering tiles at distances 1 and 3 is
    /// rejected.
    /// </summary>
    private static List<ICogTargetable> MinimumRange(List<ICogTargetable> unitList, CogUnitController source, int range)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();
        foreach (ICogTargetable target in unitList)
        {
            bool validTarget = true;
            foreach(Vector2 tileCheck in target.GetOccupiedTiles())
            {
                int distance = CogCombatUtil.DistanceBetweenTiles(tileCheck, source.GetTile());
                if (distance < range)
                {
                    validTarget = false;
                    break;
                }
            }            
            if (validTarget)
            {
                result.Add(target);
            }
        }

        return result;
    }

    /// <summary>
    /// Keeps only the source, and only if it is still in the list; otherwise returns an empty list.
    /// </summary>
    private static List<ICogTargetable> RemoveAllButSource(List<ICogTargetable> unitList, CogUnitController source)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();
        if (unitList.Contains(source))
        {
            result.Add(source);
        }
        return result;
    }

    /// <summary>
    /// Every entry is cast to CogUnitController, so non-units throw; a unit is added once, on its
    /// first condition whose ConditionKey equals the key.
    /// </summary>
    private static List<ICogTargetable> UnitsWithCondition(List<ICogTargetable> unitList, string key)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();
        foreach (CogUnitController unit in unitList)
        {
            foreach (CogUnitCondition condition in unit.UnitConditions)
            {
                if (condition.ConditionKey == key)
                {
                    result.Add(unit);
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Every entry is cast to CogUnitController; units whose CurrentMovementType is anything but
    /// Fly are kept.
    /// </summary>
    private static List<ICogTargetable> RemoveFlying(List<ICogTargetable> unitList)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();
        foreach (CogUnitController unit in unitList)
        {
            if (unit.CurrentMovementType != CogConstants.MovementType.Fly)
            {
                result.Add(unit);
            }
        }

        return result;
    }

    /// <summary>
    /// Every entry must be a CogMineController or the foreach cast throws; keeps mines that
    /// CogUtil.IsFriendly reports as friendly to the source.
    /// </summary>
    private static List<ICogTargetable> FriendlyMines(List<ICogTargetable> unitList, CogUnitController source)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();
        foreach (CogMineController mine in unitList)
        {
            if (CogUtil.IsFriendly(mine,source))
            {
                result.Add(mine);
            }
        }
        return result;
    }

    //scope = All gives us all enhancements (on the board)
    //scope = Friendly gives us enhancements owned by the players side
    //scope = Enemy Gives us enhancments owned by the enemies side
    private static List<ICogTargetable> KeepOnlyEnhancements(List<ICogTargetable> unitList, CogCombatUtil.UnitListScope scope)
    {
        // Friendly or enemy is judged against each target's own controlling player, compared with
        // the controller of the enhancement's AbilitySource. Example: a unit controlled by player
        // 1 whose enhancement came from a player 2 source is kept under Enemy scope and dropped
        // under Friendly. Non-units and units with no enhancement ability are dropped.
        List<ICogTargetable> result = new List<ICogTargetable>();
        foreach (ICogTargetable target in unitList)
        {
            if (!(target is CogUnitController))
            {
                continue;
            }
            CogCombatPlayerController player = null;
            if (scope == CogCombatUtil.UnitListScope.Enemy)
            {
                player = CogCombatUtil.GetOtherPlayer(((CogUnitController) target).ControllingPlayer);
            }
            else if (scope == CogCombatUtil.UnitListScope.Friendly)
            {
                player = ((CogUnitController) target).ControllingPlayer;
            }

            CogAbility ability = ((CogUnitController) target).GetEnhancementAbility();
            if (ability != null)
            {
                if (player == null || player == ability.AbilitySource.ControllingPlayer)
                {
                    result.Add(target);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Keeps units within range, inclusive, of the last entry in "previousTargets".
    /// notificationData must be non-null, and a present but empty previousTargets list makes the
    /// Count - 1 index throw. Both sides are cast to ICogMapOccupiable. Example with range 2:
    /// distances 0, 1 and 2 are kept and 3 is dropped. A missing entry yields an empty list.
    /// </summary>
    private static List<ICogTargetable> UnitsInRangeOfPreviousTarget(List<ICogTargetable> unitList, int range, Dictionary<string, object> notificationData)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();

        if (notificationData.ContainsKey("previousTargets") && notificationData["previousTargets"] != null)
        {
            List<ICogTargetable> previousTargets = (List<ICogTargetable>) notificationData["previousTargets"];
            ICogTargetable lastTarget = previousTargets[previousTargets.Count - 1];
            foreach (ICogTargetable unit in unitList)
            {
                int distance = CogCombatUtil.DistanceBetweenTiles((ICogMapOccupiable)unit, (ICogMapOccupiable)lastTarget);
                if (distance <= range)
                {
                    result.Add(unit);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Every entry is cast to CogUnitController; only units whose CurrentMovementType is Fly are
    /// kept.
    /// </summary>
    private static List<ICogTargetable> FlyingUnits(List<ICogTargetable> unitList)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();

        foreach (CogUnitController unit in unitList)
        {
            if (unit.CurrentMovementType == CogConstants.MovementType.Fly)
            {
                result.Add(unit);
            }
        }
        return result;
    }

    /// <summary>
    /// Ignores the candidate list entirely: returns the source alone when both units share a
    /// controlling player, two null controllers included, and an empty list otherwise.
    /// </summary>
    private static List<ICogTargetable> IfUnitIsFriendly(CogUnitController source, CogUnitController target)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();
        if (source.ControllingPlayer == target.ControllingPlayer)
        {
            result.Add(source);
        }
        return result;
    }
    
    /// <summary>
    /// Enemy means exactly one of the two controllers is null, or both exist with different player
    /// numbers; two null controllers count as not enemies, so the result is empty.
    /// </summary>
    private static List<ICogTargetable> IfUnitIsEnemy(CogUnitController source, CogUnitController target)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();
        if ((source.ControllingPlayer == null && target.ControllingPlayer != null) || (target.ControllingPlayer == null && source.ControllingPlayer != null) ||
            (target.ControllingPlayer != null && source.ControllingPlayer != null && source.ControllingPlayer.number != target.ControllingPlayer.number))
        {
            result.Add(source);
        }
        return result;
    }

    /// <summary>
    /// Seeds the result with the first entry, then swaps in any entry strictly closer to the
    /// target's tile, so the earliest entry wins ties. Example: distances 3, 1, 1 keep the second
    /// entry. An empty input gives an empty result, and the result never holds more than one entry.
    /// </summary>
    private static List<ICogTargetable> UnitClosestToTarget(List<ICogTargetable> unitList, CogUnitController target)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();
        ICogTargetable unit = null;
        int lowestDistance = 0;
        if (unitList.Count > 0)
        {
            result.Add(unitList[0]);
            unit = unitList[0];
            lowestDistance = CogCombatUtil.DistanceBetweenTiles(target.GetTile(), unitList[0].GetTile());
        }

        foreach (ICogTargetable testTarget in unitList)
        {
            if (CogCombatUtil.DistanceBetweenTiles(target.GetTile(), testTarget.GetTile()) < lowestDistance)
            {
                result.Remove(unit);
                result.Add(testTarget);
                unit = testTarget;
                lowestDistance = CogCombatUtil.DistanceBetweenTiles(target.GetTile(), testTarget.GetTile());
            }
        }
        return result;
    }

    /// <summary>
    /// Result lists totems (by is check) first, followed by the units that KeepOnlyEnhancements
    /// keeps under the All scope.
    /// </summary>
    private static List<ICogTargetable> EnhancementsAndTotems(List<ICogTargetable> unitList)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();

        foreach (ICogTargetable unit in unitList)
        {
            if (unit is CogTotemController)
            {
                result.Add(unit);
            }
        }

        result.AddRange(KeepOnlyEnhancements(unitList, CogCombatUtil.UnitListScope.All));

        return result;
    }

    /// <summary>
    /// The empty list created first is replaced by the closest of the enhancement and totem entries
    /// to the source's tile.
    /// </summary>
    private static List<ICogTargetable> ClosestEnhancementOrTotem(List<ICogTargetable> unitList, CogUnitController sourceUnit)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();

        result = UnitClosestToTarget(EnhancementsAndTotems(unitList), sourceUnit);
        return result;
    }

    /// <summary>
    /// Sorts by descending distance from a fixed point rather than from the source's tile: (0,0)
    /// when the source's controller has number 1, (14,0) otherwise. It empties the list passed in
    /// by removing each pick, which ApplyFilters tolerates because it passes its working copy and
    /// reassigns. Every entry is cast to CogUnitController.
    /// </summary>
    private static List<ICogTargetable> SortUnitsBasedOnDistance(List<ICogTargetable> unitList, CogUnitController sourceUnit)
    {
        List<ICogTargetable> unitsSorted = new List<ICogTargetable>();

        Vector2 source;
        if (sourceUnit.ControllingPlayer.number == 1)
        {
            source = new Vector2(0f, 0f);
        }
        else
        {
            source = new Vector2(14f, 0f);
        }
        
        // while not all units are sorted
        while(unitList.Count > 0)
        {
            // Starting at -1 lets the first unit beat it at any non-negative distance, so each
            // pass removes one unit and the loop ends. The strict comparison keeps the earlier
            // unit on ties. Example: distances 2, 5, 5 sort as the first 5, then the second 5,
            // then 2.
            int highestDistance = -1;
            ICogTargetable highestUnit = null;

            // find the unit with the highest distance
            foreach (CogUnitController unit in unitList)
            {
                int distance = CogCombatUtil.DistanceBetweenTiles(source, unit.GetTile());

                if (distance > highestDistance)
                {
                    highestUnit = unit;
                    highestDistance = distance;
                }
            }

            // found highest distance unit, remove from originial list, and add to sorted list
            if (highestUnit != null)
            {
                unitList.Remove(highestUnit);
                unitsSorted.Add(highestUnit);
            }
        }

        return unitsSorted;
    }

    /// <summary>
    /// Keeps only units at exactly the given distance from the "target" entry, not within it.
    /// Example with range 2: a unit at distance 1 is dropped. notificationData must be non-null; a
    /// missing or null target yields an empty list.
    /// </summary>
    private static List<ICogTargetable> UnitsInSpecificRangeOfTarget(List<ICogTargetable> unitList, int range,
        Dictionary<string, object> notificationData)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();

        if (notificationData.ContainsKey("target") && notificationData["target"] != null)
        {
            ICogTargetable target = (ICogTargetable) notificationData["target"];
            foreach (ICogTargetable unit in unitList)
            {
                int distance = CogCombatUtil.DistanceBetweenTiles((ICogMapOccupiable)unit, (ICogMapOccupiable)target);
                if (distance == range)
                {
                    result.Add(unit);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Exact type comparison: only objects whose runtime type is CogHeroController are kept, not
    /// subclasses.
    /// </summary>
    private static List<ICogTargetable> HeroesOnly(List<ICogTargetable> unitList)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();
        foreach (ICogTargetable target in unitList)
        {
            if (target.GetType() == typeof(CogHeroController))
            {
                result.Add(target);
            }
        }
        return result;
    }

    /// <summary>
    /// Non-units are dropped; units whose UnitData.id equals the key are removed. Example: key 7
    /// drops a unit with id 7 and keeps one with id 8.
    /// </summary>
    private static List<ICogTargetable> RemoveUnitsOfUnitId(List<ICogTargetable> unitList, int key, CogUnitController source)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();
        
        foreach (ICogTargetable unit in unitList)
        {
            CogUnitController cogUnit = unit as CogUnitController;
            if (cogUnit != null)
            {
                int unitId = cogUnit.UnitData.id;
                if (key != unitId)
                {
                     result.Add(unit);
                }
            }
        }
        
        return result;
    }

    /// <summary>
    /// Gate: if any entry is a unit of the given race (case-insensitive), the result is the source
    /// alone; the matching units themselves are not kept. The break ensures the source is added
    /// once. No match gives an empty list.
    /// </summary>
    private static List<ICogTargetable> IfUnitIsRaceAffectSource(List<ICogTargetable> unitList, string key, CogUnitController source)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();
        
        foreach (ICogTargetable unit in unitList)
        {
            CogUnitController cogUnit = unit as CogUnitController;
            if (cogUnit != null)
            {
                string race = cogUnit.UnitData.Race.ToString();
                string keyLower = key.ToLower();
                race = race.ToLower();
                if (keyLower == race)
                {
                    result.Add(source);
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Every entry is cast to CogUnitController; units are kept only when their OwningPlayer is
    /// also their ControllingPlayer.
    /// </summary>
    private static List<ICogTargetable> IfControllingPlayerIsOwningPlayer(List<ICogTargetable> unitList)
    {
        List<ICogTargetable> result = new List<ICogTargetable>();

        foreach (CogUnitController unit in unitList)
        {
            if (unit.OwningPlayer == unit.ControllingPlayer)
            {
                result.Add(unit);
            }
        }
        return result;
    }

    /// <summary>
    /// Gate: the list survives only when the "unit" entry is controlled by the same player as the
    /// unit parameter; a missing or null entry yields an empty list, and notificationData must be
    /// non-null.
    /// </summary>
    private static List<ICogTargetable> DestroyedUnitIsFriendly(List<ICogTargetable> unitList,
        Dictionary<string, object> notificationData, CogUnitController unit)
    {
        if (notificationData.ContainsKey("unit") && notificationData["unit"] != null)
        {
            CogUnitController destroyedUnit = (CogUnitController) notificationData["unit"];
            if (destroyedUnit.ControllingPlayer == unit.ControllingPlayer)
            {
                return unitList;
            }
        }
        return new List<ICogTargetable>();
    }

    /// <summary>
    /// Gate: the list survives only when the "unit" entry is a CogSoldierController but not a
    /// CogHeroController. The is checks count subclasses, so any hero type is rejected even if it
    /// also derives from the soldier type. Anything else, or a missing entry, yields an empty list.
    /// </summary>
    private static List<ICogTargetable> DestroyedUnitIsSoldier(List<ICogTargetable> unitList,
        Dictionary<string, object> notificationData)
    {
        if (notificationData.ContainsKey("unit") && notificationData["unit"] != null)
        {
            CogUnitController unit = (CogUnitController) notificationData["unit"];
            if (unit is CogSoldierController && !(unit is CogHeroController))
            {
                return unitList;
            }
        }
        return new List<ICogTargetable>();
    }
}
