/*
 * Attaches a card condition, loaded as a prefab named by buffConditionKey, to unit cards of one
 * race. DoEffect picks the candidate cards: either the single card target, or every card in the
 * hand of the target unit's controlling player. SetupBuff then filters each candidate and buffs
 * it. AlreadyBuffed stops a second copy from the same source unit from stacking.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogCardBuffAbilityFunction : CogAbilityFunction {
    public string buffConditionKey = string.Empty;
    public CogConstants.CardAttribute attribute;
    public int buffDuration;
    public bool buffSourceDuration;
    public bool buffTargets;
    public CogConstants.Race raceToBuff = CogConstants.Race.Dwarf;
    public bool removeBuffsOnDeploy;

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
        Debug.Log("Starting Card Buff "+this + " on "+target + " from "+unit);
        // When buffSourceDuration is set, the condition is tied to this ability's unit; otherwise
        // the source handed to Setup is null.
        CogUnitController buffSource = buffSourceDuration ? unit : null;

        //Check if we are buffing Targets or the units owned by target
        if(buffTargets){
            if(target is CogCardTargetable){
                CogCombatCardBehavior cardTargeted = ((CogCardTargetable)target).CardBehavior;
                SetupBuff(cardTargeted, raceToBuff, buffSource);
            }
        }else // Buff units Owned by player this unit is on
        {
            CogCombatDeckController deck = ((CogUnitController)target).ControllingPlayer.deckController;
            // Only cards in hand at this moment are buffed; cards drawn later are not touched by
            // this call.
            foreach( CogCombatCardBehavior card in deck.GetHand() ) {
                SetupBuff(card, raceToBuff, buffSource);
            }
        }
        return true;
    }
    
    //Check if already buffed this card
    private bool AlreadyBuffed(CogCombatCardBehavior card){
        foreach( CogCardCondition condition in card.CardConditions) {
            if(condition.ConditionKey == buffConditionKey){
                // A match needs both the same condition key and the same source unit instance, so
                // a condition from another unit still allows a new buff.
                if(condition.BuffSourceId == unit.UnitInstanceId){
                    return true;
                }
            }
        }
        return false;
    }

    private void SetupBuff( CogCombatCardBehavior card,  CogConstants.Race raceToBuff, CogUnitController buffSource ){
        CogCombatCardUnit cardUnit = card as CogCombatCardUnit;
        // Filters: only unit cards of the requested race whose chosen attribute is above 1 (a
        // value of 2 passes, 1 does not) and that this unit has not already buffed.
        if(cardUnit != null && ((CogUnitData)cardUnit.CardData).Race == raceToBuff && cardUnit.GetAttribute(attribute) > 1 && !AlreadyBuffed(card)) {
            GameObject conditionGO = CogAssetController.LoadGameLogicPrefab( buffConditionKey, CogConstants.GameLogicType.Conditions );
            CogCardCondition condition = conditionGO.GetComponent<CogCardCondition>();
            //add condition
            condition.Setup(buffDuration, buffSourceDuration, buffConditionKey, buffSource);
            card.AddCondition(condition);
            
            // Only with removeBuffsOnDeploy does the condition get ParentAbility as its source,
            // assigned before group notification is set up.
            if(removeBuffsOnDeploy){
                condition.source = ParentAbility;
                condition.SetupGroupNotification();
            }
        }
    }

    public override string[] GetTextureAtlasPaths() {
        return null;
    }
    
    /// <summary>
    /// Always true, so target checks are left to DoEffect.
    /// </summary>
    override protected bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
        return true;
    }
}
