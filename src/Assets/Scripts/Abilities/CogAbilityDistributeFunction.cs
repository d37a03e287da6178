/*
 * Works out a numeric amount for an ability function from the trigger's notification data, scales
 * it, and spreads it over the affected units before the base class runs the function on them. The
 * amount comes from the amountType source, is multiplied by a unit count when multiplierProperties
 * asks for one, and is then turned into amountPerUnit by the distribution type. Several sources
 * and SharedPain read or change the CogAttackInfo under "attackInfo", so the trigger's data must
 * carry the keys the chosen types read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AmountMultiplierProperties
{
    /// <summary>
    /// When this is None, no multiplier is applied; otherwise the amount is multiplied by the count
    /// of these targetables within multiplierOwner's scope.
    /// </summary>
    public CogAbility.Targetables multiplyAmountByCountOf = CogAbility.Targetables.None;
    public CogCombatUtil.UnitListScope multiplierOwner = CogCombatUtil.UnitListScope.All;
}

public class CogAbilityDistributeFunction : CogAbilityFunction
{
    protected CogAbility.AmountType amountType;
    protected int amount;
    protected CogAbility.AmountDistributionType amountDistributionType;
    protected int amountPerUnit;
    /// <summary>
    /// Scales only the EachReceivesAmount result: 10 with a modifier of 1.5 gives 15.
    /// </summary>
    protected float amountModifier = 1.0f;

    public AmountMultiplierProperties multiplierProperties;

    public CogAbilityDistributeFunction()
    {
    }

    public override void doFunctionOnAffectedUnits(List<ICogTargetable> affectedUnitList, Dictionary<string, object> notificationData)
    {
        int appliedAmount = 0;

        switch (amountType)
        {
            case CogAbility.AmountType.SpecifiedAmount:
                {
                    appliedAmount = amount;
                    break;
                }
            case CogAbility.AmountType.DamageFromAttack:
                {
                    CogAttackInfo attackInfo = (CogAttackInfo)notificationData["attackInfo"];
                    // The full damage is read before the multiplier is reset below, so the
                    // returned value still includes it.
                    appliedAmount = attackInfo.GetFullDamage();

                    // Undo damage multiplier so it doesn't get applied twice
                    attackInfo.DamageMultiplier = 1.0f; 
                    break;
                }
            case CogAbility.AmountType.DamgeDoneAfterModifiers:
                {
                    appliedAmount = (int)notificationData["appliedDamage"];
                    break;
                }

            case CogAbility.AmountType.PercentageOfTargetHealth:
                {
                    CogUnitController targetUnit = (CogUnitController)notificationData["target"];
                    // Integer truncation of a percentage: amount 25 on a unit with 40 max hit
                    // points gives 10.
                    appliedAmount = (int)(targetUnit.UnitData.MaxHitPoints * (amount / 100.0f));
                    break;
                }
            case CogAbility.AmountType.MultipleOfTargetCost:
                {
                    CogUnitController targetUnit = (CogUnitController)notificationData["target"];
                    appliedAmount = targetUnit.UnitData.TotalDeployCost * amount;
                    break;
                }
        }

        if (multiplierProperties.multiplyAmountByCountOf != CogAbility.Targetables.None)
        {
            // A count of zero makes the amount zero, whatever its source.
            appliedAmount *= CogUtil.GetCountOfTargetable(multiplierProperties.multiplyAmountByCountOf, multiplierProperties.multiplierOwner, this.AbilitySource.ControllingPlayer, false);
        }

        switch (amountDistributionType)
        {
            case CogAbility.AmountDistributionType.EachReceivesAmount:
                {
                    // Math.Round rounds halves to even by default, so 2.5 becomes 2 and 3.5
                    // becomes 4.
                    amountPerUnit = (int)System.Math.Round(appliedAmount * amountModifier);
                    break;
                }
            case CogAbility.AmountDistributionType.SharedPain:
                {
                    // Combine amount with other units in unitList for one big hit on the target
                    CogAttackInfo attackInfo = (CogAttackInfo)notificationData["attackInfo"];
                    // The divisor counts the target as well as the listed units, so 10 damage over
                    // 3 listed units gives 10 / 4 = 2 by integer division, which becomes the
                    // attack's damage.
                    amountPerUnit = appliedAmount / (affectedUnitList.Count + 1);

                    attackInfo.Damage = amountPerUnit;
                    attackInfo.IgnoreDefense = true; // Don't apply defenes more than once
				    break;
                }
            case CogAbility.AmountDistributionType.Split:
                {
                    // Integer division drops the remainder: 10 over 3 units gives 3 each.
                    amountPerUnit = appliedAmount / affectedUnitList.Count;
                    break;
                }
        }

        // amountPerUnit is already set on this instance when the base class runs the function on
        // the units.
        base.doFunctionOnAffectedUnits(affectedUnitList, notificationData);
    }
}
