/*
 * While active, blocks any unit move whose destination is not in Destinations, by listening to the
 * before-move notification from EventBegin until EventEnd.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace CogScenario
{
	[Serializable]
	public class RestrictMovementEvent : TutorialEvent {
		public List<Vector2> Destinations = new List<Vector2>();

		public RestrictMovementEvent() {
		}

		public override void EventBegin() {
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogBeforeUnitMove", OnBeforeTarget);
		}
		
		private void OnBeforeTarget(Dictionary<string, System.Object> notificationData) {
			CogMovementInfo move = (CogMovementInfo)notificationData["movementInfo"];
			// An empty list allows every move; Contains compares Vector2 values, so a move to
			// (3,4) passes only if (3,4) is listed.
			if (Destinations.Count > 0 && !Destinations.Contains(move.Destination)) {
				move.CanMove = false;
			}
		}
		
		public override void EventEnd() {
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogBeforeUnitMove", OnBeforeTarget);
		}
	}
}
