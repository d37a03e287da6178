/*
 * Keeps a stack of the same condition on one stored unit, sized either by a fixed count or by how
 * many targetables of a chosen kind exist. DoEffect fixes _storedUnit and then calls RefreshBuffs
 * or ApplyBuffs; ApplyBuffs calls the parent DoEffect once per stack, so stacking beyond one
 * requires allowMultiple. When CountMonitors are set, SetupAbilityFunction finds the single
 * affected unit and subscribes to the notifications named by each trigger, whose handlers route
 * through ModifyBuffs to add or remove one stack or to rebuild the whole stack. OnDestroy
 * unsubscribes all three notification names whatever was subscribed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.ComponentModel;

public class CogBuffMultipleAbilityFunction : CogBuffAbilityFunction {
    /// <summary>
    /// Number of stacks applied by DoEffect when applyCountOf is None.
    /// </summary>
    public int numberOfTimesToApplyBuff = 1;
    
    /// <summary>
    /// Owner scope of the counted targetables, judged against the ability source's controlling
    /// player.
    /// </summary>
    public CogCombatUtil.UnitListScope applyCountOfOwner = CogCombatUtil.UnitListScope.All;
    public CogAbility.Targetables applyCountOf;
    public bool IncludeSelfInCount;

    protected CogUnitController _storedUnit;
    /// <summary>
    /// Each entry pairs a notification trigger with the stack change it causes; several entries may
    /// share a trigger, and every one of them runs.
    /// </summary>
    public List<BuffTriggerAction> CountMonitors;
    
    public enum CountAction {
        AddTargetUnit,
        RemoveTargetUnit,
        AddRemoveBasedOnOwner,
        ApplyAll
    }
    
    /// <summary>
    /// Each Description holds the notification name that SetupAbilityFunction listens for; None is
    /// skipped.
    /// </summary>
    public enum CountTrigger{
        [Description("None")]
        None,
        [Description("cogUnitChangedControl")]
        OnUnitChangeControl,
        [Description("cogUnitSpawned")]
        OnUnitSpawned,
        [Description("cogUnitLeavingPlay")]
        OnUnitLeavingPlay
    }

    [System.Serializable]
    public class BuffTriggerAction{
        public CountTrigger trigger;
        public CountAction action;
    }
    
    public override void SetupAbilityFunction(CogUnitController unit) {
        base.SetupAbilityFunction(unit);
        // Count monitors need exactly one affected unit; with zero or several, an error is logged
        // and _storedUnit is left unchanged here.
        if(CountMonitors != null && CountMonitors.Count > 0){
            List<ICogTargetable> validTargets = getAffectedUnits(null);
            if(validTargets == null || validTargets.Count == 0){
                Debug.LogError("[ERROR] No Effected units found on " + gameObject + " during setup");
            }else if(validTargets.Count > 1){
                Debug.LogError("[ERROR] Too many Effected units found on " + gameObject + " during setup. Should only be 1, but found: "+validTargets.Count );
            }else{
                _storedUnit = (CogUnitController)validTargets[0];
            }
            foreach(BuffTriggerAction pair in CountMonitors){
                string notify = CogUtil.GetDescription(pair.trigger);
                if(!string.IsNullOrEmpty(notify) && notify != "None"){
                    switch(pair.trigger){
                        case CountTrigger.OnUnitChangeControl:
                            CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, notify, OnUnitChangedControl);
                            break;
                        case CountTrigger.OnUnitSpawned:
                            CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, notify, OnUnitSpawned);
                            break;
                        case CountTrigger.OnUnitLeavingPlay:
                            CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, notify, OnUnitLeavingPlay);
                            break;
                    }
                }
            }
        }
    }

    public void OnUnitLeavingPlay(Dictionary<string, object> notificationData){
        foreach(BuffTriggerAction pair in CountMonitors){
            if(pair.trigger == CountTrigger.OnUnitLeavingPlay){
                ModifyBuffs(pair.action, notificationData);
            }
        }
    }
    
    public void OnUnitSpawned(Dictionary<string, object> notificationData){
        foreach(BuffTriggerAction pair in CountMonitors){
            if(pair.trigger == CountTrigger.OnUnitSpawned){
                ModifyBuffs(pair.action, notificationData);
            }
        }
    }
    
    public void OnUnitChangedControl(Dictionary<string, object> notificationData){
        foreach(BuffTriggerAction pair in CountMonitors){
            if(pair.trigger == CountTrigger.OnUnitChangeControl){
                ModifyBuffs(pair.action, notificationData);
            }
        }
    }

    /// <summary>
    /// ApplyAll ignores the notification's unit and recomputes the whole stack; other actions need
    /// a "unit" entry, which is cast to CogUnitController.
    /// </summary>
    protected void ModifyBuffs(CountAction action, Dictionary<string, object> notificationData){
        if(action == CountAction.ApplyAll){
            RefreshBuffs();
        }else if(notificationData.ContainsKey("unit")){
            CogUnitController changedUnit = (CogUnitController)notificationData["unit"];
            ModifySingleUnit(action, changedUnit);
        }else{
            Debug.LogError("[ERROR] No Unit passed in ChangedControl " + gameObject);
        }
    }
    
    /// <summary>
    /// Changes to the stored unit itself, and to units not in the counted list, are ignored.
    /// AddRemoveBasedOnOwner adds a stack when the changed unit's controller matches the stored
    /// unit's controller and removes one otherwise.
    /// </summary>
    protected void ModifySingleUnit(CountAction action, CogUnitController changedUnit){
        if(changedUnit != null && changedUnit != _storedUnit){
            List<ICogTargetable> listToCheck = CogUtil.GetListOfTargetable(applyCountOf, applyCountOfOwner, AbilitySource.ControllingPlayer, true);
            if(!listToCheck.Contains(changedUnit)){
                return;
            }
            
            if(action == CountAction.AddTargetUnit){
                ApplyBuffs(1);
            }else if(action == CountAction.RemoveTargetUnit){
                RemoveBuffs(1);
            }else if(action == CountAction.AddRemoveBasedOnOwner){
                if(changedUnit.ControllingPlayer == _storedUnit.ControllingPlayer){
                    ApplyBuffs(1);                    
                }else{
                    RemoveBuffs(1);
                }
            }else{
                Debug.LogError("[ERROR] Action not recognized: "+action);
            }
        }
    }

    /// <summary>
    /// Recomputes the stack size from scratch. Example: four matching targetables including the
    /// stored unit, with IncludeSelfInCount off, gives 3; if the unit carries 2 matching
    /// conditions, both are removed and then 3 are applied. Mines are counted directly and are
    /// never reduced for self.
    /// </summary>
    protected void RefreshBuffs(){
        if(applyCountOf != CogAbility.Targetables.None){
            int numberToApply = 0;
            if(applyCountOf == CogAbility.Targetables.Mines){
                numberToApply = CogUtil.GetCountOfTargetable(applyCountOf, applyCountOfOwner, AbilitySource.ControllingPlayer, true);
            }else{
                List<ICogTargetable> listToCheck = CogUtil.GetListOfTargetable(applyCountOf, applyCountOfOwner, AbilitySource.ControllingPlayer, true);
                numberToApply = listToCheck.Count;
                if(!IncludeSelfInCount){
                    foreach(ICogTargetable validTarget in listToCheck){
                        if(validTarget is CogUnitController){
                            if(((CogUnitController)validTarget) == _storedUnit){
                                Debug.Log("[mg] Removing self: " + _storedUnit);
                                numberToApply --;
                            }
                        }
                    }
                }
            }
            // Removing every existing copy first keeps the result equal to the count instead of
            // adding on top of old stacks.
            if(_storedUnit != null){
                int existingCount = 0;
                foreach(CogUnitCondition condition in _storedUnit.UnitConditions) {
                    if(condition.ConditionKey == buffConditionKey) {
                        existingCount ++;
                    }
                }
                RemoveBuffs(existingCount);
            }
            ApplyBuffs(numberToApply);
        }
    }

    /// <summary>
    /// Each pass removes the first condition with the key; when fewer exist than requested, an
    /// error is logged for each missing one.
    /// </summary>
    protected void RemoveBuffs(int times){
        if(_storedUnit == null){
            Debug.LogError("[ERROR] Could not Remove Buff: " + gameObject + " from a null target");
            return;
        }
        Debug.Log("Removing buff " + gameObject + "  times:  " + times);
        for(int i = 0; i < times; i ++){
            CogUnitCondition existingCondition = null;
            foreach(CogUnitCondition condition in _storedUnit.UnitConditions) {
                if(condition.ConditionKey == buffConditionKey) {
                    existingCondition = condition;
                    break;
                }
            }
            
            if(existingCondition != null){
                _storedUnit.RemoveUnitCondition(existingCondition);
            }else{
                Debug.LogError("[ERROR] Could not find condition: " + buffConditionKey +" to remove "+ gameObject);
            }
        }
    }

    /// <summary>
    /// Calls the parent DoEffect directly, so this class's override, which would refresh again, is
    /// not re-entered; null notification data makes the parent create its own dictionary.
    /// </summary>
    protected void ApplyBuffs(int times){
        if(_storedUnit == null){
            Debug.LogError("[ERROR] Could not apply Buff: " + gameObject + " to a null target");
            return;
        }
        Debug.Log("Applying buff " + gameObject + "  times: " + times + " to " + _storedUnit + " " +unit);
        for(int i = 0; i < times; i ++){
            base.DoEffect(_storedUnit, null);
        }
    }
    
    /// <summary>
    /// Only units are accepted. With count monitors, a target other than the stored unit is
    /// rejected so the stack stays on one unit; without them, each call retargets _storedUnit.
    /// Returns true even if individual applications failed.
    /// </summary>
    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
        if(!(target is CogUnitController)) {
            return false;
        }
        
        if(_storedUnit != null && _storedUnit != (CogUnitController)target && CountMonitors != null && CountMonitors.Count > 0) {
            Debug.LogError("[ERROR] Target for buff is not same as originally stored unit: "+_storedUnit + " versus new target: "+ (CogUnitController)target);
            return false;
        }
        
        _storedUnit = (CogUnitController)target;
        if(applyCountOf != CogAbility.Targetables.None){
            RefreshBuffs();
        }else{
            ApplyBuffs(numberOfTimesToApplyBuff);
        }
        return true;
    }

    public override string[] GetTextureAtlasPaths() {
        return null;
    }

    protected override void OnDestroy(){
        base.OnDestroy();
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitChangedControl", OnUnitChangedControl);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitSpawned", OnUnitSpawned);
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitLeavingPlay", OnUnitLeavingPlay);
    }
}
