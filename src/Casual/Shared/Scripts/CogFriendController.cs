using UnityEngine;

using CogNetwork;
using CogNetwork.AccountService;
using System.Collections.Generic;

public class CogFriendController : CogMonoBehaviour {
	
	[HideInInspector]
	public CogFriendsListController FriendsListController;
	public Friend Friend;
	public int Position;
	
	protected override void Start() {
		base.Start();
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyFriendAction", OnFriendAction);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "FRIEND_SELECTED", OnSelected);
		
		Transform buttonTransform = CogTransform.FindChild("Button");
		CogButton button =  buttonTransform.GetComponent<CogButton>();
		button.ButtonPressedEvent += OnFriendSelected;
		
		Transform challengeFriendTransform = CogTransform.FindChild("ChallengeFriend");
		if(challengeFriendTransform != null) {
			CogButton challengeFriendButton = challengeFriendTransform.FindChild("ChallengeButton").GetComponent<CogButton>();
			challengeFriendButton.ButtonPressedEvent += OnFriendChallenge;
		}
		
		Transform acceptFriendRequestTransform = CogTransform.FindChild("AcceptFriendRequest");
		if(acceptFriendRequestTransform != null) {
			CogButton acceptFriendRequestButton = acceptFriendRequestTransform.FindChild("AcceptFriendRequestButton").GetComponent<CogButton>();
			acceptFriendRequestButton.ButtonPressedEvent += OnAcceptFriendRequest;
		}
		
		Transform declineFriendRequestTransform = CogTransform.FindChild("DeclineFriendRequest");
		if(declineFriendRequestTransform != null) {
			CogButton declineFriendRequestButton = declineFriendRequestTransform.FindChild("DeclineFriendRequestButton").GetComponent<CogButton>();
			declineFriendRequestButton.ButtonPressedEvent += OnDeclineFriendRequest;
		}
	}
	
	public void SetFriendSelectedEnabled(bool value){
		CogButton button =  CogTransform.FindChild("Button").GetComponent<CogButton>();
		button.SetEnabled(value);
	}
	
	public void PopulateWithFriend(int position, Friend friend){
		Friend = friend;
		Position = position;
		
		CogTextMesh wins = CogTransform.FindChild("Wins").GetComponent<CogTextMesh>();
		wins.SetPreParsedText("0");
		
		CogTextMesh losses = CogTransform.FindChild("Losses").GetComponent<CogTextMesh>();
		losses.SetPreParsedText("0");
		
		string name;
		int rank = 9999;
		rank = Friend.ranking;
		if(friend.dateAcknowledged is long && (long)friend.dateAcknowledged > 0) {
			name = friend.name;
			Transform acceptFriendRequestTransform = CogTransform.FindChild("AcceptFriendRequest");
			if(acceptFriendRequestTransform != null) {
				acceptFriendRequestTransform.gameObject.SetActive(false);
			}
			Transform declineFriendRequestTransform = CogTransform.FindChild("DeclineFriendRequest");
			if(declineFriendRequestTransform != null) {
				declineFriendRequestTransform.gameObject.SetActive(false);
			}
			
			Transform challengeFriendTransform = CogTransform.FindChild("ChallengeFriend");
			if(challengeFriendTransform != null) {
				challengeFriendTransform.gameObject.SetActive(true);
			}
			
			wins.gameObject.SetActive(true);
			losses.gameObject.SetActive(true);
			
			//Calculate win/loss record.
			int gamesPlayed = 0;
			int gamesWon = 0;
			int gamesLost = 0;
			
			if(Friend.gamesPlayed != null && Friend.gamesPlayed > 0){
				gamesPlayed = (int)Friend.gamesPlayed;
				if(Friend.gamesWon != null && Friend.gamesWon > 0){
					gamesWon = (int)Friend.gamesWon;
				}
			}
			
			if(gamesPlayed > 0){
				gamesLost = gamesPlayed - gamesWon;
			}
			
			wins.SetPreParsedText(gamesWon.ToString());
			losses.SetPreParsedText(gamesLost.ToString());
		}
		else {
			name = friend.name + " (Pending Approval)";
			Transform challengeFriendTransform = CogTransform.FindChild("ChallengeFriend");
			if(challengeFriendTransform != null) {
				challengeFriendTransform.gameObject.SetActive(false);
			}
			
			if(friend.userIdSource == CogPlayerController.Instance.Player.UserId){
				Transform acceptFriendRequestTransform = CogTransform.FindChild("AcceptFriendRequest");
				if(acceptFriendRequestTransform != null) {
					acceptFriendRequestTransform.gameObject.SetActive(false);
				}
				Transform declineFriendRequestTransform = CogTransform.FindChild("DeclineFriendRequest");
				if(declineFriendRequestTransform != null) {
					declineFriendRequestTransform.gameObject.SetActive(false);
				}
			}
			
			CogTransform.FindChild("Wins").gameObject.SetActive(false);
			CogTransform.FindChild("Losses").gameObject.SetActive(false);
		}
		
		CogTextMesh playerName = CogTransform.FindChild("PlayerName").GetComponent<CogTextMesh>();
		playerName.SetPreParsedText(name);
		
		CogTextMesh rankLabel = CogTransform.FindChild("Rank").GetComponent<CogTextMesh>();
		rankLabel.SetPreParsedText(rank.ToString());
		
		if(CogTransform.FindChild("Faction") != null){
			CogConstants.Faction faction = CogUtil.GetFactionFromServerID(Friend.favoriteFactionId);
			string factionIcon = string.Empty;
			if (faction == CogConstants.Faction.None || faction == CogConstants.Faction.Stonehold) {
				factionIcon = "faction_icon_sm_stone";
			}
			else if (faction == CogConstants.Faction.Briarwood) {
				factionIcon = "faction_icon_sm_briar";
			}
			else {
				factionIcon = "faction_icon_sm_ember";
			}
			
			tk2dSprite factionSprite = CogTransform.FindChild("Faction").GetComponent<tk2dSprite>();
			factionSprite.spriteId = factionSprite.GetSpriteIdByName(factionIcon);
		}
	}
	
	void OnFriendAction(Dictionary<string, object> notificationData){
		bool success = (bool)notificationData["success"];
		if(success){
			if((long)notificationData["userId"] == Friend.userIdSource || (long)notificationData["userId"] == Friend.userIdTarget){
				EFriendRelationshipAction action = (EFriendRelationshipAction)(int)notificationData["action"];
				if(action == EFriendRelationshipAction.ACCEPT){
					Friend.dateAcknowledged = (long)Time.fixedTime;
					PopulateWithFriend(Position, Friend);
				}
			}
		}
	}
	
	void OnFriendSelected(CogButton source){
		CogNotificationController.Instance.SendNotification("FRIEND_SELECTED", "friend", Friend);
		
		if(CogTransform.FindChild("PlayerHighlight") != null){
			CogTransform.FindChild("PlayerHighlight").gameObject.SetActive(true);
		}
	}
	
	void OnSelected(Dictionary<string, object> notificationData){
		if(CogTransform.FindChild("PlayerHighlight") != null){
			CogTransform.FindChild("PlayerHighlight").gameObject.SetActive(false);
		}
	}
	
	void OnAcceptFriendRequest(CogButton source){
		FriendsListController.AcceptFriendRequest(Friend);
	}
	
	void OnDeclineFriendRequest(CogButton source){
		FriendsListController.DeclineFriendRequest(Friend);
	}
	
	void OnFriendChallenge(CogButton source){
		FriendsListController.ShowChallengeTypeModal(Friend);
	}
	
	protected override void OnDestroy () {
		base.OnDestroy();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyFriendAction", OnFriendAction);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "FRIEND_SELECTED", OnSelected);
	}
}
