/*
 * Serializable description of a scenario, loaded by name from a Resources text asset under
 * Scenarios/ and decoded with CogUtil.Decode.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

namespace CogScenario {
	[Serializable]
	public class Scenario {
		public string name;
		public Tutorial tutorial;
		public ScenarioPlayer player1;
		public ScenarioPlayer player2;
		public ScenarioPlayer neutral;
		
		public Scenario() {
		}
		
		public override string ToString ( ) {
			return "I am ALIVE: " + name;
		}
		
		public void Begin() {
		}
		
		public void Save() {
			string content = CogUtil.Encode(this);
		}

		private static string GetFileName(string fileName) {
			return "Scenarios/" + fileName + ".txt";
		}
		
		public static Scenario Load(string name) {
			string readFile = GetFileName(name);
			// The lookup path has no .txt extension, as Resources.Load expects; GetFileName's path
			// appears only in the error message, and a missing asset returns null.
			TextAsset text = Resources.Load("Scenarios/" + name, typeof(TextAsset)) as TextAsset;
			if (text == null) {
				UnityEngine.Debug.LogError("Could not find read file: " + readFile);
				return null;
			}
			return CogUtil.Decode<Scenario>(text.text);
		}
	}
}
