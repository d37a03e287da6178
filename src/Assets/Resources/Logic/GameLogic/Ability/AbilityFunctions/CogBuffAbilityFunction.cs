/*
 * Applies a condition, named by buffConditionKey, to a target when the ability fires, with
 * optional duplicate handling, and remembers the conditions it placed on each unit so they can be
 * stripped later. DoEffect runs the guards, asks CogCombatController to create the condition,
 * records it in _buffs when removeBuffOnAbilityRemoval is set, and sends an applied notification
 * plus an optional follow-up one. _buffs is shared by DoEffect, CollectBuffsFromAllUnitsInPlay,
 * RemoveAllBuffsForUnit and OnDestroy, which removes every tracked condition when the component
 * goes away outside shutdown. SetupAbilityFunction must run first so OnConditionRemoved can
 * unpause the parent ability's cooldown. The asset methods load the condition prefab to find
 * cloned-unit effects that need preloading.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogBuffAbilityFunction : CogAbilityFunction {
    public string buffConditionKey = string.Empty;
    public int buffDuration;
    public bool allowMultiple = true;
    public bool buffSourceDuration;
    public string DispatchNotificationOnComplete = string.Empty;
    public int unitID;
    public bool reapplyWeapon;
    public bool RemoveExistingDuplicates;
    public bool SkipApplyIfRemovedExisting;
    public bool removeBuffOnAbilityRemoval;
    public bool ResetCooldownOnConditionRemoval;
    /// <summary>
    /// Set by each DoEffect call; it is null when the target is affectable but not a
    /// CogUnitController, which turns off the dead check, duplicate handling and tracking for that
    /// call.
    /// </summary>
    protected CogUnitController _targetUnit;
    public bool PreventBuffIfSelfIsDead;
    
    /// <summary>
    /// Conditions this function placed, keyed by the unit carrying them; created lazily, so it
    /// stays null until something is tracked.
    /// </summary>
    protected Dictionary<CogUnitController, List<CogUnitCondition>> _buffs;

    /// <summary>
    /// Rebuilds tracking from the board: any condition on any unit whose BuffSourceId equals the
    /// parent ability's unit instance id is added, with -1 treated as no source. Conditions already
    /// in a unit's list are skipped, so calling it again adds no duplicates. Nothing happens
    /// without a parent ability that has a unit.
    /// </summary>
    public void CollectBuffsFromAllUnitsInPlay() {
        if(_parentAbility != null && _parentAbility.Unit){
            foreach(CogUnitController unitOnBoard in CogCombatController.Instance.GetAllUnits()){
                foreach(CogUnitCondition activeBuff in unitOnBoard.UnitConditions){
                    if(activeBuff.BuffSourceId != -1 && activeBuff.BuffSourceId == _parentAbility.Unit.UnitInstanceId){
                        if(_buffs == null) {
                            _buffs = new Dictionary<CogUnitController, List<CogUnitCondition>>();
                        }
                        if(!_buffs.ContainsKey(unitOnBoard)) {
                            List<CogUnitCondition> buffPair = new List<CogUnitCondition>();
                            buffPair.Add(activeBuff);
                            _buffs.Add(unitOnBoard, buffPair);
                            Debug.Log("ability collecting unit condition on unit " + unitOnBoard.UnitInstanceId);
                        }else if(!_buffs[unitOnBoard].Contains(activeBuff)){
                            Debug.Log("ability collecting unit condition on unit " + unitOnBoard.UnitInstanceId);
                            _buffs[unitOnBoard].Add(activeBuff);
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Registers for condition removals so OnConditionRemoved can react; OnDestroy unregisters the
    /// same responder and name.
    /// </summary>
    public override void SetupAbilityFunction(CogUnitController unit) {
        base.SetupAbilityFunction(unit);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitConditionRemoved", OnConditionRemoved);
    }

    /// <summary>
    /// Returns false without applying when the target cannot take conditions, is a dead unit, or,
    /// with PreventBuffIfSelfIsDead, the owning unit is dead.
    /// </summary>
    override public bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
        if(!(target is ICogUnitConditionAffectable)) {
            Debug.LogWarning("[WARN] Target is not affectable; " + gameObject + " target:" + target);
            return false;
        }
        
        _targetUnit = target as CogUnitController;
        if (_targetUnit != null && _targetUnit.IsDead()) { 
            Debug.LogWarning("[WARN] Target is Dead: " + gameObject + " target: " + _targetUnit);
            return false;
        }

        if(PreventBuffIfSelfIsDead && unit != null && unit.IsDead()){
            Debug.LogWarning("[WARN]  Unit is dead. Buff will not fire: " + unit + " " + gameObject);
            return false;
        }
        
        // With allowMultiple false on a unit, matching conditions are either removed first
        // (RemoveExistingDuplicates) or the call fails. Example: the target holds two conditions
        // with the key; both are removed, and if SkipApplyIfRemovedExisting is set the call
        // returns true without adding a new one, so repeated firing turns the buff off and then on
        // again.
        bool skipApply = false;
        if(_targetUnit != null && !allowMultiple){
            if(RemoveExistingDuplicates){
                // Matches are gathered first because removing while iterating UnitConditions would
                // change the collection being walked.
                List<CogUnitCondition> removeList = new List<CogUnitCondition>();
                foreach(CogUnitCondition condition in _targetUnit.UnitConditions){
                    if(condition.ConditionKey == buffConditionKey){
                        removeList.Add(condition);
                    }
                }
                foreach(CogUnitCondition conditionToRemove in removeList){
                    Debug.Log("[mg] Removing existing condition of same key... " + buffConditionKey);
                    _targetUnit.RemoveUnitCondition(conditionToRemove);
                    if(SkipApplyIfRemovedExisting)
                        skipApply = true;
                }
            }
            // Any match left here, for instance when RemoveExistingDuplicates is off, rejects the
            // new buff.
            if(!allowMultiple){  //recheck after removing duplicates
                foreach(CogUnitCondition condition in _targetUnit.UnitConditions) {
                    if(condition.ConditionKey == buffConditionKey) {
                        Debug.LogWarning("[WARN] Target already has buff");
                        return false;
                    }
                }
            }
        }
        
        if(skipApply){
            Debug.Log("[mg] Removed existing buff and skipping apply on this one: " + buffConditionKey + " this: " + this);
            return true;
        }
        
        // The owning unit is passed as the source only when buffSourceDuration is set; otherwise
        // null is passed.
        CogUnitController buffSource = buffSourceDuration ? unit : null;
        // When the caller supplies a dictionary, the two keys are written into it, so the caller
        // sees them afterward.
        if(notificationData == null){
            notificationData = new Dictionary<string, object>();
        }
        notificationData["ClonedUnitId"] = (long)unitID;
        notificationData["ReapplyWeapon"] = reapplyWeapon;
        GameObject conditionGO = CogCombatController.Instance.ApplyConditionToUnit(buffConditionKey, _targetUnit, buffDuration, removeBuffOnAbilityRemoval, buffSource, notificationData);
        // A null result means no condition was created, so nothing is tracked or announced.
        if(conditionGO == null) {
            return false;
        }

        CogUnitCondition newCondition = conditionGO.GetComponent<CogUnitCondition>();
        // Tracked only when the condition should go away with the ability; OnDestroy later removes
        // every condition recorded here.
        if(_targetUnit != null && removeBuffOnAbilityRemoval) {
            if(_buffs == null) {
                _buffs = new Dictionary<CogUnitController, List<CogUnitCondition>>();
            }
            if(!_buffs.ContainsKey(_targetUnit)) {
                List<CogUnitCondition> buffPair = new List<CogUnitCondition>();
                buffPair.Add(newCondition);
                _buffs.Add(_targetUnit, buffPair);
            } else {
                _buffs[_targetUnit].Add(newCondition);
            }
        }

        //Notify unit condition applied
        Dictionary<string, object> notification = new Dictionary<string, object>();
        // The applied notification carries the original target, which may be a non-unit
        // affectable, together with the parent ability and the new condition.
        notification["unit"] = target;
        notification["parentAbility"] = _parentAbility;
        notification["condition"] = newCondition;
        CogNotificationController.Instance.SendNotification("cogUnitConditionApplied", notification);
        
        // The follow-up notification includes the unit only when the target was a unit.
        if(DispatchNotificationOnComplete != null){
            Dictionary<string, object> notificationToComplete = new Dictionary<string, object>();
            if(_targetUnit != null) {
                notificationToComplete["unit"] = _targetUnit;
            }
            CogNotificationController.Instance.SendNotification(DispatchNotificationOnComplete, notificationToComplete);
        }
        
        return true;
    }

    /// <summary>
    /// Removes each tracked condition from the unit and drops the unit's entry; _buffs must already
    /// exist when this is called.
    /// </summary>
    protected void RemoveAllBuffsForUnit(CogUnitController unit){
        if(_buffs.ContainsKey(unit)){
            foreach(CogUnitCondition condition in _buffs[unit]) {
                unit.RemoveUnitCondition(condition);
            }
        }
        _buffs.Remove(unit);
    }

    /// <summary>
    /// Unpauses the parent ability's cooldown when a condition with this key is removed from the
    /// ability's own unit; other units, other keys and a disabled ResetCooldownOnConditionRemoval
    /// are ignored. The "unit" entry counts only if it is a CogUnitController.
    /// </summary>
    void OnConditionRemoved(Dictionary<string, object> notificationData) {
        if (ResetCooldownOnConditionRemoval) {
            CogUnitController targetUnit = null;
            CogUnitCondition conditionRemoved = null;
            if (notificationData.ContainsKey("unit")) { //this is the unit the condition is removed from
                targetUnit = notificationData["unit"] is CogUnitController ? (CogUnitController)notificationData["unit"] : null;
            }
            if (notificationData.ContainsKey("condition")) {
                conditionRemoved = (CogUnitCondition)notificationData["condition"];
            }
            if (targetUnit != null && conditionRemoved != null && _parentAbility != null && unit != null && targetUnit == unit && conditionRemoved.ConditionKey == buffConditionKey) {
                _parentAbility.CooldownPaused = false;
            }
        }
    }

    /// <summary>
    /// Loads the condition prefab and, for each CogClonedEffect component on it, registers the
    /// assets of unit unitID when that id is positive, summing the counts returned. Example: one
    /// cloned effect and unitID 0 gives 0. A missing prefab also gives 0; otherwise the loaded
    /// object is handed to CogUtil.Destroy after the scan.
    /// </summary>
    public override int RegisterRequiredAssets() { 
        GameObject condition = CogAssetController.LoadGameLogicPrefab( buffConditionKey, CogConstants.GameLogicType.Conditions );
        if(condition == null)
            return 0;

        int count = 0;
        CogConditionEffect[] effects = condition.GetComponents<CogConditionEffect>();
        foreach( CogConditionEffect effect in effects ) {
            if(effect is CogClonedEffect){
                if(unitID > 0){
                    count += CogAssetController.Instance.RegisterAssetsForUnit(unitID);
                }
            }
        }
        CogUtil.Destroy(condition);
        return count;
    }

    /// <summary>
    /// Same scan as RegisterRequiredAssets, adding a content id entry for unitID for each cloned
    /// effect; returns null, not an empty array, when nothing qualifies or the prefab is missing.
    /// </summary>
    public override CogNetwork.CoreDataService.KeyAndRevision[] GetCardIds() {
        List<CogNetwork.CoreDataService.KeyAndRevision> idList = new List<CogNetwork.CoreDataService.KeyAndRevision>();
        GameObject condition = CogAssetController.LoadGameLogicPrefab( buffConditionKey, CogConstants.GameLogicType.Conditions );
        if(condition == null)
            return null;

        CogConditionEffect[] effects = condition.GetComponents<CogConditionEffect>();
        foreach( CogConditionEffect effect in effects ) {
            if(effect is CogClonedEffect){
                if(unitID > 0){
                    idList.Add(new CogNetwork.CoreDataService.KeyAndRevision(){contentId = unitID});
                }
            }
        }
        CogUtil.Destroy(condition);
        if(idList.Count > 0){
            return idList.ToArray();
        }
        return null;
    }

    public override string[] GetTextureAtlasPaths() {
        return null;
    }

    /// <summary>
    /// Same scan again, creating pooled animations for unitID for each cloned effect and summing
    /// the counts.
    /// </summary>
    public override int CreateRequiredPooledAssets() { 
        GameObject condition = CogAssetController.LoadGameLogicPrefab( buffConditionKey, CogConstants.GameLogicType.Conditions );
        if(condition == null)
            return 0;

        int count = 0;
        CogConditionEffect[] effects = condition.GetComponents<CogConditionEffect>();
        foreach( CogConditionEffect effect in effects ) {
            if(effect is CogClonedEffect){
                if(unitID > 0){
                    count += CogAssetController.Instance.CreatePooledUnitAnimations(new List<long>(){unitID}, 99, false);
                }
            }
        }
        CogUtil.Destroy(condition);
        return count;
    }

    /// <summary>
    /// Pre-check that mirrors DoEffect's duplicate rule without removing anything, so with
    /// allowMultiple false a unit already carrying the key is rejected here even when
    /// RemoveExistingDuplicates is on.
    /// </summary>
    override protected bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
        if(!(target is ICogUnitConditionAffectable)) {
            return false;
        }
        if(target is CogUnitController && !allowMultiple){
            CogUnitController castTarget = (CogUnitController)target;
            foreach(CogUnitCondition condition in castTarget.UnitConditions) {
                if(condition.ConditionKey == buffConditionKey) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Unless the application is quitting, removes every tracked condition from its unit;
    /// exceptions are logged so teardown continues. Tracking holds only conditions recorded by
    /// DoEffect with removeBuffOnAbilityRemoval or gathered by CollectBuffsFromAllUnitsInPlay.
    /// </summary>
    protected override void OnDestroy() {
        base.OnDestroy();
        
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitConditionRemoved", OnConditionRemoved);
        if(!_quitting){
            try{
                if(_buffs != null){  //remove the condition since parent ability was destroyed that applied it
                    foreach(CogUnitController affectedUnit in _buffs.Keys){
                        List<CogUnitCondition> removeConditions = _buffs[affectedUnit];
                        foreach(CogUnitCondition conditionToRemove in removeConditions) {
                            Debug.Log("[MG] Remove Condition " + conditionToRemove + " from " + unit + " using " + this + " source: " + unit);
                            affectedUnit.RemoveUnitCondition(conditionToRemove);
                        }
                    }
                }
            }catch(System.Exception e){
                Debug.LogError("Error while destroying buff ability function: " + e.Message);
                Debug.LogException(e);
            }
        }
    }
}
