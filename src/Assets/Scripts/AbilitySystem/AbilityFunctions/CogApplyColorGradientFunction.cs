/*
 * Tints a unit over time with a Gradient: DoEffect records the real-time start and the target, and
 * each Update evaluates the gradient at elapsed/duration and applies it. Effect opacity can
 * optionally follow the color's alpha. Once past the end, the color is either restored or held at
 * the gradient's final value, and the component disables itself so Update stops.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogApplyColorGradientFunction : CogAbilityFunction {
	public Gradient ColorGradient = new Gradient();
	public float duration = 1.0f;
	public bool RestoreColorUponCompletion = true;
	public bool ApplyAlphaToEffects = false;

	private float _startTime;
	private CogUnitController _targetUnit;

	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
		// Real time is used, so the fade is not slowed or paused by Time.timeScale.
		_startTime = Time.realtimeSinceStartup;
		_targetUnit = target as CogUnitController;

		if(_targetUnit == null) {
			Debug.LogError("Could not find target unit: " + target);
		}

		// This returns true even when the target isn't a unit; Update then does nothing.
		return true;
	}

	protected override void Update () {
		base.Update();

		if(_targetUnit != null) {
			float currentTime = Time.realtimeSinceStartup;
			// For example, with duration 2 and 0.5 seconds elapsed, the gradient is sampled at
			// 0.25.
			float colorRange = (currentTime - _startTime) / duration;

			if(colorRange > 1.0f) {
				// On the finishing frame, opacity takes the alpha of the color still applied from
				// the previous frame, before any restore.
				if(ApplyAlphaToEffects)
					_targetUnit.SetEffectOpacity(_targetUnit.ColorModifier.a);
				
				if(RestoreColorUponCompletion) {
					_targetUnit.RestoreColor();
				} else {
					_targetUnit.ColorModifier = ColorGradient.Evaluate(1);
					_targetUnit.UpdateColor();
				}
				enabled = false;
			} else {
				_targetUnit.ColorModifier = ColorGradient.Evaluate(colorRange);
				_targetUnit.UpdateColor();

				if(ApplyAlphaToEffects)
					_targetUnit.SetEffectOpacity(_targetUnit.ColorModifier.a);
			}
		}
	}
	
	public override void ClearEffects() {
		if(_targetUnit != null && !_targetUnit.IsDead()) {
			_targetUnit.RestoreColor();
		}
		_targetUnit = null;
	}
	
	protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
		return true;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy ();
	}
}
