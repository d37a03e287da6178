/*
 * Card entry placed on the board at a row and column, carrying attribute modifiers that
 * ScenarioAsset applies on deployment, plus a health percentage that defaults to 100.
 */
using System;
using System.Collections.Generic;

namespace CogScenario {
	
	[Serializable]
	public class ScenarioUnit : ScenarioCard {
		public int row;
		public int col;
		public List<ScenarioUnitAttributeModifier> modifiers;
		protected bool _showAttributes = false;
		public int HealthPercent = 100;
		
		public ScenarioUnit() {
			DBId = 24;
		}
		
		public bool ShowAttributes {
			get {
				return _showAttributes;
			}
			set {
				_showAttributes = value;
			}
		}
	}
}
