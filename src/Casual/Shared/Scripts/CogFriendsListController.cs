using UnityEngine;
using CogNetwork.AccountService;
using System.Collections.Generic;
using CogNetwork;

public class CogFriendsListController : CogListController {
	private Friend _selectedFriend;
	
	protected bool _loading;
	public bool FriendSelectionEnabled = true;
	public bool ShowInvite = true;
	
	private GameObject _friendStats;
	private GameObject _instructions;
	protected Transform _backButton;
	private GameObject _selectedFriendGameObject;
	private GameObject _challengeTypeModal;
	
	private bool _showStatsOnLoad;
	
	[HideInInspector]
	public bool Populate;
	
	[HideInInspector]
	public bool FromCurrentGamesMenu;
	
	protected override void Start() {
		base.Start();
		_requestedPages = new List<int>();
		_page = 0;
		
		Transform friendStatsContent = _listContent.FindChild("FriendStats");
		if(friendStatsContent != null){
			_friendStats = friendStatsContent.gameObject;
		}
		
		Transform selectedFriendContent = _listContent.FindChild("SelectedFriend");
		if(selectedFriendContent != null){
			_selectedFriendGameObject = selectedFriendContent.gameObject;
		}
		
		Transform instructionsContent = _listContent.FindChild("Instructions");
		if(instructionsContent != null){
			_instructions = instructionsContent.gameObject;
		}
		
		_backButton = _listContent.FindChild("BackButton");
		if(_backButton != null){
			_backButton.gameObject.SetActive(false);
		}
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogFriendsListRetrieved", OnFriendsListReceived);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyFriendAdded", OnFriendRequestSent);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyFriendAction", OnFriendAction);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "InviteFriend", OnInviteFriend);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "FRIEND_SELECTED", OnFriendSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "AcceptFriendRequest", OnAcceptFriendRequest);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "DeclineFriendRequest", OnDeclineFriendRequest);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "CancelFriendRequest", OnCancelFriendRequest);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "RemoveFriend", OnRemoveFriend);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "ViewFriend", OnViewFriend);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "ViewFriendBack", OnViewFriendBack);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "ChallengeFriend", OnChallengeFriend);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "REGULAR_CHALLENGE", OnNormalChallenge);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "TIMED_CHALLENGE", OnTimedChallenge);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "BackFromFriendsStats", OnBackFromFriendsStats);
		
		TotalCount = CogPlayerController.Instance.FriendsCount;
		ShowPage(0);
	}

	protected override void RequestPage (int page){
		SelectFriend(null);
		
		if(_friendStats != null){
			_friendStats.SetActive(false);
		}
		_loadingLabel.gameObject.SetActive(true);
		_loadingLabel.gameObject.GetComponent<CogScaleTransformBehavior>().SetLocalPosition(new Vector3(0, 0, -5));
		
		_listContent.FindChild("Header").gameObject.SetActive(false);
		
		if(_instructions != null){
			_instructions.SetActive(false);
		}
		_listContent.FindChild("NoFriendsLabel").gameObject.SetActive(false);
		_listContent.FindChild("InviteButton").gameObject.SetActive(false);
		CogPlayerController.Instance.RequestPageOfFriends(page, RowsPerPage);
	}
	
	public override void PopulatePage (int page){
		base.PopulatePage (page);
	}
	
	protected override void ShowPageHelper (int page)
	{
		TotalCount = CogPlayerController.Instance.FriendsCount;
		
		if(CogPlayerController.Instance.FriendsCount == 0){
			_listContent.FindChild("Header").gameObject.SetActive(false);
			_listContent.FindChild("NoFriendsLabel").gameObject.SetActive(true);
			_pagination.gameObject.SetActive(false);
		}
		else {
			_pagination.gameObject.SetActive(true);
			_listContent.FindChild("Header").gameObject.SetActive(true);
			_listContent.FindChild("NoFriendsLabel").gameObject.SetActive(false);
			
			int totalPages =  (int)System.Math.Ceiling((double)TotalCount / (double)RowsPerPage);
			if(totalPages > 1){
				CogTextMesh pageText = _pagination.gameObject.transform.FindChild("PageIndicator").GetComponent<CogTextMesh>();
				pageText.SetPreParsedText("Page: " + (page + 1) + " of " + totalPages);
			}
			else {
				_pagination.gameObject.SetActive(false);
			}
			
			float nextEntry = StartingYPosition;
			int currentEntry = 1;
			
			foreach(Friend friend in CogPlayerController.Instance.Friends){
				if(page * RowsPerPage >= currentEntry){
					currentEntry ++;
					continue;
				}
				
				if(currentEntry <= (((page + 1) * RowsPerPage)) && currentEntry <= TotalCount){
					GameObject entryPrefab = (GameObject)Instantiate(RowPrefab);
					CogFriendController rowController = entryPrefab.GetComponent<CogFriendController>();
					rowController.FriendsListController = this;
					rowController.PopulateWithFriend(currentEntry++, friend);
					rowController.SetFriendSelectedEnabled(FriendSelectionEnabled);
					
					entryPrefab.transform.parent = _list;
					entryPrefab.GetComponent<CogScaleTransformBehavior>().SetLocalPosition(new Vector3(0, nextEntry ,0));
					nextEntry -= YOffsetPerRow;
				}
			}
		}
		
		SelectFriend(_selectedFriend);
	}
	
	void OnFriendsListReceived(Dictionary<string, object> notificationData){

		OnPageLoaded();
		
		_listContent.FindChild("InviteButton").gameObject.SetActive(true);
		
		if(_backButton != null){
			_backButton.gameObject.SetActive(false);
		}
	}
	
	void OnFriendRequestSent(Dictionary<string, object> notificationData){
		bool success = (bool)notificationData["success"];
		if(success){
			_requestedPages.Clear();
			PopulatePage(_page);
		}
	}
	
	void OnFriendAction(Dictionary<string, object> notificationData){
		bool success = (bool)notificationData["success"];
		if(success){
			EFriendRelationshipAction action = (EFriendRelationshipAction)(int)notificationData["action"];
			
			if(action == EFriendRelationshipAction.ACCEPT){
				if(_selectedFriend != null) {
					_selectedFriend.dateAcknowledged = (long)Time.fixedTime;
					SelectFriend(_selectedFriend);
				}
			}
			else {
				_requestedPages.Clear();
				PopulatePage(_page);
			}
		}
	}
	
	void OnRemoveFriend(Dictionary<string, object> notificationData){
		CogNetworkController.Instance.Send(CreateFriendActionRequest(EFriendRelationshipAction.REMOVE, GetFriendId(_selectedFriend)));
	}
	
	void OnFriendSelected(Dictionary<string, object> notificationData){
		SelectFriend((Friend)notificationData["friend"]);
	}
	
	void SelectFriend(Friend friend){
		
		
		if(_friendStats != null){
			_friendStats.SetActive(false);
		}
		
		_selectedFriend = friend;
		if(friend == null){
			if(_instructions != null){
				_instructions.SetActive(true);
			}
			
			if(_selectedFriendGameObject != null){
				_selectedFriendGameObject.SetActive(false);
			}
		}
		else {
			//Send notification to tell the friend stats controller (also on the screen)
			//to load the player stats for this player.
			Dictionary<string, object> notificationData = new Dictionary<string, object>();
			notificationData.Add("userId", GetFriendId(_selectedFriend));
			CogNotificationController.Instance.SendNotification("cogViewFriendRequest", notificationData);
			
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogProfileRetrieved", OnProfileRetrieved);
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogProfileRetrieved", OnProfileRetrieved);
			_loading = true;
			GetProfileRequest request = new GetProfileRequest();
			request.userId = GetFriendId(_selectedFriend);
			CogNetworkController.Instance.Send(request);
			
			_listContent.FindChild("InviteButton").gameObject.SetActive(ShowInvite);
			
			if(_backButton != null){
				_backButton.gameObject.SetActive(true);
			}

			if(_instructions != null){
				_instructions.SetActive(false);
			}
			
			if(_selectedFriendGameObject != null){
				_selectedFriendGameObject.SetActive(true);	
			}
			
			if(_selectedFriendGameObject != null){
				_listContent.FindChild("SelectedFriend").FindChild("Avatar").FindChild("LabelPlayerName").GetComponent<CogTextMesh>().SetPreParsedText(friend.name);
				if(friend.dateAcknowledged is long && (long)friend.dateAcknowledged != 0) {
					_listContent.FindChild("SelectedFriend").FindChild("AcceptedFriendContent").gameObject.SetActive(true);
					_listContent.FindChild("SelectedFriend").FindChild("InvitedFriendContent").gameObject.SetActive(false);
					_listContent.FindChild("SelectedFriend").FindChild("PendingFriendContent").gameObject.SetActive(false);
				}
				else {
					_listContent.FindChild("SelectedFriend").FindChild("AcceptedFriendContent").gameObject.SetActive(false);
					if(_selectedFriend.userIdSource == CogPlayerController.Instance.Player.UserId){
						_listContent.FindChild("SelectedFriend").FindChild("InvitedFriendContent").gameObject.SetActive(true);
						_listContent.FindChild("SelectedFriend").FindChild("PendingFriendContent").gameObject.SetActive(false);
					}
					else {
						_listContent.FindChild("SelectedFriend").FindChild("InvitedFriendContent").gameObject.SetActive(false);
						_listContent.FindChild("SelectedFriend").FindChild("PendingFriendContent").gameObject.SetActive(true);
					}
				}
			}
		}
	}
	
	public void AcceptFriendRequest(Friend friend){
		long userId = GetFriendId(friend);
		
		//Firing off an event request when a user accepts a friend request
		CogEventController.Instance.DispatchPlayerMilestone("First.Friend.Accept");
		
		CogNetworkController.Instance.Send(CreateFriendActionRequest(EFriendRelationshipAction.ACCEPT, userId));
	}
	
	public void DeclineFriendRequest(Friend friend){
		long userId = GetFriendId(friend);
		
		CogNetworkController.Instance.Send(CreateFriendActionRequest(EFriendRelationshipAction.DECLINE, userId));
		SelectFriend(null);
	}
	
	public void CancelFriendRequest(Friend friend){
		long userId = GetFriendId(friend);
		
		CogNetworkController.Instance.Send(CreateFriendActionRequest(EFriendRelationshipAction.DECLINE, userId));
		SelectFriend(null);
	}
	
	public void ChallengeFriend(Friend friend, CogHeroSelectionController.DeckSelectionType challengeType){
		if(_challengeTypeModal != null){
			CogUtil.Destroy(_challengeTypeModal);
			_challengeTypeModal = null;
		}
		
		GameObject heroSelection = CogWindowController.Instance.OpenWindow("Menus/DeckSelection/DeckSelection", false, false);
		CogHeroSelectionController heroSelectionController = heroSelection.GetComponent<CogHeroSelectionController>();
		heroSelectionController.FromCurrentGamesMenu = FromCurrentGamesMenu;
		heroSelectionController.SetDeckSelectionType(challengeType, null);
	}

	void OnInviteFriend(Dictionary<string, object> notificationData){
		CogWindowController.Instance.OpenWindow("Menus/Dialogs/AddFriendDialog", true, true);
	}
	
	void OnAcceptFriendRequest(Dictionary<string, object> notificationData){
		AcceptFriendRequest(_selectedFriend);
	}
	
	void OnDeclineFriendRequest(Dictionary<string, object> notificationData){
		DeclineFriendRequest(_selectedFriend);
	}
	
	void OnCancelFriendRequest(Dictionary<string, object> notificationData){
		CancelFriendRequest(_selectedFriend);
	}
	
	private FriendActionRequest CreateFriendActionRequest(EFriendRelationshipAction action, long friendUserId){
		FriendActionRequest request = new FriendActionRequest();
		request.action = (int)action;
		request.friendUserId = friendUserId;
		
		return request;
	}
	
	void OnChallengeFriend(Dictionary<string, object> notificationData){
		ShowChallengeTypeModal(_selectedFriend);
	}
	
	public void ShowChallengeTypeModal(Friend friend){
		CogGameManager.Instance.ChallengingUserId = GetFriendId(friend);
		_challengeTypeModal = CogWindowController.Instance.OpenWindow("Menus/Dialogs/ChallengeTypeDialog", true, true);
	}
	
	void OnNormalChallenge(Dictionary<string, object> notificationData){
		ChallengeFriend(_selectedFriend, CogHeroSelectionController.DeckSelectionType.Challenge);
	}
	
	void OnTimedChallenge(Dictionary<string, object> notificationData){
		ChallengeFriend(_selectedFriend, CogHeroSelectionController.DeckSelectionType.ChallengeTimed);
	}
	
	void OnViewFriend(Dictionary<string, object> notificationData){
		if(_loading){
			_showStatsOnLoad = true;
			_loadingLabel.gameObject.SetActive(true);
			_loadingLabel.gameObject.GetComponent<CogScaleTransformBehavior>().SetLocalPosition(new Vector3(200, 0, -5));
		}
		else {
			_showStatsOnLoad = false;
			_loadingLabel.gameObject.SetActive(false);
			_listContent.FindChild("FriendStats").gameObject.SetActive(true);
		}
		
		_listContent.FindChild("List").gameObject.SetActive(false);
		_listContent.FindChild("Header").gameObject.SetActive(false);
		_pagination.gameObject.SetActive(false);
	}
	
	void OnBackFromFriendsStats(Dictionary<string, object> notificationData){
		if(_backButton != null){
			_backButton.gameObject.SetActive(false);
		}

		Refresh();
	}
	
	void OnProfileRetrieved(Dictionary<string, object> notificationData){
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogProfileRetrieved", OnProfileRetrieved);
		_loadingLabel.gameObject.SetActive(false);
		
		bool success = (bool)notificationData["success"];
		if(success){
			if(_showStatsOnLoad){
				_listContent.FindChild("FriendStats").gameObject.SetActive(true);
			}
		}
		else {
			OnViewFriendBack(null);
		}
		
		_showStatsOnLoad = false;
		_loading = false;
	}
	
	void OnViewFriendBack(Dictionary<string, object> notificationData){
		_listContent.FindChild("List").gameObject.SetActive(true);
		_listContent.FindChild("Header").gameObject.SetActive(true);
		_listContent.FindChild("FriendStats").gameObject.SetActive(false);
		_listContent.FindChild("InviteButton").gameObject.SetActive(true);
		
		if(_backButton != null){
			_backButton.gameObject.SetActive(false);
		}
	}
	
	protected override void OnDestroy () {
		base.OnDestroy();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogFriendsListRetrieved", OnFriendsListReceived);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyFriendAdded", OnFriendRequestSent);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyFriendAction", OnFriendAction);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogProfileRetrieved", OnProfileRetrieved);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "InviteFriend", OnInviteFriend);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "FRIEND_SELECTED", OnFriendSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "AcceptFriendRequest", OnAcceptFriendRequest);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "DeclineFriendRequest", OnDeclineFriendRequest);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "CancelFriendRequest", OnCancelFriendRequest);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "RemoveFriend", OnRemoveFriend);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "ViewFriend", OnViewFriend);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "ViewFriendBack", OnViewFriendBack);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "ChallengeFriend", OnChallengeFriend);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "REGULAR_CHALLENGE", OnNormalChallenge);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "TIMED_CHALLENGE", OnTimedChallenge);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "BackFromFriendsStats", OnBackFromFriendsStats);
	}
	
	long GetFriendId(Friend friend){
		if(CogPlayerController.Instance.Player.UserId == friend.userIdSource){
			return friend.userIdTarget;
		}
		
		return friend.userIdSource;
	}
}
