/*
 * Serializable record of one scenario mine: whether it is built and upgraded, its 2D location, and
 * its resource type.
 */
using System;
using UnityEngine;

namespace CogScenario {
	[Serializable]
	public class ScenarioMine {
		public bool built;
		public bool upgraded;
		public Vector2 location;
		public CogConstants.ResourceType resourceType;
		
		/// <summary>
		/// Every field keeps its default here, so a new mine starts unbuilt and not upgraded, at
		/// location zero.
		/// </summary>
		public ScenarioMine() {
		}
	}
}
