/*
 * Adds a bonus to the Damage of the CogAttackInfo stored under "attackInfo": damage when the
 * target unit's faction equals faction, otherwise defaultDamage.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogAttackModifierAbilityFunction : CogAbilityFunction {
    public int damage;
    public CogConstants.Faction faction = CogConstants.Faction.None;
    public int defaultDamage = 5;

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
        if(triggerType == CogAbility.TriggerType.OnBeforeUnitAttacks){
            Debug.LogWarning("Attempting to modify damage before the unit attacks. This will get overridden. Use OnBeforeUnitGivesDamage instead.");
        }
        // With no attack payload there is nothing to change, so the effect reports failure;
        // WillRunOnTarget makes the same key test.
        if(notificationData.ContainsKey("attackInfo")){
            // Example: with damage 3 and an incoming Damage of 10, a matching faction gives 13,
            // and any other faction gives 15 from the default of 5.
            if(((CogUnitController)target).UnitData.Faction == faction){
                ((CogAttackInfo)notificationData["attackInfo"]).Damage += damage;
            }else{
                ((CogAttackInfo)notificationData["attackInfo"]).Damage += defaultDamage;
            }
            return true;
        }

        return false;
    }

    override protected bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
        return (notificationData.ContainsKey("attackInfo"));
    }

    public override string[] GetTextureAtlasPaths() {
        return null;
    }

}
