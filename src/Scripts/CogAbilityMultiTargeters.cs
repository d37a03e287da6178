/*
 * Extends single-unit targeting into a chain. Starting from the chosen initial target, it keeps
 * picking the next closest enemy unit that passes SequenceFilters and is not already in the chain.
 * It stops when SequenceLength units are chosen or no candidate remains. The finished chain is
 * written back into the notification data under "targetSequence" and "previousTargets" before the
 * ability is used.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogAbilityUnitSequenceTargeter : CogAbilityUnitTargeter
{
  public int SequenceLength = 1;
  public List<CogAbilityTargetFilter.CogFilter> SequenceFilters = new List<CogAbilityTargetFilter.CogFilter>();

  public override Dictionary<string, object> PopulateTargets(CogUnitController unit, Dictionary<string, object> notificationData)
  {
    notificationData = base.PopulateTargets(unit,notificationData);
    if(notificationData == null)
    {
      Debug.LogError("[ERROR] No notification data provided for Ability Unit Sequence Targeter");
      return notificationData;
    }
    if(unit == null)
    {
      Debug.LogError("[ERROR] No source unit provided for Ability Unit Sequence Targeter");
      return notificationData;
    }
    if (notificationData.ContainsKey("target"))
    {
      ICogTargetable init = (ICogTargetable) notificationData["target"];
      List<ICogTargetable> targetSequenceList = new List<ICogTargetable>();
      targetSequenceList.Add(init);

      List<ICogTargetable> allEnemyUnits = new List<ICogTargetable>();
      foreach (CogUnitController enemy in unit.ControllingPlayer.EnemeyUnitList)
      {
        allEnemyUnits.Add(enemy);
      }
      // The initial target already fills one slot, so only SequenceLength-1 more are sought; with
      // SequenceLength 3 the loop runs at most twice, and with 1 or less it does not run at all.
      for (int i = 0; i < (SequenceLength-1); i++)
      {
        List<ICogTargetable> filteredTargets = allEnemyUnits;
        // Filters receive the chain built so far through this key.
        notificationData["previousTargets"] = targetSequenceList;
        CogAbilityTargetFilter.ApplyFilters(ref filteredTargets, SequenceFilters, unit, notificationData);
        foreach(ICogTargetable target in targetSequenceList)
        {
          filteredTargets.Remove(target);
        }    
        // The search starts from init, which is reassigned on every pass, so each link is the
        // closest to the previous link rather than to the first target.
        init = CogCombatUtil.GetNextClosestTargetInList(init, filteredTargets);
        if (init == null) break;
        else targetSequenceList.Add(init);
      }
      notificationData["targetSequence"] = targetSequenceList;
      notificationData["previousTargets"] = targetSequenceList;
    }
    else
    {
      Debug.LogWarning("[WARN] Could not find initial target in UseAbility for sequenced targets.");
    }
    
    return notificationData;
  }

  public override void UseAbility(Dictionary<string, object> notificationData)
  {
    // Targets are rebuilt from sourceUnit, not from a "source" entry in the data, before the unit
    // targeter passes them on.
    notificationData = PopulateTargets(sourceUnit, notificationData);
    base.UseAbility(notificationData);
  }
}
