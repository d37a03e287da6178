/*
 * Extends the effect function so the effect launches as a projectile described by ProjectileInfo.
 * The source unit is the inherited unit by default, or the first original target when
 * UseOriginalTarget is set. For a PriorTarget origin after the first position, it is the previous
 * entry of "targetSequence". A null return makes the base DoEffect log an error and fail.
 */
using UnityEngine;

using System.Collections.Generic;

public class CogApplyProjectileEffectAbilityFunction : CogApplyEffectAbilityFunction {
	public CogConstants.ProjectileInfo ProjectileInfo;
	public bool UseOriginalTarget;

	override protected GameObject ApplyEffectHelper(CogUnitController targetUnit, string effectPath, Dictionary<string, object> notificationData) {
		CogUnitController caster;
		if(!UseOriginalTarget) {
			caster = unit;
		} else {
			List<ICogTargetable> tile = null;
			if(notificationData != null && notificationData.ContainsKey("targeter")) {
				tile = ((CogAbilityTargeter)notificationData["targeter"]).targets;
			} else if(notificationData != null && notificationData.ContainsKey("targets")) {
				tile = (List<ICogTargetable>)notificationData["targets"];
			}
			// This needs a "targeter" or "targets" entry with at least one target, and its first
			// target must be a unit.
			caster = (CogUnitController)tile[0];
		}

		// If this projectile exists only under certain circumstances, otherwise return nothing.
		if(ProjectileInfo.origin == CogConstants.ProjectileOrigin.PriorTarget && PositionInSequence > 0) {
			bool foundTarget = false;
			if(notificationData.ContainsKey("targetSequence") && notificationData["targetSequence"] != null) {
				List< ICogTargetable> targetList = (List<ICogTargetable>)notificationData["targetSequence"];
				// For example, PositionInSequence 2 needs at least three entries and uses index 1;
				// if that entry is missing or not a unit, no effect is made.
				if(targetList.Count > PositionInSequence) {
					ICogTargetable previousTarget = targetList[PositionInSequence-1];
					if(previousTarget is CogUnitController) {
						caster = (CogUnitController)previousTarget;
						foundTarget = true;
					}
				}
			}

			if(!foundTarget)
				return null;
		}
		// Opacity matching is always off here; MatchUnitOpacity is not consulted.
		return CogCombatUtil.ApplyEffect(targetUnit, effectPath, caster, ProjectileInfo, false);
	}
}
