using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class CogSpellAbility : CogActivatedAbility
{
	CogCombatCardSpell _spellCard;
	
	public CogCombatCardSpell SpellCard
	{
		get { return _spellCard; }
		set { _spellCard = value; }
	}

    public bool DisableGenericSpellCastEffect;

    // Set this to true to prevent the spell ability from sending the 'cogSpellCast' notification the last time
    // it is activated.  This is primarily used by abilities that are triggered by casting an Enhancement spell on a
    // unit. It allows for an OnSpellCast trigger to be defined to only trigger when a player casts an explicit spell,
    // and not when an enhancement is implicitly cast after being equipped.
    public bool SkipOnSpellTriggerDispatch;

    public CogSpellAbility()
		: base()
	{}

	public override void UseAbility(Vector2 targetLocation, Vector2 secondaryTargetLocation, Dictionary<string, object> notificationData)
	{
		if (type == AbilityType.Enhancement && notificationData != null && notificationData.ContainsKey ("target"))
		{
			CogUnitController target = notificationData["target"] as CogUnitController;
			CogBattleLogController.AddEnhancementMessage(SpellCard.CardInstance, target);
            CogNotificationController.Instance.SendNotification("cogEnhancementEquipped", "unit", target);
		}
		else
		{
			CogBattleLogController.AddSpellMessage(SpellCard.CardInstance);
		}

        base.UseAbility(targetLocation, secondaryTargetLocation, notificationData);

        //Let the notification system know that a spell has been cast of this type
        if (type == AbilityType.Spell && !SkipOnSpellTriggerDispatch)
        {
            Dictionary<string, object> notificationParams = new Dictionary<string, object>();
            notificationParams.Add("ability", this);
            CogNotificationController.Instance.SendNotification("cogSpellCast", notificationParams);
        }

        if (DisableGenericSpellCastEffect == false 
            && CogGamePhaseController.Instance.InPlayback == false
            && CogGamePhaseController.Instance.IsBotTurn() == false)
        {
            CogUtil.ApplyEffectToMouse("Effects/Spell_Release");
        }
        
        _spellCard.spellObject = null;
        _spellCard.deckController.UseCard(_spellCard);
    }
	
	protected override void AddSerializationMessage(Vector2 targetLocation, Vector2 secondaryTargetLocation)
	{
		if (SpellCard != null)
		{
            int amethystCost = _spellCard.GetAttribute(CogConstants.CardAttribute.AmethystCost) + this.AmethystSpentForNeutralCosts;
            int emeraldCost = _spellCard.GetAttribute(CogConstants.CardAttribute.EmeraldCost) + this.EmeraldSpentForNeutralCosts;
            int goldCost = _spellCard.GetAttribute(CogConstants.CardAttribute.GoldCost) + this.GoldSpentForNeutralCosts;

            CogCombatSerializationController.Instance.AddAction(new CogSerializableUseCardAction(SpellCard.CardInstanceID, 
                                                                                                 SpellCard.CardData.id, 
                                                                                                 SpellCard.CardData.Revision,
                                                                                                 targetLocation, 
                                                                                                 secondaryTargetLocation,
                                                                                                 amethystCost,
                                                                                                 emeraldCost,
                                                                                                 goldCost));
        }
		else
		{
			Debug.LogWarning("No SpellCard found on CogSpellAbility " + this + ". This is expected if you are using CogMapEditor tool, " +
				"otherwise this is an error and should be fixed. -dev");
		}
	}
	
	public override void Cancel()
	{
		// For some reason spells don't deselect the card when attempting to use an invalid target
		
		CogCombatController.Instance.DeselectCard();
		base.Cancel();
	}
}
