/*
 * Sets a knockback of knockbackSpaces on a non-hero unit. By default it writes into the attackInfo
 * of the current attack in notificationData, for the attack code to act on. With applyDirectly, it
 * builds a fresh attack info with the inherited unit as attacker and applies it straight to the
 * target.
 */
using UnityEngine;

using System.Collections.Generic;

public class CogApplyKnockbackAbilityFunction : CogAbilityFunction{
	public int knockbackSpaces;
	public bool applyDirectly = false;
	public string KnockbackEffect;
	public bool howlingWinds = false;

	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
		// WillRunOnTarget does not exclude heroes, so heroes pass that check but are rejected
		// here.
		if(!(target is CogUnitController) || knockbackSpaces == 0 || target is CogHeroController)
			return false;

		CogAttackInfo attackInfo;

		if(!applyDirectly) {
			// Without applyDirectly, notificationData must hold an "attackInfo" entry; that shared
			// object is changed in place.
			attackInfo = (CogAttackInfo)notificationData["attackInfo"];
			attackInfo.KnockbackInfo.KnockbackCount = knockbackSpaces;
		} else {
			attackInfo = new CogAttackInfo();
			attackInfo.Attacker = unit;
			attackInfo.Defender = (CogUnitController)target;
			if(howlingWinds) {
				attackInfo.HowlingWinds = true;
			}
		}

		if(!string.IsNullOrEmpty(KnockbackEffect)) {
			attackInfo.KnockbackEffect = KnockbackEffect;
		}
		attackInfo.KnockbackInfo.DoKnockback = true;
		attackInfo.KnockbackInfo.KnockbackCount = knockbackSpaces;

		// The direct path casts to CogSoldierController, so the target must be a soldier, not just
		// a unit.
		if(applyDirectly) {
			((CogSoldierController)target).ApplyKnockBackDirectly(attackInfo);
		}

		return true;
	}

	protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
		return target is CogUnitController && knockbackSpaces != 0;
	}

	public override string[] GetTextureAtlasPaths() {
		return null;
	}
}
