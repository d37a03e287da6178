/*
 * Makes a unit attack a second time, or strike back at its attacker, after an attack event. The
 * event must provide the attack info under "attackInfo" and the other unit under "target". A
 * missing key throws when the dictionary is indexed. Both modes return without attacking once
 * either unit is dead. Counters are marked as retaliation, so a counter is never itself countered.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogSecondAttackAbilityFunction : CogAbilityFunction
{
    // Determines if this function does counter attacks or normal attacks.
    public bool counterAttack;
    
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        if (CogGamePhaseController.Instance.InPlayback || !(target is CogUnitController) || notificationData == null)
            return false;

        // WillRunOnTarget only checks that the data is non-null, not that these keys exist.
        CogAttackInfo attackInfo = (CogAttackInfo)notificationData["attackInfo"];
        CogUnitController defender = (CogUnitController)notificationData["target"];
        CogUnitController attacker = (CogUnitController)target;

        if (!counterAttack)
        {
            // This is a basic double attack.
            if (!defender.IsDead() && !attacker.IsDead())
            {
                // disable parent ability so we don't retrigger attacks...
                bool status = ParentAbility.AbilityEnabled;

                ParentAbility.AbilityEnabled = false;

                // Uses the units recorded in the attack info rather than the local attacker and
                // defender.
                CogCombatController.Instance.Attack(attackInfo.Attacker, attackInfo.Defender, false, false, true);

                ParentAbility.AbilityEnabled = status;
            }
            else
            {
                Debug.LogWarning("Cancelled Double Attack - Unit is already dead");
            }
        }
        else
        {
            // The copy is edited, so the original attack info shared through notificationData is
            // left untouched.
            CogAttackInfo counterAttackInfo = new CogAttackInfo(attackInfo);

            // Retaliations are not answered, which is what stops counter-attacks from bouncing
            // back and forth. A positive AttackDisableCount also blocks the counter.
            if (counterAttackInfo.IsRetaliation || defender.AttackDisableCount > 0)
            {
                if(counterAttackInfo.IsRetaliation)
                    Debug.Log("Attack was a realiation. Do not counter it.");
                else
                    Debug.Log("Unit's attack has been disabled (Stasis?).  Do not counter.");
                return false;
            }

            // Roles are swapped: the unit that was hit becomes the attacker against the target
            // unit.
            counterAttackInfo.Attacker = defender;
            counterAttackInfo.Defender = (CogUnitController)target;
            counterAttackInfo.IsRetaliation = true;

            // This is a counter attack
            if (!defender.IsDead() && !attacker.IsDead())
            {
                // The crit flag from the original attack carries over to the counter.
                CogCombatController.Instance.Attack(counterAttackInfo.Attacker, counterAttackInfo.Defender, counterAttackInfo.IsCrit, true, true);
            }
            else
            {
                Debug.LogWarning("Cancelled Counter Attack - Unit is already dead");
            }
        }

        return true;
    }

    public override string[] GetTextureAtlasPaths() { return null; }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
     	return target is CogUnitController && notificationData != null && !CogGamePhaseController.Instance.InPlayback;
    }
}
