/*
 * Shows one row of the card checklist and keeps at most one row highlighted. Setup fills the row
 * from a checklist item; when the item is null, it uses a localization key instead and makes a
 * disabled placeholder. Selecting a row grows its highlight and broadcasts
 * cogCardListEntrySelected with the card data. Every row listens to that notification and shrinks
 * its own highlight when the broadcast carries a different card.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogCardListEntryController : CogMonoBehaviour {
	private const float scaleDuration = 0.1f;
	private CogChecklistItem myItem;
	private bool selected;
	private CogScaleTransformBehavior selectedHighlight;
	/// <summary>
	/// Scale the highlight tweens up to. It is captured in Awake before the highlight is collapsed
	/// to zero.
	/// </summary>
	private Vector3 highlightFullScale = Vector3.zero;

	public CogItemData CardData { get { return (myItem != null) ? myItem.cardData : null; } }

	public void Setup(CogChecklistItem item, string labelKey = "") {
		GameObject newObject = CogTransform.FindChild("ScaledObject").FindChild("New").gameObject;
		CogTextMesh label = CogTransform.FindChild("ScaledObject").FindChild("Label").GetComponent<CogTextMesh>();
		myItem = item;
		if (myItem != null) {
			newObject.SetActive(myItem.newItem);
			// A count above 1 adds a suffix, so a count of 3 shows the name followed by " [3]". A
			// count of 0 dims the label to half opacity.
			string numberText = (myItem.count > 1) ? " [" + myItem.count.ToString() + "]" : string.Empty;
			string cardText = myItem.DisplayName + numberText;
			label.SetPreParsedText(cardText);
			if (myItem.count == 0) {
				label.ChangeOpacity(0.5f);
			}
		}
		else {
			newObject.gameObject.SetActive(false);
			label.SetText(labelKey, LocalizationSettings.LanguageFiles.Menus);
			CogTransform.GetComponent<CogButton>().SetEnabled(false, false);
		} 
	}
	
	protected override void Awake () {
		base.Awake ();
		CogTransform.GetComponent<CogButton>().ButtonPressedEvent += OnButtonPressed;
		selectedHighlight = CogTransform.FindChild("ScaledObject").FindChild("Selected").GetComponent<CogScaleTransformBehavior>();
		highlightFullScale = selectedHighlight.GetLocalScale();
		selectedHighlight.SetLocalScale(Vector3.zero);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogCardListEntrySelected", OnEntrySelected);
	}
	
	protected void OnButtonPressed (CogButton source) {
		SelectThis();
	}

	public void SelectThis() {
		// Ignored when the row is already selected or is a placeholder, so repeat presses send no
		// extra notification.
		if (!selected && (myItem != null)) {
			selected = true;
			selectedHighlight.TweenLocalScale(Vector3.zero, highlightFullScale, scaleDuration, 0.0f);
			CogNotificationController.Instance.SendNotification("cogCardListEntrySelected", "data", myItem.cardData);
		}
	}

	private void OnEntrySelected(Dictionary<string, object> notificationData) {
		CogCardData data = notificationData["data"] as CogCardData;
		// Compares by reference, so this row's own broadcast matches its data and the row stays
		// highlighted. myItem is non-null whenever selected is true, because SelectThis requires
		// it.
		if (selected && (data != myItem.cardData)) {
			selected = false;
			selectedHighlight.TweenLocalScale(highlightFullScale, Vector3.zero, scaleDuration, 0.0f);
		}
	}

	protected override void OnDestroy () {
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogCardListEntrySelected", OnEntrySelected);
		base.OnDestroy();
	}
}
