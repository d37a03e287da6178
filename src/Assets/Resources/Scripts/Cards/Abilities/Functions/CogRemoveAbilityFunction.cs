/*
 * Strips one ability, identified by its card id, from a targeted unit.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogRemoveAbilityFunction : CogAbilityFunction
{
    public string abilityId;

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
       if(!(target is CogUnitController))
        	return false;
        CogUnitController targetUnit = (CogUnitController)target;
        
        // Look up the ability...
        foreach (GameObject entry in targetUnit.CurrentAbilities)
        {
            CogAbility entryAbility = entry.GetComponent<CogAbility>();
            
            // if it's this ability, then remove it.
            if (entryAbility.AbilityData.CardID == abilityId)
            {                    
                targetUnit.RemoveAbility(entryAbility);
                break;
            }
        }
        
        // Reports success even when the unit had no matching ability.
        return true;
    }

    public override string[] GetTextureAtlasPaths() { return null; }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
       return target is CogUnitController;
    }
}
