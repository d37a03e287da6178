/*
 * Temporarily scales a unit through a HOTween-driven offset. The offset is added at multiplier 1
 * and tweened to ScaleModifier over ScaleInDuration. A second tween, delayed by Duration, returns
 * it to 1 over ScaleOutDuration and then calls the unit's RemoveScaleMultiplier with that offset.
 */
using UnityEngine;

using Holoville.HOTween;
using System.Collections.Generic;

public class CogApplyScaleFunction : CogAbilityFunction {
	public float ScaleModifier = 1.0f;
	public float ScaleInDuration = 1.0f;
	public float Duration = 1.0f;
	public float ScaleOutDuration = 1.0f;

	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
		if(target is CogUnitController) {
			CogUnitController unitTarget = target as CogUnitController;
			CogUnitScaleOffset offset = new CogUnitScaleOffset();
			offset.ScaleMultiplier = 1.0f;
			unitTarget.AddScaleMultiplier(offset);

			HOTween.To(offset, ScaleInDuration, "ScaleMultiplier", ScaleModifier);

			// The delay counts from now, when scale-in also starts: with both values at 1,
			// scale-out begins just as scale-in ends, and a shorter Duration makes the two tweens
			// overlap.
			TweenParms parms = new TweenParms().Delay(Duration)
											   .OnComplete(unitTarget.gameObject, "RemoveScaleMultiplier", offset)
											   .Prop("ScaleMultiplier", 1f);
			HOTween.To(offset, ScaleOutDuration, parms);
		} else {
			Debug.LogWarning("Could not scale a non-unit target: " + target);
		}

		// This returns true even when the non-unit branch only logged a warning.
		return true;
	}
	
	protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
		return target is CogUnitController;
	}
}
