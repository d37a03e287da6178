/*
 * Serializable settings for one unit attribute change. Each call to CreateCogAttributeModifier
 * copies the four fields into a new CogAttributeModifier, so every deployed unit gets its own
 * instance.
 */
using System;

namespace CogScenario {
	[Serializable]
	public class ScenarioUnitAttributeModifier {
		public CogConstants.UnitAttribute attribute;
		public CogAttributeModifier.ModifierType modifierType;
		public int amount;
		public bool actAsBaseData;
		
		public ScenarioUnitAttributeModifier() {
		}
		
		public CogAttributeModifier CreateCogAttributeModifier() {
			return new CogAttributeModifier(attribute, modifierType, amount, actAsBaseData);
		}
	}
}
