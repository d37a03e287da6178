/*
 * Stealth for a unit: entry raises the unit's stealth count and fades it, and each draw phase
 * start fades it again. Opacity is 0.5 for the viewer who controls the unit and 0 for everyone
 * else. The viewer is the active player in a test game and the local player otherwise. Leaving
 * play lowers the count, restores full opacity only when no stealth remains, and stops listening.
 */
using System.Collections.Generic;

public class CogUnitStealthEffect: CogUnitConditionEffect
{
	/// <summary>
	/// Bound to the first unit; entry for a different unit is ignored, and leaving play clears the
	/// binding.
	/// </summary>
	private CogUnitController unitController;

	#region implemented abstract members of CogUnitConditionEffect

	public override void Setup ()
	{
		// The draw-phase listener added here is removed in OnEffectLeavesPlay.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder (this, "cogDrawPhaseStarted", OnDrawPhaseStarted);
	}
	
	public override void OnEffectComesIntoPlay (ICogUnitConditionAffectable unit)
	{
		if (!(unit as CogUnitController)) {
			return;
		}
		if (unitController != null && unitController != (CogUnitController)unit) {
			return;
		}
		else {
			unitController = (CogUnitController)unit;
		}

		unitController.AddStealthedCount ();
		DoEffect ();
	}

	public override void DoEffect ()
	{
		if (unitController == null) {
			return;
		}
		float fadeAmount = 0.5f;
		if (CogGameManager.Instance.TestGame) {
			if (unitController.ControllingPlayer != CogGamePhaseController.Instance.activePlayer){
				fadeAmount = 0f;
			}
		}
		else if (CogCombatController.Instance.LocalPlayer != unitController.ControllingPlayer){
			fadeAmount = 0f;
		}

		unitController.SetUnitOpacity(fadeAmount);
		unitController.SetOpacityDefault(fadeAmount);
	}

	private void OnDrawPhaseStarted (Dictionary<string, object> notificationData)
	{
		DoEffect ();
	}

	public override void OnEffectLeavesPlay (ICogUnitConditionAffectable unit)
	{
		if (unitController == null) {
			return;
		}
		unitController.RemoveStealthedCount ();
		// Stealth is counted, so overlapping stealth effects keep the unit faded until the last
		// one leaves.
		if (!unitController.Stealthed ()) {
			unitController.SetUnitOpacity (1f);
			unitController.SetOpacityDefault (1f);
		}
		unitController = null;
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder (this, "cogDrawPhaseStarted", OnDrawPhaseStarted);
	}
	
	public override CogConstants.ConditionEffectType GetConditionEffectType ()
	{
		return CogConstants.ConditionEffectType.Stealth;
	}
	public override long GetIntData ()
	{
		return 0;
	}

	public override void SetIntData (long intData)
	{
		
	}
	#endregion
}
