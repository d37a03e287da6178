/*
 * Card reference in a scenario: cardId holds a path whose last segment is the display name, and
 * that name is looked up first as unit data, then as spell data.
 */
using System;

namespace CogScenario
{
	[Serializable]
	public class ScenarioCard {
		public string cardId;
		public int Level = 1;
		public int DBId = 94;
		
		public ScenarioCard() {
		}
		
		public string CardId {
			get {
				return cardId;
			}
			set {
				// Setting cardId through the property also copies the found card's id into DBId.
				// Setting the field directly does not, and an unknown name leaves DBId unchanged.
				cardId = value;
				CogCardData data = GetCardData();
				if (data != null) {
					DBId = data.id;
				}
				data = null;
			}
		}
		
		public string GetDisplayName() {
			if (cardId == null || cardId.Length < 1) {
				return string.Empty;
			}
			// For example, "Units/Foo/bar" gives "bar"; with no slash, LastIndexOf returns -1 and
			// the whole ID is kept.
			return cardId.Substring(cardId.LastIndexOf("/") + 1);
		}
		
		public CogCardData GetCardData() {
			CogCardData data = (CogCardData)CogDataManager.GetUnitDataFromAssetFile(GetDisplayName());
			if (data == null) {
				data = (CogCardData)CogDataManager.GetSpellDataFromAssetFile(GetDisplayName());
			}
			return data;
		}
	}
}
