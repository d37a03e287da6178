/*
 * Shows the users of the current chat room as buttons kept in CompareTo order, driven by chat
 * notifications. Joining a room clears and rebuilds the list and records the room id. Join and
 * part notifications for that id insert or remove a single button, while parting the room or
 * logging out clears the list. Rows run downward from 0, YOffsetPerRow apart, and _totalHeight
 * feeds the scroll panel's content height.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogChatPlayerListController : CogMonoBehaviour 
{
	private List<CogChatPlayerButtonController> _playerButtons = new List<CogChatPlayerButtonController>();
	public GameObject PlayerButton;
	public float YOffsetPerRow = 70f;
	
	
	/// <summary>
	/// -1 means no room. It is set on join and reset on logout; parting a room clears the list but
	/// keeps the id.
	/// </summary>
	private long _currentRoomId = -1;
	/// <summary>
	/// Grows by one row per added button and shrinks by one row per removal.
	/// </summary>
	private float _totalHeight;
	
	private CogScrollPanel _scrollPanel;
	
	protected override void Awake ()
	{
		base.Awake ();
		_scrollPanel = GetComponent<CogScrollPanel>();
		// Registered in Awake so notifications sent before Start are caught; RemoveAll in
		// OnDestroy drops every one of them.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogJoinedChatRoom",  OnJoinedChatRoom);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogPartedChatRoom",  OnPartedChatRoom);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserJoinedRoom",  OnUserJoinedRoom);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserPartedRoom",  OnUserPartedRoom);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedOut",  OnUserLoggedOut);
	}

	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
	}
	
	private void OnUserLoggedOut(Dictionary<string, object> notificationData)
	{
		ClearList();
		_currentRoomId = -1;
	}
	
	private void OnJoinedChatRoom(Dictionary<string, object> notificationData)
	{
		ClearList();
		// Each user is inserted in sorted position, so the order of the incoming list does not
		// matter.
		List<CogChatUser> users = (List<CogChatUser>)notificationData["users"];
		foreach(CogChatUser user in users)
		{
			AddListItem(user);
		}
		CogChatRoom room = (CogChatRoom)notificationData["room"];
		_currentRoomId = room.id;
	}
	
	private void OnPartedChatRoom(Dictionary<string,object> notificationData)
	{
		CogChatRoom room = (CogChatRoom)notificationData["room"];
		if (room.id == _currentRoomId)
		{
			ClearList();
		}
	}
	
	private void OnUserJoinedRoom(Dictionary<string,object> notificationData)
	{
		long roomId = (long)notificationData["roomId"];
		if ( roomId == _currentRoomId)
		{
			//add to the list
			CogChatUser user = (CogChatUser)notificationData["user"];
			AddListItem(user);
		}
	}
	
	/// <summary>
	/// Removes the first button whose user id matches. It then shrinks the content height and
	/// clamps the scroll so it is not past the shorter content, and shifts the later rows up.
	/// Example: removing index 2 of 5 with 70-unit rows moves the old rows 3 and 4 to -140 and
	/// -210.
	/// </summary>
	private void OnUserPartedRoom(Dictionary<string,object> notificationData)
	{
		long roomId = (long)notificationData["roomId"];
		CogChatUser user = (CogChatUser)notificationData["user"];
		if (roomId == _currentRoomId)
		{
			//remove from the list
			CogChatPlayerButtonController partingUserController = null;
			
			foreach(CogChatPlayerButtonController button in _playerButtons)
			{
				if (button.User.id == user.id)
				{
					partingUserController = button;
					break;
				}
			}
			
			if (partingUserController != null)
			{
				int n = _playerButtons.IndexOf(partingUserController);
				_playerButtons.Remove(partingUserController);
				Destroy(partingUserController.gameObject);
				_totalHeight -= YOffsetPerRow;
				_scrollPanel.ContentHeight = _totalHeight;
				_scrollPanel.ClampPosition();
				
				RepositionEntriesFromIndex(n);
			}
		}
	}
	
	public void UpdateItemPositions()
	{
		_totalHeight = 0f;
		foreach(CogChatPlayerButtonController player in _playerButtons)
		{
			player.GetComponent<CogScaleTransformBehavior>().SetLocalPositionY(_totalHeight);
			_totalHeight -= YOffsetPerRow;
		}
	}
	
	private void ClearList()
	{
		foreach(CogChatPlayerButtonController player in _playerButtons)
		{
			Destroy(player.gameObject);
		}
		
		_playerButtons.Clear();
		_totalHeight = 0f;
		_scrollPanel.ContentHeight = 0;
	}
	
	/// <summary>
	/// Initialize must run before insertion, because CompareTo reads User. Only rows from the
	/// insertion point down are repositioned.
	/// </summary>
	private void AddListItem(CogChatUser user)
	{
		GameObject playerChild = (GameObject)GameObject.Instantiate(PlayerButton);
		CogScaleTransformBehavior scaler = playerChild.GetComponent<CogScaleTransformBehavior>();
		scaler.SetParent(this.transform);
		
		CogChatPlayerButtonController playerController = playerChild.GetComponent<CogChatPlayerButtonController>();
		playerController.Initialize(user);
		
		int n = InsertSortedPlayer(playerController);
		RepositionEntriesFromIndex(n);
		
		
		_totalHeight += YOffsetPerRow;
		_scrollPanel.ContentHeight = _totalHeight;
	}
	
	/// <summary>
	/// A linear scan stops at the first existing button that the new one sorts before. Equal
	/// buttons therefore go after existing ones, which keeps arrival order among ties.
	/// </summary>
	private int InsertSortedPlayer(CogChatPlayerButtonController button)
	{
		int index = 0;
		foreach(CogChatPlayerButtonController player in _playerButtons)
		{
			if (button.CompareTo(player) == -1)
			{
				break;
			}
			index++;
		}
		_playerButtons.Insert(index,button);
		return index;
	}
	
	/// <summary>
	/// Row i goes to y = -i * YOffsetPerRow; index 3 with 70 gives -210.
	/// </summary>
	private void RepositionEntriesFromIndex(int index)
	{
		for (int i=index; i < _playerButtons.Count; i++)
		{
			CogChatPlayerButtonController button = _playerButtons[i];
			button.transform.GetComponent<CogScaleTransformBehavior>().SetLocalPositionY(i * YOffsetPerRow * -1f);
		}
	}
	
	/// <summary>
	/// Listeners are removed before the base teardown.
	/// </summary>
	protected override void OnDestroy ()
	{
		CogNotificationController.Instance.RemoveAll(this);
		base.OnDestroy ();
	}
}
