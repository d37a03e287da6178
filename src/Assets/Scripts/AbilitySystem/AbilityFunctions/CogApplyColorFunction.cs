/*
 * Tints a unit with ColorModifier, then uses Unity's Invoke to schedule the unit's own
 * RestoreColor after duration seconds; ClearEffects restores the color at once if the unit is
 * alive and forgets the target.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogApplyColorFunction : CogAbilityFunction {
	public Color ColorModifier = new Color(1f, 1f, 1f);
	public float duration = 1.0f;
	protected CogUnitController _targetUnit;

	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
		_targetUnit = target as CogUnitController;
		if(_targetUnit != null) {
			_targetUnit.ColorModifier = ColorModifier;
			_targetUnit.UpdateColor();

			// The Invoke is scheduled on the unit component, so it still fires if this function's
			// component goes away first.
			_targetUnit.Invoke("RestoreColor", duration);
		} else {
			Debug.LogError("[ERROR] Attempting to apply color to a non-unit.");
			return false;
		}

		return true;
	}

	public override void ClearEffects() {
		if(_targetUnit != null && !_targetUnit.IsDead()) {
			_targetUnit.RestoreColor();
		}
		_targetUnit = null;
	}

	protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
		// Any target passes here; DoEffect rejects non-units with an error.
		return true;
	}
}
