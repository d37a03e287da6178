/*
 * Shows the combat retry button and reloads the current level data when it is pressed; ending the
 * event hides the button again.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

namespace CogScenario
{
	[Serializable]
	public class TryAgainEvent : TutorialEvent {
		public TryAgainEvent() {

		}
		
		public override void EventBegin() {
			CogButton button = CogCombatGuiController.Instance.EnableRetryButton(true);
			button.ButtonPressedEvent += OnRetry;
		}
		
		void OnRetry(CogButton source) {
			// reload the level!
			CogScenarioController.Instance.LoadScenario(CogScenarioController.Instance.CurrentLevelData, false);				
		}

		public override void EventEnd() {
			// The null check lets EventEnd run when no combat GUI controller instance exists.
			if (CogCombatGuiController.Instance != null) {
				CogCombatGuiController.Instance.EnableRetryButton(false);
			}
		}
	}
}
