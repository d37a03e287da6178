/*
 * A condition on a combat card that fires its card effects and ages only on the phase named by
 * ageOnPhase. It can also drop itself when another card carrying a condition from the same source
 * ability is used. CogCondition.Setup must run first to gather the effect components, and
 * OnEffectComesIntoPlay then records the card and sets up and applies each effect. Remove detaches
 * the condition from that stored card.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogCardCondition : CogCondition
{
	private CogCombatCardBehavior card;
	public CogAbility source;

	//AssaultPhaseStarted
	protected override void OnAssaultPhaseStarted(Dictionary<string, object> notificationData)
	{
		// Other phase starts are ignored, so the condition neither fires nor ages on them; effects
		// run before the base handler ages it, so on the final phase they still fire once before
		// removal.
		if(ageOnPhase == Phase.Assault) {
			StartEffects();
			base.OnAssaultPhaseStarted(notificationData);
		}
	}
	
	//MinePhaseStarted
	protected override void OnMinePhaseStarted(Dictionary<string, object> notificationData)
	{
		if(ageOnPhase == Phase.Mine) {
			StartEffects();
			base.OnMinePhaseStarted(notificationData);
		}
	}
	
	//HeroResourcesStarted
	protected override void OnHeroResourcesStarted(Dictionary<string, object> notificationData)
	{
		if(ageOnPhase == Phase.HeroResources) {
			StartEffects();
			base.OnHeroResourcesStarted(notificationData);
		}
	}
	
	public void OnEffectComesIntoPlay(CogCombatCardBehavior card)
	{
		// The stored card is what Remove and OnEffectLeavesPlay act on, so this must be called
		// before either.
		this.card = card;
		// foreach casts every entry to CogCardConditionEffect, so all effect components on this
		// object must be card effects; the list is null until Setup has run.
		foreach(CogCardConditionEffect cardConditionEffect in _conditionEffects) {
			cardConditionEffect.Setup();
			cardConditionEffect.OnEffectComesIntoPlay(card);
		}
	}

	private void StartEffects()
	{
		foreach(CogCardConditionEffect cardConditionEffect in _conditionEffects) {
			cardConditionEffect.DoEffect();
		}
	}

	public void SetupGroupNotification()
	{
		//Wait for cards to be used
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogCardUsed", RemoveGroupCondition);
	}

	private void RemoveGroupCondition(Dictionary<string, object> notificationData)
	{
		// Skips the card this condition is on, so only another card's use can end it.
		if(notificationData.ContainsKey("card") && ((CogCombatCardBehavior) notificationData["card"]) != null && ((CogCombatCardBehavior)notificationData["card"]) != card) {
			CogCombatCardBehavior usedCard = ((CogCombatCardBehavior) notificationData["card"]);
			foreach(CogCardCondition cardCondition in usedCard.CardConditions) {

				if(cardCondition.source == source) {

					//Unregister from notification
					CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogCardUsed", RemoveGroupCondition);

					//Its a copy ability that the group ability was applied to, remove it
					Remove();
					break;
				}
			}
		}
	}

	public override void Remove()
	{
		base.Remove();

		//Remove from Card
		card.RemoveCondition(this);
	}

	public override void OnEffectLeavesPlay()
	{
		base.Remove();

		//Go through Condition Effects and remove any model changes
		foreach(CogCardConditionEffect cardConditionEffect in _conditionEffects) {
			cardConditionEffect.OnEffectLeavesPlay(card);
		}
	}
}
