/*
 * Builds the tutorial's objective list display. InitializeTutorialGui must run before
 * AddObjective, because it creates the row list and finds the Background. Each added row is
 * parented under ObjectivesContainer, numbered from 1 and offset vertically by objectivePosition.y
 * times its index.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CogScenario
{
	public class TutorialGUI : CogMonoBehaviour 
	{
		public Tutorial tutorial;
		public ObjectiveGUI prefab;
		public Vector3 objectivePosition;
		public float ScaleDeltaPerObj = 0.7f;
		private List<ObjectiveGUI> objectives;
		private CogScaleTransformBehavior _background;

		public void InitializeTutorialGui () {
			objectives = new List<ObjectiveGUI> ();

			gameObject.SetActive (true);
			_background = CogTransform.FindChild ("Background").GetComponent<CogScaleTransformBehavior> ();
		}

		public void AddObjective (ref Objective obj) {
			ObjectiveGUI gui = Instantiate (prefab) as ObjectiveGUI;
			gui.GetComponent<CogScaleTransformBehavior>().SetParent(transform.FindChild("ObjectivesContainer"));
			gui.GetComponent<CogScaleTransformBehavior>().SetLocalPosition(new Vector3(objectivePosition.x, objectivePosition.y * objectives.Count, objectivePosition.z));
			gui.Set (objectives.Count + 1, ref obj);
			objectives.Add(gui);

			// The background grows by ScaleDeltaPerObj for the third row and each one after. Five
			// rows therefore add three steps, 2.1 at the default of 0.7.
			if(objectives.Count > 2) {
				_background.SetLocalScaleY(_background.localScale.y + ScaleDeltaPerObj);
			}
		}

		public void Refresh () {
			foreach (ObjectiveGUI gui in objectives) {
				gui.Refresh();
			}
		}
	}
}
