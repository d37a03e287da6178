/*
 * Changes how many attacks a unit has left, driven by AttackNumber: it increments, sets, or does
 * both in that order, depending on the two flags.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogAttacksRemainingFunction : CogAbilityFunction {
    public bool IncrementByAttackNumber;
    public int AttackNumber;
    public bool SetToSpecificAttackNumber = true;

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
        // Targets that do not implement ICogUnitConditionAffectable are logged with a warning and
        // rejected.
        if(!(target is ICogUnitConditionAffectable)) {
            Debug.LogWarning("[WARN] Target is not affectable; " + gameObject + " target:" + target);
            return false;
        }
        
        CogUnitController hitTarget = target as CogUnitController;
        if (IncrementByAttackNumber)
            hitTarget.IncrementAttacksRemaining(AttackNumber);
        if (SetToSpecificAttackNumber)
            hitTarget.SetAttacksRemaining(AttackNumber);
              
        return true;
    }
    
}
