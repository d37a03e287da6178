/*
 * Stores one tutorial event, one tutorial text event and one highlight-card event together as a
 * Unity ScriptableObject asset.
 */
using CogScenario;

[System.Serializable]
public class TutorialEventContainer : UnityEngine.ScriptableObject {
	public CogScenario.TutorialEvent tutorialEvent;
	public CogScenario.TutorialTextEvent tutorialTextEvent;
	public CogScenario.HighlightCardEvent highlightEvent;
}
