/*
 * Hands control of a unit to the player who owns the buff's source unit while the condition lasts,
 * and hands it back to the unit's owner when the condition ends. Each real change of controller
 * sends a cogUnitChangedControl notification carrying the unit; a handback that changes the
 * controller also resets the unit's actions.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogControllerChangingEffect : CogUnitConditionEffect
{
	/// <summary>
	/// When true, actions are reset on entry even if the controller did not change or the source
	/// unit was not found.
	/// </summary>
	public bool ResetUnitActions;

	#region implemented abstract members of CogUnitConditionEffect

	public override void Setup ()
	{

	}

	public override void OnEffectComesIntoPlay (ICogUnitConditionAffectable unit)
	{
		CogUnitController sourceUnit = CogCombatUtil.GetUnitByUnitInstanceID (BuffSourceId);

		// A missing source unit is only logged, and the controller stays as it was.
		if (sourceUnit == null) {
			Debug.LogError ("[ERROR] Could not find source unit for buff with id: " + BuffSourceId);
		}
		if (sourceUnit != null) {
			if ((unit as ICogControllable) != null) {
				// Skips the change and notification when the source's owner already controls the
				// unit, so reapplying sends nothing.
				if (((ICogControllable)unit).ControllingPlayer != sourceUnit.OwningPlayer) {
					((ICogControllable)unit).ControllingPlayer = sourceUnit.OwningPlayer;
					Dictionary<string, object> notificationData = new Dictionary<string, object> ();
					notificationData ["unit"] = unit;
					CogNotificationController.Instance.SendNotification ("cogUnitChangedControl", notificationData);
				}
			}
		}
		if (ResetUnitActions && unit as CogUnitController) {
			((CogUnitController)unit).ResetActions ();
		}
	}

	public override void DoEffect ()
	{

	}

	public override void OnEffectLeavesPlay (ICogUnitConditionAffectable unit)
	{
		if ((unit as ICogControllable) != null) {
			if (((ICogControllable)unit).ControllingPlayer != ((ICogControllable)unit).OwningPlayer) {
				((ICogControllable)unit).ControllingPlayer = ((ICogControllable)unit).OwningPlayer;
				Dictionary<string, object> notificationData = new Dictionary<string, object> ();
				notificationData ["unit"] = unit;
				CogNotificationController.Instance.SendNotification ("cogUnitChangedControl", notificationData);
				((CogUnitController)unit).ResetActions ();
			}
		}
	}

	public override CogConstants.ConditionEffectType GetConditionEffectType ()
	{
		return CogConstants.ConditionEffectType.ControllerChangingEffect;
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
