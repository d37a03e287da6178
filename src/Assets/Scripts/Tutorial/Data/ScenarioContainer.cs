/*
 * Wraps a single Scenario in a ScriptableObject so Unity can save it as an asset.
 */
namespace CogScenario {
	[System.Serializable]
	public class ScenarioContainer : UnityEngine.ScriptableObject {
		public Scenario scenario;
	}
}
