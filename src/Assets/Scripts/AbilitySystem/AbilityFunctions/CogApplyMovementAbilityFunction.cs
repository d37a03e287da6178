/*
 * Calls SetAssaultPhaseFromAbility on a unit target and returns true; any other target is
 * rejected, and WillRunOnTarget applies the same type test.
 */
using System.Collections.Generic;

public class CogApplyMovementAbilityFunction : CogAbilityFunction {

	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
		if(!(target is CogUnitController)) {
			return false;
		}

		((CogUnitController)target).SetAssaultPhaseFromAbility();

		return true;
	}

	public override string[] GetTextureAtlasPaths() {
		return null;
	}

	protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
		return target is CogUnitController;
	}
}
