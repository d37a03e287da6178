/*
 * Snapshot of a condition. The second constructor copies the instance ID, key, duration, age,
 * maintained flag and buff source from a live condition. It also takes the state data when the
 * condition is a unit or player condition. IntData is only filled through its setter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CogSerializableCondition : CogSerializableObject
{
	//
	// Setup
	//
	private int _conditionInstanceID;
	public int ConditionInstanceID {
		get { return _conditionInstanceID; }
		set { _conditionInstanceID = value; }
	}
	
	private string _conditionKey;
	public string ConditionKey {
		get { return _conditionKey; }
		set { 
			// Null or empty keys are logged as errors but still stored, so the value is never
			// rejected.
			if(String.IsNullOrEmpty(value)) {
				Debug.LogError("[MG] SETTING NULL or empty condition key: " + this + " key: " + value);
			}	
			_conditionKey = value; 
		}
	}
	
	private int _duration = 0;
	public int Duration {
		get { return _duration; }
		set { _duration = value; }
	}
	
	private int _age = 0;
	public int Age {
		get { return _age; }
		set { _age = value; }
	}
	
	private int _sourceId = -1;
	public int SourceId {
		get { return _sourceId; }
		set { _sourceId = value; }
	}
	
	private bool _maintained = false;
	public bool Maintained {
		get { return _maintained; }
		set { _maintained = value; }
	}
	
	private long[] _intData;
	public long[] IntData {
		get { return _intData; }
		set { _intData = value; }
	}
	
	private List<List<object>> _stateData;
	public List<List<object>> StateData {
		get { return _stateData; }
		set { _stateData = value; }
	}
	
	public CogSerializableCondition()
	{
		
	}
	
	public CogSerializableCondition(CogCondition condition)
	{		
		_conditionInstanceID = condition.ConditionInstanceID;
		_conditionKey = condition.ConditionKey;
		// The constructor writes the field directly, bypassing the setter's check, so it repeats
		// the same logging here.
		if(String.IsNullOrEmpty(_conditionKey)) {
			Debug.LogError("[MG] Null or empty condition: " + condition);
		}
		_duration = condition.Duration;
		_age = condition.Age;
		_maintained = condition.Maintained;
		_sourceId = condition.BuffSourceId;
		// The list reference is assigned, not copied, so later changes to the condition's
		// StateData show in this snapshot; for other condition types StateData stays null.
		if(condition is CogUnitCondition)
			_stateData = ((CogUnitCondition)condition).StateData;
		if(condition is CogPlayerCondition)
			_stateData = ((CogPlayerCondition)condition).StateData;
		
	}
}
