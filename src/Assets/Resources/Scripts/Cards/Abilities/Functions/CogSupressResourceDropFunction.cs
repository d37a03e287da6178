using UnityEngine;
using System.Collections.Generic;

public class CogSupressResourceDropFunction : CogAbilityFunction
{
	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
	{
		if(!(target is CogUnitController))
		{
			return false;
		}
		
		//change the flag indicating whether the unit can drop his resource (when unit is killed)
		CogUnitController unit = target as CogUnitController;
		unit.CanDropResource = false;
		
        return true;
	}
	
	protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
	{
		return true;
	}
}
