/*
 * Pairs a tutorial ability function with a status that starts as UNAVAILABLE; the objective counts
 * as visible only when that function has a non-empty name.
 */
using UnityEngine;
using CogScenario;

namespace CogScenario {
	[System.Serializable]
	public class Objective {
		public CogTutorialAbilityFunction function;
		public Objective(CogTutorialAbilityFunction function) {
			this.function = function;
			this.Status = EObjectiveStatus.UNAVAILABLE;
		}
		
		public bool IsVisible() {
			return function.name != null && function.name.Length > 0;
		}
		
		private EObjectiveStatus _status;
		public EObjectiveStatus Status {
			get {
				return _status;
			}
			set {
                _status = value;
			}
		}

	}
}
