/*
 * Base drag entry for an avatar. Setup stores the avatar data, has the sibling CogAvatarDisplay
 * component show the named avatar, and caches the avatar and frame sprites from a fixed child
 * hierarchy under Offset/AvatarContent.
 */
using UnityEngine;

public class CogAvatarDragEntry : CogDraggableObject {
	public CogChecklistItem.AvatarData myData;

	protected tk2dSprite avatarSprite;
	protected tk2dBaseSprite frameSprite;

	public virtual void Setup(string name, CogChecklistItem.AvatarData data) {
		myData = data;

		// Set the avatar image
		var avatarDisplay = gameObject.GetComponent<CogAvatarDisplay>();
		avatarDisplay.SetupWithAvatarName(name);
		
		// Save our sprites
		avatarSprite = CogTransform.FindChild("Offset").FindChild("AvatarContent").FindChild("Scaler").FindChild("Avatar").GetComponent<tk2dSprite>();
		frameSprite = CogTransform.FindChild("Offset").FindChild("AvatarContent").FindChild("Frame").GetComponent<tk2dBaseSprite>();
	}
}
