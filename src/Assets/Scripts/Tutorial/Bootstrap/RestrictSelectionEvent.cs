/*
 * While active, blocks selecting any unit whose card ID is not in Targets, by listening to the
 * before-selection notification from EventBegin until EventEnd.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace CogScenario
{
	[Serializable]
	public class RestrictSelectionEvent : TutorialEvent {
		public List<string> Targets = new List<string>();
		
		public RestrictSelectionEvent() {
		}
		
		public override void EventBegin() {
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogBeforeUnitSelected", OnBeforeSelection);
		}
		
		private void OnBeforeSelection(Dictionary<string, System.Object> notificationData) {
			CogUnitSelectionInfo selectionInfo = (CogUnitSelectionInfo)notificationData["selectionInfo"];
			// An empty Targets list allows every selection; otherwise the unit's CardID must match
			// an entry exactly.
			if (Targets.Count > 0 && !Targets.Contains(selectionInfo.Unit.UnitData.CardID)) {
				selectionInfo.CanSelect = false;
			}
		}
		
		public override void EventEnd() {
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogBeforeUnitSelected", OnBeforeSelection);
		}
	}
}
