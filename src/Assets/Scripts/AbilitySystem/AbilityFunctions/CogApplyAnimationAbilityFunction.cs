/*
 * Plays a named animation on a living soldier as an ability effect, passing along the unit stored
 * under "target" in the notification data. WillRunOnTarget accepts every target, so DoEffect does
 * the soldier and death checks itself.
 */
using UnityEngine;

using System.Collections.Generic;

public class CogApplyAnimationAbilityFunction : CogAbilityFunction {
	public string			AnimationStringName;
	public float			Speed = 1.0f;
	public bool			FaceTarget = true;

	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
		// Null when the data is missing, has no "target" key, or holds something other than a
		// CogUnitController.
		CogUnitController targetUnit = notificationData == null || !notificationData.ContainsKey("target") || !(notificationData["target"] is CogUnitController) ? null : (CogUnitController)notificationData["target"];
		CogSoldierController soldierTarget = target as CogSoldierController;
		
		if(soldierTarget == null || soldierTarget.IsDead()) {
			return false;
		}

		return soldierTarget.AnimateActivatedAbility(AnimationStringName, targetUnit, Speed, FaceTarget);
	}

	public override string[] GetTextureAtlasPaths() {
		return null;
	}

	protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
		return true;
	}
}
