/*
 * Ability functions for offensive combat effects: dealing damage, adjusting an attack that is
 * already under way, reflecting an attack back at its attacker, downgrading mines and killing
 * units. Each class overrides DoEffect to apply its effect and WillRunOnTarget to pre-check the
 * target, and returns null from GetTextureAtlasPaths. CogDamageAbilityFunction builds a
 * CogAttackInfo and passes it to the defender's Defend. It sends that same object in its
 * notifications under the "attackInfo" key. The multiplier, resist, vulnerability and deflect
 * functions read that key from notificationData and change the shared object in place, so later
 * readers of the same attack see the changes.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Cog damage ability function.
/// </summary>
public class CogDamageAbilityFunction : CogAbilityDistributeFunction
{
	public CogConstants.DamageType damageType = CogConstants.DamageType.Physical;
	
	public CogConstants.DamageHitEffect HitEffect;

	public int damageAmount;
	public float damageAmountModifier = 1f;
	public CogAbility.AmountType damageAmountType;
	public CogAbility.AmountDistributionType damageAmountDistributionType;
	public bool ignoreDefense;
	public bool playDefendAnimation = true;
	public float hitDelay;
	public bool sendDamageNotification;
	public bool IsRetaliation;
	
	/// <summary>
	/// Copies the damage-prefixed settings onto the inherited amount, amountModifier, amountType
	/// and amountDistributionType fields. Awake does this only once, so call it again after
	/// changing any damage setting at runtime.
	/// </summary>
	public void RefreshProperties()
	{
		amount = damageAmount;
		amountModifier = damageAmountModifier;
		amountType = damageAmountType;
		amountDistributionType = damageAmountDistributionType;
	}
	
	protected override void Awake()
    {
		RefreshProperties();
    }
	
	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
		CogAttackInfo attackInfo = new CogAttackInfo();
		attackInfo.Attacker = unit;
		// Damage comes from the inherited amountPerUnit, not from damageAmount directly.
		attackInfo.Damage = amountPerUnit;
        attackInfo.PlayAnimation = playDefendAnimation;
        attackInfo.HitDelay = hitDelay;
        attackInfo.SendDamageNotifiation = sendDamageNotification;
        attackInfo.IsRetaliation = IsRetaliation;
        // && binds tighter than ||, so this reads (parent is a spell) or ignoreDefense: every
        // spell ignores defense whatever the flag says.
        if (ParentAbility != null && ParentAbility.type == CogAbility.AbilityType.Spell || ignoreDefense)
        {
            attackInfo.IgnoreDefense = true;
        }
        else
        {
            attackInfo.IgnoreDefense = false;
        }

        // The type check runs after attackInfo is filled in, so a non-unit target returns false
        // with no notification sent and no damage dealt.
        if (!(target is CogUnitController))
        {
            return false;
        }
		attackInfo.Defender = (CogUnitController)target;

        attackInfo.DamageType = damageType;

        Dictionary<string, object> args = new Dictionary<string, object>();
        args["attackInfo"] = attackInfo;
        // The targeter entry is added only when this GameObject has a CogAbilityTargeter, and then
        // the parent ability is cast to CogActivatedAbility, so that setup expects an activated
        // parent ability.
        if (GetComponent<CogAbilityTargeter>() != null)
        {
            args["targeter"] = ((CogActivatedAbility)_parentAbility).GetPrimaryTargeter();
        }

        // Sent before Defend, with args holding the same attackInfo object, so a listener that
        // changes it alters the damage about to be applied.
        if (ParentAbility != null && ParentAbility.type == CogAbility.AbilityType.Spell)
        {
            CogNotificationController.Instance.SendNotification("cogBeforeSpellDamage", args);
        }
        attackInfo.DamageHitEffect = HitEffect;
		((CogUnitController)target).Defend(attackInfo);

        // The after-damage notification carries the attacker, target and the same attackInfo
        // object. CogDeflectDamageAbilityFunction reads exactly these three keys.
        Dictionary<string, object> notification = new Dictionary<string, object>();
        notification.Add("attacker", unit);
        notification.Add("target", target);
        notification.Add("attackInfo", attackInfo);
        CogNotificationController.Instance.SendNotification("cogAfterUnitReceiveDamage", notification);

        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
		return target is CogUnitController;
    }
}


/// <summary>
/// Cog damage multiplier ability function.
/// </summary>
public class CogDamageMultiplierAbilityFunction : CogAbilityFunction
{
    public float damageMultiplier;
    
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        // Rejects non-units and any multiplier of zero or below before notificationData is
        // touched.
        if (!(target is CogUnitController) || damageMultiplier <= 0f)
		{
			return false;
		}
		
		// notificationData must hold an "attackInfo" entry, because unlike the resist and
		// vulnerability functions nothing checks for the key first.
		CogAttackInfo attackInfo = (CogAttackInfo)notificationData["attackInfo"];
        // Assigns rather than multiplies, so when several multipliers run on one attack the last
        // one wins: 2 then 3 leaves 3.
        attackInfo.DamageMultiplier = damageMultiplier;

        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return target is CogUnitController && damageMultiplier >= 0f;
    }
}


/// <summary>
/// Cog damage resist ability function.
/// </summary>
public class CogDamageResistAbilityFunction : CogAbilityFunction
{
    public CogConstants.DamageType damageType;
	/// <summary>
	/// Selects how resistAmount is applied. Absolute subtracts it as points, and Percent subtracts
	/// that share of the incoming damage.
	/// </summary>
	public enum amount 
	{
		Absolute,
		Percent,
	}
    public amount amountType;
	public int resistAmount;
    public bool immune;
    
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        if (!(target is CogUnitController) || !notificationData.ContainsKey("attackInfo"))
        {
            return false;
        }

        CogAttackInfo attackInfo = (CogAttackInfo)notificationData["attackInfo"];
		// Only attacks of the configured damage type are changed. Other attacks pass through
		// unchanged, and the method still returns true.
		if (damageType == attackInfo.DamageType)
		{
			int damage = attackInfo.Damage;
			// immune zeroes the damage and ignores both amountType and resistAmount.
			if (immune)
			{
				damage = 0;
			}
			else
			{
				if (amountType == amount.Absolute)
				{
					damage -= resistAmount;
				}
				else if (amountType == amount.Percent)
				{
					// Percent reduction truncates toward zero: 10 damage with 25 resist removes
					// (int)2.5 = 2, leaving 8.
					damage -= (int)(damage * (resistAmount / 100f));
				}
			}
			
			// Clamps at zero: Absolute 15 against 10 damage gives -5, which is stored as 0.
			if (damage < 0)
			{
				damage = 0;
			}
			attackInfo.Damage = damage;
		}
		
        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return target is CogUnitController && notificationData.ContainsKey("attackInfo");
    }
}


/// <summary>
/// Cog damage vulnerability ability function.
/// </summary>
public class CogDamageVulnerabilityAbilityFunction : CogAbilityFunction
{
    public CogConstants.DamageType damageType;
	public enum amount 
	{
		Absolute,
		Percent,
	}
    public amount amountType;
	public int vulnerableAmount;
    
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        if (!(target is CogUnitController) || !notificationData.ContainsKey("attackInfo"))
        {
            return false;
        }

        CogAttackInfo attackInfo = (CogAttackInfo)notificationData["attackInfo"];
		if (damageType == attackInfo.DamageType)
		{
			int damage = attackInfo.Damage;
			if (amountType == amount.Absolute)
			{
				damage += vulnerableAmount;
			}
			else if (amountType == amount.Percent)
			{
				// Percent increase also truncates: 10 damage with 25 vulnerability adds (int)2.5 =
				// 2, giving 12. Unlike the resist function, the result is not clamped.
				damage += (int)(damage * (vulnerableAmount / 100f));
			}
			attackInfo.Damage = damage;
		}
		
        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return target is CogUnitController && notificationData.ContainsKey("attackInfo");
    }
}


/// <summary>
/// Cog deflect damage ability function.
/// </summary>
public class CogDeflectDamageAbilityFunction : CogAbilityFunction
{
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
		if (!(target is CogUnitController) || notificationData == null)
        {
            return false;
        }

        // Reads the same keys that CogDamageAbilityFunction puts in its cogAfterUnitReceiveDamage
        // notification. All three must be present, and the first two must be units.
        CogUnitController attacker = (CogUnitController)notificationData["attacker"];
        CogUnitController targeter = (CogUnitController)notificationData["target"];
        CogAttackInfo attackInfo = (CogAttackInfo)notificationData["attackInfo"];
        // Swaps the roles on the same attackInfo object. The original attacker then defends
        // against the same damage, type and flags, with the original target recorded as the
        // attacker.
        attackInfo.Defender = attacker;
        attackInfo.Attacker = targeter;
		attacker.Defend(attackInfo);
		
        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
		return target is CogUnitController && notificationData != null;
    }
}


/// <summary>
/// Cog destroy mine function.
/// </summary>
public class CogDestroyMineFunction : CogAbilityFunction
{
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        if (!(target is CogMineController))
        {
            return false;
        }

        var mine = target as CogMineController;
        mine.DowngradeMine();

        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return target is CogMineController;
    }
}


/// <summary>
/// Ability function that destroys a unit
/// </summary>
public class CogDestroyUnitAbilityFunction : CogAbilityFunction
{
    /// <summary>
    /// Passed as the fourth and second arguments of Die.
    /// </summary>
    public bool AddToGraveyard = true;
    public bool isUnitKilled = true;

    public override bool DoEffect(ICogTargetable target, Dictionary<string,object> notificationData)
    {	
		if (!(target is CogUnitController))
        {
            return false;
        }

        ((CogUnitController)target).Die(false, isUnitKilled, false, AddToGraveyard);
        return true;
    }

    public override string[] GetTextureAtlasPaths()
    {
        return null;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string,object> notificationData)
    {
        return target is CogUnitController;
    }
}


/// <summary>
/// Kills one random eligible enemy of the owning unit's player. The target passed in is only
/// checked for being a unit and is not the victim.
/// </summary>
public class CogDestroyRandomUnitAbilityFunction : CogAbilityFunction
{
	public string deathEffectStringPath;
	
	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
	{
		if (!(target is CogUnitController))
		{
			return false;
		}
		
		// Removes from a copy while iterating the original list, so the enumerated list is never
		// changed. Only soldiers that are not heroes remain.
		List<CogUnitController> enemies = new List<CogUnitController>();
		enemies.AddRange(unit.ControllingPlayer.EnemeyUnitList);
		foreach (CogUnitController enemy in unit.ControllingPlayer.EnemeyUnitList)
        {
			if (!(enemy is CogSoldierController) || enemy is CogHeroController)
			{
				enemies.Remove(enemy);
			}
		}
		
		if (enemies.Count > 0)
        {
			// The index comes from CogCombatController's RandomRange. The optional death effect is
			// applied to the chosen enemy before it dies.
			int targetIndex = CogCombatController.Instance.RandomRange(0, enemies.Count);
			
			if (!string.IsNullOrEmpty(deathEffectStringPath))
			{	
				CogCombatUtil.ApplyEffect(enemies[targetIndex], deathEffectStringPath, unit);
			}
			
			enemies[targetIndex].Die(false, true, false, true);
			return true;
		}
		
		return false;
	}

	public override string[] GetTextureAtlasPaths() { return null; }

	/// <summary>
	/// Repeats the same filter, so the function reports itself runnable only while at least one
	/// non-hero soldier enemy exists.
	/// </summary>
	protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
	{
		if (!(target is CogUnitController))
        {
            return false;
        }
		
		List<CogUnitController> enemies = new List<CogUnitController>();
		enemies.AddRange(unit.ControllingPlayer.EnemeyUnitList);
		foreach (CogUnitController enemy in unit.ControllingPlayer.EnemeyUnitList)
        {
			if (!(enemy is CogSoldierController) || enemy is CogHeroController)
			{
				enemies.Remove(enemy);
			}
		}
		
		return enemies.Count > 0;
	}
}
