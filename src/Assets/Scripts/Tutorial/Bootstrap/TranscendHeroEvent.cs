/*
 * Puts the hero whose card ID equals HeroId into its transcended state, checking player one's hero
 * before player two's.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

namespace CogScenario
{
	[System.Serializable]
	public class TranscendHeroEvent : TutorialEvent {
		public string HeroId;
		
		public TranscendHeroEvent() {
		}
		
		public override void EventBegin() {
			CogHeroController hero = null;
			CogHeroController heroOne = CogCombatController.Instance.playerOne.hero;
			CogHeroController heroTwo = CogCombatController.Instance.playerTwo.hero;
			if (heroOne != null && heroOne.UnitData.CardID == HeroId) {
				hero = heroOne;
			} else if (heroTwo != null && heroTwo.UnitData.CardID == HeroId) {
				hero = heroTwo;
			}
			
			if (hero != null) {
				// The before notification, the spend of 10 resources and the state change run in
				// that order, and the after notification comes last; if no hero matches, nothing
				// is sent.
				CogNotificationController.Instance.SendNotification("cogHeroTranscend", "unit", hero);
				hero.UseResources(10);
				hero.SetToTranscendedState();
				CogNotificationController.Instance.SendNotification("cogHeroTranscended", "unit", hero);
			}
		}

		public override void EventEnd() {
		}
	}
}
