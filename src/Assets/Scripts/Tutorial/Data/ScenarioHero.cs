/*
 * Hero unit entry with its own default card ID and DBId.
 */
using System;

namespace CogScenario {
	[Serializable]
	public class ScenarioHero : ScenarioUnit {
		public int ResourcesFilled = 0;

		public ScenarioHero() {
			cardId = "blight_mistmantle";
			DBId = 5;
		}
	}
}
