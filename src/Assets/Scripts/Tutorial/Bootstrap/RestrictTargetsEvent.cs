/*
 * While active, blocks targeting any unit whose card ID is not in Targets, by listening to the
 * before-target notification from EventBegin until EventEnd.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace CogScenario
{
	[Serializable]
	public class RestrictTargetsEvent : TutorialEvent {
		public List<string> Targets = new List<string>();

		public RestrictTargetsEvent() {
		}

		public override void EventBegin() {
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogBeforeTargetSelected", OnBeforeTarget);
		}
		
		private void OnBeforeTarget(Dictionary<string, System.Object> notificationData) {
			CogTargetInfo targetInfo = (CogTargetInfo)notificationData["targetInfo"];
			CogUnitController unit = targetInfo.Target as CogUnitController;
			// A target that is not a CogUnitController fails the cast and always passes, and an
			// empty Targets list allows every target.
			if (Targets.Count > 0 && unit != null && !Targets.Contains(unit.UnitData.CardID)) {
				targetInfo.CanTarget = false;
			}
		}
		
		public override void EventEnd() {
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogBeforeTargetSelected", OnBeforeTarget);
		}
	}
}
