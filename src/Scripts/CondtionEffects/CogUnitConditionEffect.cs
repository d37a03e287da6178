/*
 * Base for unit effects: the owning condition fills UnitCondition and BuffSourceId before Setup,
 * and effects save data through a long or StateData.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CogUnitConditionEffect:CogConditionEffect
{
	[HideInInspector]public CogUnitCondition UnitCondition;
	#region Event Handlers
	
	public abstract void OnEffectComesIntoPlay(ICogUnitConditionAffectable unit);
	
	public abstract void DoEffect();
	
	public abstract void OnEffectLeavesPlay(ICogUnitConditionAffectable unit);

	public abstract long GetIntData ();
	public abstract void SetIntData (long intData);

	/// <summary>
	/// Stays -1 until the owning condition assigns its source id.
	/// </summary>
	[HideInInspector]
	public int BuffSourceId = -1;

	public virtual List<object> StateData {
		get {return new List<object>();}
		set {}
	}
	
	#endregion
}
