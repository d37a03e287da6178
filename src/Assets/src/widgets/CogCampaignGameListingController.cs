/*
 * A draggable listing for one campaign that shows the campaign's title, avatar and completion
 * banner. Pressing Play sends the configured notification with the campaign attached. Awake wires
 * the Play button and caches the avatar display that Initialize uses.
 */
using UnityEngine;

public class CogCampaignGameListingController : CogDraggableObject {
	public string NotificationToDispatch = "cogLoadTutorialListings";
	private CogCampaignData _campaign;
	public CogCampaignData Campaign {
		get {
			return _campaign;
		}
		set {
			_campaign = value;
		}
	}

	private CogAvatarDisplay _avatarDisplay;

	protected override void Awake() {
		base.Awake();
		
		transform.FindChild("PlayButton").GetComponent<CogButton>().ButtonPressedEvent += OnPlayButton;
		_avatarDisplay = CogTransform.FindChild("AvatarContent/DisplayAvatar").GetComponent<CogAvatarDisplay>();
	}
	
	public void Initialize(string notificationName, CogCampaignData campaign, bool completed) {
		NotificationToDispatch = notificationName;
		_campaign = campaign;

		// Label update
		gameObject.transform.FindChild("Title").FindChild("TitleLabel").GetComponent<CogTextMesh>().SetText(_campaign.TitleKey, _campaign.TextFile);
		gameObject.transform.FindChild("PlayButton").FindChild("PlayLabel").GetComponent<CogTextMesh>().SetText("current.SinglePlayer.Play", LocalizationSettings.LanguageFiles.Menus);
		gameObject.transform.FindChild("CompletedBanner").gameObject.SetActive(completed);
		
		// Uses the campaign's avatar name when one is present; otherwise the display is set up
		// with null ids.
		if (campaign != null && _avatarDisplay != null && !string.IsNullOrEmpty(campaign.AvatarId)) {
			_avatarDisplay.SetupWithAvatarName(campaign.AvatarId);
		} else {
			_avatarDisplay.SetupWithAvatarId(null, null);
		}
	}
	
	private void OnPlayButton(CogButton source) {
		CogNotificationController.Instance.SendNotification(NotificationToDispatch, "campaign", _campaign);
	}
	
	/// <summary>
	/// Campaign listings compare by campaign Number, so a standard sort orders them ascending;
	/// against any other listing type the result is always -1.
	/// </summary>
	public override int CompareTo(CogDraggableObject obj) {
		if( obj is CogCampaignGameListingController ) {
			CogCampaignGameListingController c = (CogCampaignGameListingController) obj;
			return Campaign.Number.CompareTo( c.Campaign.Number );
		} else {
			return -1;
		}
	}

	protected override void OnDestroy() {
		base.OnDestroy();
	}
}
