/*
 * Ties a condition to one combat player and drives its player effects. Entry sets up each effect
 * and applies it to the player, each matching phase start runs every effect's DoEffect, and
 * removal runs the leave handlers. The mine-phase listener is added in Setup and removed in
 * OnDestroy; the other phase handlers override base-class hooks. StateData bundles per-effect data
 * for saving and restoring.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogPlayerCondition: CogCondition
{
	/// <summary>
	/// Set by OnEffectComesIntoPlay; Remove and OnEffectLeavesPlay read it, so entry must have run
	/// first.
	/// </summary>
	private CogCombatPlayerController _player;
	
	#region Initialization
	public override void Setup(int duration, bool maintained, string key,int conditionInstanceID, int sourceId){
		base.Setup(duration,maintained,key,conditionInstanceID,sourceId);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder (this, "cogMinePhaseStarted", OnMinePhaseStarted);
	}

	protected override void OnAssaultPhaseStarted(Dictionary<string,object> notificationData)
	{
		// Effects fire, and the base handler runs, only when ageOnPhase names this phase; other
		// phase starts are ignored.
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
	
	public void OnEffectComesIntoPlay(CogCombatPlayerController player)
	{	
		_player = player;
		foreach(CogPlayerConditionEffect effect in _conditionEffects){
			effect.Setup();
			effect.OnEffectComesIntoPlay(_player);
		}
	}
	
	private void StartEffects()
	{
		foreach(CogPlayerConditionEffect effect in _conditionEffects)
		{
			effect.DoEffect();
		}
	}
	
	/// <summary>
	/// Base removal runs first, then the condition leaves the player's list, and only then do the
	/// effects' leave handlers run.
	/// </summary>
	public override void Remove(){
		base.Remove ();
		_player.PlayerConditions.Remove (this);
		OnEffectLeavesPlay ();
	}
	
	public override void OnEffectLeavesPlay()
	{
		base.OnEffectLeavesPlay();
		foreach(CogPlayerConditionEffect effect in _conditionEffects){
			
			effect.OnEffectLeavesPlay(_player);
		}		
	}
	
	public List<List<object>> StateData {
		get {
			List<List<object>> retval = new List<List<object>>();
			// Yields null instead of a list of empty lists when no effect has data; two effects
			// with empty StateData give null.
			bool hasData = false;
			for (int i =0;i<_conditionEffects.Count;i++){
				CogPlayerConditionEffect effect = _conditionEffects[i] as CogPlayerConditionEffect;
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
			
			// value is read by effect position, so it needs at least one entry per effect, in the
			// order the getter wrote them.
			for (int i =0;i<_conditionEffects.Count;i++){
				CogPlayerConditionEffect effect = _conditionEffects[i] as CogPlayerConditionEffect;
				effect.StateData = value[i];
			}
		}
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder (this, "cogMinePhaseStarted", OnMinePhaseStarted);
	}
	#endregion
}
