/*
 * Marks the current attack as ignoring defense via the "attackInfo" entry; it returns false
 * without that entry, and WillRunOnTarget checks the same key whatever the target.
 */
using UnityEngine;

using System.Collections.Generic;

public class CogAttackIgnoresDefenseAbilityFunction : CogAbilityFunction {

	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
		if(notificationData.ContainsKey("attackInfo")) {
			((CogAttackInfo)notificationData["attackInfo"]).IgnoreDefense = true;
			return true;
		}
		return false;
	}

	public override string[] GetTextureAtlasPaths() {
		return null;
	}
	
	protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
		return notificationData.ContainsKey("attackInfo");
	}
}
