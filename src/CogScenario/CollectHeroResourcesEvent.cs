/*
 * Starts CollectLeftoverResources(false) as a coroutine on the game-phase controller when the
 * event begins; ending the event does nothing.
 */
using System;

namespace CogScenario
{
	[Serializable]
	public class CollectHeroResourcesEvent : TutorialEvent
	{
		public override void EventBegin()
		{
			CogGamePhaseController.Instance.StartCoroutine(CogGamePhaseController.Instance.CollectLeftoverResources(false));
		}

		public override void EventEnd()
		{
		}
	}
}
