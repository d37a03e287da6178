using UnityEngine;


public class CogAvatarFulfillment : CogDraggableSelectableObject {
	public void Setup(long id) {
		// Save our sprites
		var avatarSprite = CogTransform.FindChild("Offset").FindChild("AvatarContent").FindChild("Scaler").FindChild("Avatar").GetComponent<tk2dSprite>();

		// Set our display from the ID
		var item = CogChecklistController.Instance.GetItemWithId(id);
		CogAvatarDisplay.SwapAvatar(avatarSprite, item.AvatarName);
	}
}
