/*
 * A draggable listing whose decline button, when pressed, stores "true" under the ClosingPref save
 * key (if set) and removes the entry. Awake wires the button and then hides it. CompareTo always
 * returns -1.
 */
using UnityEngine;

public class CogCallToActionGameListingController : CogDraggableObject {
	public string ClosingPref;
	
	protected override void Awake() {
		base.Awake();

		CogButton declineButton = CogTransform.FindChild("CurrentContent").FindChild("DeclineButton").GetComponent<CogButton>();
		declineButton.ButtonPressedEvent += OnDeclinePressed;
		CogTransform.FindChild("CurrentContent").FindChild("DeclineButton").gameObject.SetActive(false);
	}

	private void OnDeclinePressed(CogButton source) {
		if (!string.IsNullOrEmpty(ClosingPref)) {
			CogUtil.WriteSaveDataString(ClosingPref, "true");
		}
		
		RemoveEntry(true);
	}

	public override int CompareTo(CogDraggableObject obj) {
		return -1;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
	}
}
