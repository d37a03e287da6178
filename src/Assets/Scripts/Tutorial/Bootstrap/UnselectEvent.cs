/*
 * Clears selection once when the event begins: it broadcasts the deselect-and-disable notification
 * and then deselects the card in the combat GUI. Ending or destroying the event does nothing.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

namespace CogScenario
{
	[Serializable]
	public class UnselectEvent : TutorialEvent {
		public UnselectEvent() {
		}
		
		public override void EventBegin() {
			CogNotificationController.Instance.SendNotification("cogDeselectAndDisableUnits");
			CogCombatGuiController.Instance.DeselectCard();
		}
		
		public override void EventEnd() {
		}

		public override void OnDestroy() {
		}
	}
}
