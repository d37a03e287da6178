/*
 * Advances the game to its next phase once when the event begins, passing false for both flags;
 * ending it does nothing.
 */
using System;
using UnityEngine;

namespace CogScenario
{
	[Serializable]
	public class StartNextPhaseEvent : TutorialEvent {
		public StartNextPhaseEvent() {
		}
		
		public override void EventBegin() {
			CogGamePhaseController.Instance.StartNextPhase(false, false);
		}
		
		public override void EventEnd() {
		}
	}
}
