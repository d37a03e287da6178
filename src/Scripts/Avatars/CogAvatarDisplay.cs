using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;


public class CogAvatarDisplay : CogMonoBehaviour {
	private const string DEFAULT_AVATAR = "generic_loading";

	/// <summary>
	/// Shared by every display and keyed by user id; a null value means the user's profile had no
	/// avatar id.
	/// </summary>
	public static Dictionary<long, long?> UserAvatarDictionary = new Dictionary<long, long?>();

	public bool localPlayer;
	public bool avatarSet;

	protected long? userId;
	protected long? avatarId;
	protected string avatarName;
	protected tk2dSprite avatarSprite;
	protected List<string> _texturesToCleanUp = new List<string>();



	protected override void Start() {
		base.Start();

		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogChecklistUpdated", OnChecklistUpdated);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogProfileRetrieved", OnProfileRetrieved);

		// Automatically set the player to the local player if we're the local player avatar and we're not calling
		// setup with user id from somewhere else
		if(localPlayer) {
			SetupWithPlayer(CogPlayerController.Instance.Player.UserId);
		}
		else if(!avatarSet) {
			// Started on the asset controller so the coroutine outlives this object; see the null
			// check in UpdateImage.
			CogAssetController.Instance.StartCoroutine(UpdateImage());
		}
	}

	public void SetupWithPlayer(long newUserId) {
		avatarSet = true;
		userId = newUserId;

		// Handle Bot games
		if(CogGameManager.Instance.BotGame && newUserId == -1L) {
			CogData dataFromDictionary = CogDataManager.GetUnitData(CogGameManager.Instance.OpponentHeroId);
			if(dataFromDictionary != null) {
				SwapWithImage(dataFromDictionary.CardID);
			}
			else {
				Debug.LogError("[CogAvatarDisplay] Unable to find data for hero with Id: " + CogGameManager.Instance.OpponentHeroId);
			}
		}
		// If we're the current local player, always grab the latest avatar
		else if(userId == CogPlayerController.Instance.Player.UserId) {
			SetupWithAvatarId(CogPlayerController.Instance.AvatarId);
		}
		// Try to grab the avatarId from our cached dictionary
		else if(UserAvatarDictionary.ContainsKey(userId.Value)) {
			SetupWithAvatarId(UserAvatarDictionary[userId.Value]);
		}
		// If we can't find the avatarId for the userId, request it from our server
		else {
			// No image is set here; OnProfileRetrieved sets it when the matching profile
			// notification arrives.
			CogPlayerController.RequestPlayerProfile(userId.Value);
		}
	}

	/// <summary>
	/// The userId parameter only fills the cache; it does not change the userId field.
	/// </summary>
	public void SetupWithAvatarId(long? newAvatarId, long? userId = null) {
		avatarSet = true;
		string avatarName = null;

		if(newAvatarId != null) {
			avatarId = newAvatarId;
			avatarName = GetAvatarNameFromId(avatarId);

			if(userId != null) {
				UserAvatarDictionary[userId.Value] = newAvatarId;
			}
		}

		CogAssetController.Instance.StartCoroutine(UpdateImage(avatarName));
	}

	public void SetupWithAvatarName(string avatarName, bool useAlt = false) {
		avatarSet = true;
		userId = null;

		// If this is an unlockable, try to use the unlocker avatar
		if(useAlt) {
			string altAvatarAlt = avatarName + "_alt";
			CogAssetController.Instance.StartCoroutine(UpdateImage(altAvatarAlt, avatarName));
		}
		// Else use just the unlock avatar
		else {
			CogAssetController.Instance.StartCoroutine(UpdateImage(avatarName));
		}
	}

	private void OnProfileRetrieved(Dictionary<string, object> notificationData) {
		// Set the avatar if the notification has data for us
		// Otherwise  we keep our default image
		if(userId != null) {
			// Throws if the notification lacks "success", and the catch in OnDestroy does not
			// cover this handler.
			bool success = (bool) notificationData["success"];

			if(success) {
				if(notificationData.ContainsKey("userId") && userId.Value == (long) notificationData["userId"]) {
					if(notificationData.ContainsKey("avatarId")) {
						UserAvatarDictionary[userId.Value] = (long?) notificationData["avatarId"];
						SetupWithAvatarId((long?) notificationData["avatarId"]);
					}
				}
			}
		}
	}

	private void OnChecklistUpdated(Dictionary<string, object> notificationData) {
		// Check to see if our avatar ID maps to a new name now
		if(avatarId == null) {
			return;
		}
		string avatarName = GetAvatarNameFromId(avatarId);
		CogAssetController.Instance.StartCoroutine(UpdateImage(avatarName));
	}

	private IEnumerator UpdateImage(string newAvatar = null, string alternateAvatar = null) {
		// An empty name means only the default avatar is loaded and swapped in.
		avatarName = string.Empty;

		if(!string.IsNullOrEmpty(newAvatar)) {
			avatarName = newAvatar;
		}

		// Register the assets we'd like to load
		// We'll always load the default avatar in case we need it
		CogAssetController.Instance.RegisterAvatarAsset(DEFAULT_AVATAR);
		if(!string.IsNullOrEmpty(avatarName)) {
			CogAssetController.Instance.RegisterAvatarAsset(avatarName);
		}

		// Load up other avatar if we've asked for one
		if(!string.IsNullOrEmpty(alternateAvatar)) {
			CogAssetController.Instance.RegisterAvatarAsset(alternateAvatar);
		}

		// Wait for our requested assets to load
		while(CogAssetController.Instance.AssetsBeingLoaded > 0 &&
			   ((!string.IsNullOrEmpty(avatarName) && !CogAssetController.Instance.HasAssetsForAvatar(avatarName)) ||
				!CogAssetController.Instance.HasAssetsForAvatar(DEFAULT_AVATAR))) {
			yield return 1;
		}

		// UpdateImage runs on CogAssetController, not on this component, so it keeps going after
		// this object is destroyed; Unity's overloaded == reports a destroyed component as null,
		// and stopping here avoids touching its transform.
		if(this == null) {
			yield break;
		}

		// Try to swap in our image
		// Method has fallback to default if the avatar asset is incorrect
		bool success = (alternateAvatar == null || CollectionData(avatarName) != null) && SwapWithImage(avatarName);

		// Attempt to use our alternate avatar on failure
		if(!success && alternateAvatar != null) {
			// Wait for our alternate avatar to load
			while(CogAssetController.Instance.AssetsBeingLoaded > 0 &&
				   (!string.IsNullOrEmpty(alternateAvatar) && !CogAssetController.Instance.HasAssetsForAvatar(alternateAvatar))) {
				yield return 1;
			}

			if(this == null) {
				yield break;
			}

			// Retry with our alternate avatar
			SwapWithImage(alternateAvatar);
		}
	}

	private bool SwapWithImage(string name) {
		avatarSprite = CogTransform.FindChild("Offset").FindChild("AvatarContent").FindChild("Scaler").FindChild("Avatar").GetComponent<tk2dSprite>();
		string collectionName = SwapAvatar(avatarSprite, name);
		if(collectionName != null) {
			// Records the name actually shown, which may be the default after fallback; every
			// successful swap adds an entry, so the same texture can be cleaned up more than once.
			_texturesToCleanUp.Add("Avatars/" + collectionName);
			return true;
		}

		return false;
	}

	protected override void OnDestroy() {
		// Errors during texture cleanup are caught so the listeners below are still removed.
		try {
			if(_texturesToCleanUp != null) {
				foreach(string textureToCleanUp in _texturesToCleanUp) {
					if(CogAssetController.Instance != null) {
						CogAssetController.Instance.CleanUpTexture(textureToCleanUp);
					}
				}
				_texturesToCleanUp.Clear();
				_texturesToCleanUp = null;
			}
		} catch(Exception e) {
			Debug.LogError("Error while destroying avatar: " + e.Message);
		}

		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogProfileRetrieved", OnProfileRetrieved);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogChecklistUpdated", OnChecklistUpdated);

		base.OnDestroy();
	}

	public static string SwapAvatar(tk2dSprite sprite, string name, bool fallbackToDefault = true) {
		if(sprite == null) {
			return null;
		}

		tk2dSpriteCollectionData collectionData = CollectionData(name);

		if(collectionData == null && fallbackToDefault) {
			name = DEFAULT_AVATAR;
			collectionData = CollectionData(name);
		}

		if(collectionData == null) {
			return null;
		}

		sprite.SwitchCollectionAndSprite(collectionData, 0);
		return name;
	}

	public static tk2dSpriteCollectionData CollectionData(string name) {
		if(string.IsNullOrEmpty(name)) {
			return null;
		}

		return CogAssetController.Instance.LoadAvatarSpriteFromAssetBundle("Avatars/" + name);
	}

	private string GetAvatarNameFromId(long? newAvatarId) {
		string avatarName = null;

		if(newAvatarId.HasValue) {
			// Look up the item with that avatar
			if(newAvatarId != null) {
				CogChecklistItem item = CogChecklistController.Instance.GetItemWithId(newAvatarId.Value);
				if(item != null) {
					avatarName = item.AvatarName;
				}
			}
		}

		return avatarName;
	}
}
