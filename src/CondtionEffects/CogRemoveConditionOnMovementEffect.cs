/*
 * Removes its condition from a unit once that unit leaves its location. The cogUnitLeftLocation
 * listener is added in Setup and removed when the condition leaves play.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogRemoveConditionOnMovementEffect: CogUnitConditionEffect
{
	private CogUnitController _unitController;

	#region implemented abstract members of CogUnitConditionEffect

	public override void Setup ()
	{
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitLeftLocation", OnUnitLeftLocation);
	}

	public override void OnEffectComesIntoPlay (ICogUnitConditionAffectable unit)
	{
		// Stays null for non-unit targets, so notifications about a real unit will not match.
		_unitController = (unit as CogUnitController);
	
	}

	private void OnUnitLeftLocation(Dictionary<string, object> notificationData){
		// Only notifications about this effect's own unit trigger removal, which relies on
		// UnitCondition having been set by the owning condition.
		if (notificationData.ContainsKey ("unit") && ((CogUnitController)notificationData ["unit"]) == _unitController) {
			_unitController.RemoveUnitCondition (UnitCondition);
		}
	}

	public override void DoEffect ()
	{

	}

	public override void OnEffectLeavesPlay (ICogUnitConditionAffectable unit)
	{
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitLeftLocation", OnUnitLeftLocation);
	}

	public override CogConstants.ConditionEffectType GetConditionEffectType ()
	{
		return CogConstants.ConditionEffectType.RemoveConditionOnMovement;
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
