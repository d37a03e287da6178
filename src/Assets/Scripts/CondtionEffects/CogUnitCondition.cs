/*
 * Ties a condition to one unit and drives its unit effects and ability functions. On entry each
 * effect gets the buff source id and a link back to this condition before Setup and
 * OnEffectComesIntoPlay, then each ability function filters the unit and acts on it; matching
 * phase starts run every effect's DoEffect. Leaving play runs the effects' leave handlers, clears
 * ability-function effects and sends cogUnitConditionRemoved. GetIntData/SetIntData and StateData
 * save and restore per-effect data by position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CogUnitCondition : CogCondition
{
	/// <summary>
	/// Set on entry and used later by Remove and OnEffectLeavesPlay.
	/// </summary>
	private ICogUnitConditionAffectable _unit;

	protected override void OnAssaultPhaseStarted(Dictionary<string,object> notificationData)
	{
		// Only the phase named by ageOnPhase triggers the effects and the base handler.
		if (ageOnPhase == Phase.Assault)
		{
			StartEffects();
			base.OnAssaultPhaseStarted(notificationData);
		}
	}
	
	protected override void OnMinePhaseStarted(Dictionary<string,object> notificationData)
	{
		if (ageOnPhase == Phase.Mine)
		{
			StartEffects();
			base.OnMinePhaseStarted(notificationData);
		}
	}
	
	protected override void OnHeroResourcesStarted(Dictionary<string,object> notificationData)
	{
		if (ageOnPhase == Phase.HeroResources)
		{
			StartEffects();
			base.OnHeroResourcesStarted(notificationData);
		}
	}
	
	public void OnEffectComesIntoPlay(ICogUnitConditionAffectable unit)
	{	
		_unit = unit;
		foreach(CogUnitConditionEffect effect in _conditionEffects)
		{
			// These are set before Setup because effects read them: the controller change looks up
			// the source unit, and removal on movement uses the condition.
			effect.BuffSourceId = BuffSourceId;
			effect.UnitCondition = this;
			effect.Setup();
			effect.OnEffectComesIntoPlay(unit);
		}
		foreach (CogAbilityFunction abilityFunction in _abilityFunctions) {
			// Each ability function gets the unit alone as its candidate list and acts on whatever
			// passes its filters.
			List<ICogTargetable> effectedUnits = new List<ICogTargetable>();
			effectedUnits.Add((ICogTargetable)unit);
			List<ICogTargetable> targets = abilityFunction.RunFiltersOnTargets(effectedUnits);
			abilityFunction.doFunctionOnAffectedUnits(targets, null);
		}
	}
	
	private void StartEffects()
	{
		foreach(CogUnitConditionEffect effect in _conditionEffects)
		{
			effect.DoEffect();
		}
	}

	public long[] GetIntData(){
		long[] retval = new long[_conditionEffects.Count];
		bool hasData = false;
		for (int i =0;i<_conditionEffects.Count;i++){
			CogUnitConditionEffect effect = _conditionEffects[i] as CogUnitConditionEffect;
			retval[i] = effect.GetIntData();
			// Returns null when every effect reports 0; values {0, 0} give null, while {0, 5}
			// return the whole array.
			if (retval[i] != 0) {
				hasData = true;
			}
		}
		if (hasData) {
			return retval;
		}
		return null;

	}
	public void SetIntData(long[] intData){
		
		if (intData == null) {
			return;
		}
		
		// intData is read by effect position and needs at least as many entries as there are
		// effects.
		for (int i =0;i<_conditionEffects.Count;i++){
			CogUnitConditionEffect effect = _conditionEffects[i] as CogUnitConditionEffect;
			effect.SetIntData(intData[i]);
		}
	}
	public List<List<object>> StateData {
		get {
			List<List<object>> retval = new List<List<object>>();
				bool hasData = false;
				for (int i =0;i<_conditionEffects.Count;i++){
					CogUnitConditionEffect effect = _conditionEffects[i] as CogUnitConditionEffect;
					retval.Add(effect.StateData);
					if (retval[i].Count > 0) {
						hasData = true;
					}
				}
				if (hasData) {
					return retval;
				}
				return null;
		}
		set {
			if (value == null) {
				return;
			}

			for (int i =0;i<_conditionEffects.Count;i++){
				CogUnitConditionEffect effect = _conditionEffects[i] as CogUnitConditionEffect;
				effect.StateData = value[i];
			}
		}
		}

	public override void Remove(){
		base.Remove ();
		_unit.RemoveUnitCondition (this);
	}
	public override void OnEffectLeavesPlay()
	{
		// When _quitting is set, no effect is torn down and no notification is sent.
		if(_quitting)
		{
			return;
		}
		else
		{
			base.OnEffectLeavesPlay();
			// An exception from any effect or ability function is logged and ends the block, so
			// later effects and the notification are skipped.
			try
			{
				foreach (CogUnitConditionEffect effect in _conditionEffects) {
					effect.OnEffectLeavesPlay (_unit);
				}

				foreach (CogAbilityFunction abilityFunction in _abilityFunctions) {
					abilityFunction.ClearEffects();
				}
				Dictionary<string, object> notificationData = new Dictionary<string,object>();
				notificationData["unit"] = _unit;
				notificationData ["condition"] = this;
				CogNotificationController.Instance.SendNotification("cogUnitConditionRemoved", notificationData);
			}
			catch(Exception e)
			{
				Debug.LogError("Error while unit condition leaving play: " + e.Message);
				Debug.LogException(e);
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}


}
