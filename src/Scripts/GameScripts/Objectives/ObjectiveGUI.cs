/*
 * Displays one objective row. Set shows the row number and the localized name of the objective's
 * function, keeps the Objective, and refreshes. Refresh maps the status to a colour: gray for
 * unavailable, green for active, white otherwise. The checkmark renders only when the objective is
 * complete.
 */
using UnityEngine;

namespace CogScenario
{
	public class ObjectiveGUI : CogMonoBehaviour
	{
		public CogTextMesh name, number;
		public tk2dSprite circle, checkmark;

		private Objective obj;
		
		
		public void Set(int number, ref Objective subject)
		{
			this.number.SetPreParsedText( "" + number);
			name.SetText(subject.function.name, LocalizationSettings.LanguageFiles.Tutorial);
			obj = subject;
			Refresh();
		}
		
		public Objective GetObjective()
		{
			return obj;
		}
		
		public void Refresh()
		{
			SetStatus(obj.Status);
		}
		
		public void SetStatus(EObjectiveStatus status)
		{
			Color color = Color.white;
			
			if(status == EObjectiveStatus.UNAVAILABLE) 
				color = Color.gray;
			else if(status == EObjectiveStatus.ACTIVE)
				color = Color.green;
			
			checkmark.GetComponent<MeshRenderer>().enabled = status == EObjectiveStatus.COMPLETE ;
			
			SetColor(color);
		}
		
		public void SetColor(Color color)
		{
			name.ChangeColor(color);
			circle.color = color;
		}		
	}
}
