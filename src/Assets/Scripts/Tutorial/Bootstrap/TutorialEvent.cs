/*
 * Base for scripted tutorial steps: subclasses start their effect in EventBegin and undo it in
 * EventEnd, and OnDestroy calls EventEnd unless a subclass overrides it.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

namespace CogScenario
{
	[Serializable]
	public abstract class TutorialEvent {
		public int order;
		
		protected TutorialEvent() {
			
		}
		
		/// <summary>
		/// Orders events by class name, not by order; for example, HighlightCardEvent sorts before
		/// TryAgainEvent.
		/// </summary>
		public int CompareTo(TutorialEvent obj) {
			return GetType().Name.CompareTo(obj.GetType().Name);
		}
		
		public abstract void EventBegin();
		public abstract void EventEnd();
		public virtual void OnDestroy() {
			EventEnd();
		}
	}

}
