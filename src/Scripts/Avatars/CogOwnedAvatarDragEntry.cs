/*
 * A list entry for an owned avatar, with a select button. Pressing the button marks this entry as
 * selecting, broadcasts cogSelectingAvatar and sends a select request for the entry's content id.
 * Every entry listens for the start, the result and profile updates. It locks its button while the
 * request is pending, then shows selected or unselected content by comparing the player's current
 * avatar id with its own. Setup must run before any notification arrives, because it finds the
 * child objects the handlers use.
 */
using System.Collections.Generic;
using UnityEngine;


public class CogOwnedAvatarDragEntry : CogAvatarDragEntry {
	private GameObject selectedContent;
	private GameObject unselectedContent;
	private CogTextMesh selectedText;
	private CogButton selectionButton;

	/// <summary>
	/// True only on the entry whose button started the pending request. It decides which entry
	/// fetches the profile or shows the error, and UpdateSelected clears it.
	/// </summary>
	private bool selecting;

	public override void Setup(string name, CogChecklistItem.AvatarData data) {
		base.Setup(name, data);

		// Find content and button
		selectedContent = CogTransform.FindChild("Offset").FindChild("SelectedContent").gameObject;
		unselectedContent = CogTransform.FindChild("Offset").FindChild("UnselectedContent").gameObject;
		selectedText = selectedContent.transform.FindChild("Label").GetComponent<CogTextMesh>();
		selectionButton = unselectedContent.transform.FindChild("SelectButton").GetComponent<CogButton>();

		// Add button handler
		selectionButton.ButtonPressedEvent += OnSelectRequest;

		// Add our notification listeners
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogSelectingAvatar", OnSelectionStarted);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAvatarSelected", OnAvatarSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogProfileUpdated", OnProfileUpdated);

		// Update our states
		UpdateSelected();
	}

	private void OnSelectRequest(CogButton source) {
		selecting = true;
		CogNotificationController.Instance.SendNotification("cogSelectingAvatar", "entry", this);
		CogNetwork.CogNetworkController.Instance.Send(new CogNetwork.AccountService.SelectAvatarRequest() {
			contentId = myData.contentId
		});
	}

	private void OnSelectionStarted(Dictionary<string, object> notificationData) {
		// Every entry receives this broadcast. Only the sender shows its selected content with the
		// Updating text, while every entry's button is disabled below until UpdateSelected enables
		// it again.
		SetSelected((CogOwnedAvatarDragEntry) notificationData["entry"] == this);
		selectionButton.UpdateButton();

		// Change our text
		selectedText.SetText("common.Updating", LocalizationSettings.LanguageFiles.Menus);

		// Prevent buttons from being pressed while processing
		selectionButton.SetEnabled(false, false);
	}

	private void OnAvatarSelected(Dictionary<string, object> notificationData) {
		bool success = (bool)notificationData["success"];

		// On success, just trigger a profile download and wait for that to come back
		if(success) {
			// On success the buttons stay disabled; UpdateSelected runs once cogProfileUpdated
			// arrives after the profile download.
			if(selecting) {
				CogPlayerController.Instance.RequestPlayerProfile();
			}
		}
		else {
			string message = (string)notificationData["error"];
			// Show error dialog
			if(selecting) {
				CogWindowController.Instance.DisplayOKDialog("Error", message, "Ok", false, true);
			}

			// Update our display
			UpdateSelected();
		}
	}

	private void OnProfileUpdated(Dictionary<string, object> notificationData) {
		UpdateSelected();
	}

	private void UpdateSelected() {
		// Reset our states
		selecting = false;

		// Reset the button text
		selectedText.SetText("store.CurrentAvatar", LocalizationSettings.LanguageFiles.Menus);
		selectionButton.SetEnabled(true, false);

		// Set the selected state relative to our avatar
		if(CogPlayerController.Instance.AvatarId != null && CogPlayerController.Instance.AvatarId.Value == myData.contentId) {
			SetSelected(true);
		}
		else {
			SetSelected(false);
		}
	}

	private void SetSelected(bool selected) {
		selectedContent.SetActive(selected);
		unselectedContent.SetActive(!selected);
	}

	protected override void OnDestroy() {
		// Remove our notification listeners
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogSelectingAvatar", OnSelectionStarted);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAvatarSelected", OnAvatarSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogProfileUpdated", OnProfileUpdated);

		base.OnDestroy();
	}

	/// <summary>
	/// Orders entries by unlockLevel * 10 + faction, ascending. For example, level 3 faction 2
	/// gives 32 and level 2 faction 5 gives 25, so the first returns 7 and sorts after the second.
	/// Any object that is not an owned avatar entry makes this return -1.
	/// </summary>
	public override int CompareTo(CogDraggableObject obj) {
		if(!(obj is CogOwnedAvatarDragEntry)) {
			return -1;
		}

		CogOwnedAvatarDragEntry myOwnedDragEntry = obj as CogOwnedAvatarDragEntry;
		CogChecklistItem.AvatarData itemData = myOwnedDragEntry.myData;

		int myRareness = myData.unlockLevel * 10;
		myRareness += myData.faction;

		int otherRareness = itemData.unlockLevel * 10;
		otherRareness += itemData.faction;

		return myRareness - otherRareness;
	}
}
