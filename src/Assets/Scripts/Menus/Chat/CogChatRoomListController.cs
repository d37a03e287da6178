using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one button per chat room, stacked downward from the top of the scroll panel at
/// YOffsetPerRow spacing. _totalHeight is the stacked height and is copied into the panel's
/// ContentHeight whenever it changes.
/// </summary>
public class CogChatRoomListController : CogMonoBehaviour {

    public GameObject RoomButton;
    public float YOffsetPerRow = 100f;

    private float _totalHeight;
    private CogScrollPanel _scrollPanel;

    private List<CogChatRoomButtonController> _roomButtons = new List<CogChatRoomButtonController>();
    /// <summary>
    /// -1 means no room is selected.
    /// </summary>
    private long _selectedRoomId = -1;

    protected override void Awake() {
        base.Awake();
        _scrollPanel = GetComponent<CogScrollPanel>();
        // All four listeners use this as responder, so the single RemoveAll in OnDestroy drops
        // them together.
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogRoomListRetrieved", OnRoomListRetrieved);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogJoinedChatRoom", OnJoinedChatRoom);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogPartedChatRoom", OnPartedChatRoom);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedOut", OnUserLoggedOut);
    }

    protected override void Start() {
        // Builds from rooms the network controller already knows; lists that arrive later come
        // through cogRoomListRetrieved instead.
        PopulateRoomList();
        base.Start();
    }

    /// <summary>
    /// Take the chat network controller's list of rooms and add the to the gui.
    /// </summary>
    private void PopulateRoomList() {
        if(CogLobbyChatNetworkController.Instance == null) {
            return;
        }

        // Advertised rooms go first so that index 0, which is auto-selected below, is the first
        // advertised room.
        List<CogChatRoom> rooms = new List<CogChatRoom>();
        //We want to add advertised rooms first
        if(CogLobbyChatNetworkController.Instance.AdvertisedRooms != null) {
            rooms.AddRange(CogLobbyChatNetworkController.Instance.AdvertisedRooms);
        }

        if(CogLobbyChatNetworkController.Instance.UnadvertisedRooms != null) {
            rooms.AddRange(CogLobbyChatNetworkController.Instance.UnadvertisedRooms);
        }

        foreach(CogChatRoom room in rooms) {
            AddListItem(room);
        }

        //Select Lobby
        if(_selectedRoomId == -1 && _roomButtons.Count > 0) {
            _roomButtons[0].Select();
        }
    }

    //Destroy all the room list buttons and remove them from the list.
    private void ClearRoomList() {
        foreach(CogChatRoomButtonController button in _roomButtons) {
            Destroy(button.gameObject);
        }

        // AddListItem places each new button at -_totalHeight, so a stale height would leave an
        // empty gap above the first new button.
        _totalHeight = 0f;
        _scrollPanel.ContentHeight = 0f;
        _roomButtons.Clear();
    }

    private void OnUserLoggedOut(Dictionary<string, object> notificationData) {
        ClearRoomList();
        _selectedRoomId = -1;
    }

    /// <summary>
    /// The notification center responds with the response notification - cogRoomListRetrieved.  Gets the
    /// retrieved chat rooms and adds them to the gui.
    /// </summary>
    /// <param name="notificationData"></param>
    private void OnRoomListRetrieved(Dictionary<string, object> notificationData) {
        // A missing "rooms" key or a value of another type throws. New buttons are appended after
        // any that already exist.
        List<CogChatRoom> rooms = (List<CogChatRoom>)notificationData["rooms"];
        foreach(CogChatRoom room in rooms) {
            AddListItem(room);
        }

        //Select the first room in the list, which will be the lobby.
        if(_roomButtons.Count > 0) {
            _roomButtons[0].Select();
        }
    }

    /// <summary>
    /// Called when we retrieve the respond cogJoinedChatRoom.  Pulls the CogChatRoom, and sets whether
    /// it was a newly joined room or not.  If it is a newly joined room, there will be a room object that we need to
    /// add to the gui (advertised public rooms will already have a room button).
    /// </summary>
    /// <param name="notificationData"></param>
    private void OnJoinedChatRoom(Dictionary<string, object> notificationData) {
        CogChatRoom newRoom = (CogChatRoom)notificationData["room"];

        // Without a "newRoom" entry, nothing is added or selected.
        if(notificationData.ContainsKey("newRoom")) {
            bool isNewRoom = (bool)notificationData["newRoom"];

            bool advertised = false;
            if(notificationData.ContainsKey("advertised")) {
                advertised = (bool)notificationData["advertised"];
            }

            CogChatRoomButtonController buttonController = null;
            // Advertised rooms already have a button, so only a new unadvertised room gets one.
            // Otherwise the button is found by id, and if none matches, nothing is selected.
            if(isNewRoom && !advertised) {
                buttonController = AddListItem(newRoom);
            }
            else {
                foreach(CogChatRoomButtonController controller in _roomButtons) {
                    if(controller.Room.id == newRoom.id) {
                        buttonController = controller;
                        break;
                    }
                }
            }

            if(buttonController != null) {
                buttonController.Select();
            }
        }
    }

    /// <summary>
    /// Called when we retrieve the response cogPartedChatRoom.  Unadvertised rooms get their button removed,
    /// advertised rooms keep their button and are deselected if they were selected.
    /// </summary>
    /// <param name="notificationData"></param>
    private void OnPartedChatRoom(Dictionary<string, object> notificationData) {
        CogChatRoom room = (CogChatRoom)notificationData["room"];
        // Unlike OnJoinedChatRoom, "advertised" is required here; a missing key throws
        // KeyNotFoundException.
        bool advertised = (bool)notificationData["advertised"];

        CogChatRoomButtonController removeController = null;
        //Find the button that matches for this room.
        foreach(CogChatRoomButtonController controller in _roomButtons) {
            if(controller.Room.id == room.id) {
                removeController = controller;
                break;
            }
        }

        //Unadvertised rooms are removed from the list, then the scroll and item positions are refreshed.
        if(!advertised) {
            if(removeController != null) {
                // The index is read before removal so that only buttons at or below the vacated
                // slot are moved up.
                int index = _roomButtons.IndexOf(removeController);
                _roomButtons.Remove(removeController);
                Destroy(removeController.gameObject);
                // Removes one row, e.g. 5 rows at 100 gives 500, which becomes 400. ClampPosition
                // keeps the scroll offset within the shorter content.
                _totalHeight -= YOffsetPerRow;
                _scrollPanel.ContentHeight = _totalHeight;
                _scrollPanel.ClampPosition();

                RefreshItemPositions(index);
            }
        }
        else {
            if(room.id == _selectedRoomId) {
                _selectedRoomId = -1;
                removeController.Deselect();
            }
        }
    }

    private CogChatRoomButtonController AddListItem(CogChatRoom room) {
        GameObject newButton = Instantiate(RoomButton) as GameObject;
        CogScaleTransformBehavior ct = newButton.GetComponent<CogScaleTransformBehavior>();
        // Row n (0-based) sits at y = -n * YOffsetPerRow. With 100 per row, the third button lands
        // at -200 and the height becomes 300.
        ct.SetLocalPositionY(-1f * _totalHeight);
        _totalHeight += YOffsetPerRow;
        _scrollPanel.ContentHeight = _totalHeight;
        ct.SetParent(this.transform);
        CogChatRoomButtonController controller = newButton.GetComponent<CogChatRoomButtonController>();
        controller.Initialize(room, this);
        _roomButtons.Add(controller);

        return controller;
    }

    public void RefreshItemPositions(int index = 0) {
        for(int i = index; i < _roomButtons.Count; i++) {
            CogChatRoomButtonController b = _roomButtons[i];
            // This is the same layout rule AddListItem uses: row i at -i * YOffsetPerRow.
            b.GetComponent<CogScaleTransformBehavior>().SetLocalPositionY((i * YOffsetPerRow) * -1);
        }
    }

    /// <summary>
    /// Deselects the previously selected button before recording the new id. Send is disabled here
    /// and is enabled again by the GUI controller when cogJoinedChatRoom arrives.
    /// </summary>
    public void SelectingRoom(long roomId) {
        foreach(CogChatRoomButtonController controller in _roomButtons) {
            if(controller.Room.id == _selectedRoomId) {
                controller.Deselect();
            }
        }

        _selectedRoomId = roomId;

        if(CogLobbyChatGUIController.Instance != null) {
            CogLobbyChatGUIController.Instance.SelectedRoomId = roomId;
            CogLobbyChatGUIController.Instance.EnableSend(false);
        }
    }

    /// <summary>
    /// Returns the id of the first exact name match, or -1 when no button has that name.
    /// </summary>
    public long GetIdForRoom(string roomName) {
        foreach(CogChatRoomButtonController controller in _roomButtons) {
            if(controller.Room.name == roomName) {
                return controller.Room.id;
            }
        }

        return -1;
    }

    protected override void OnDestroy() {
        CogNotificationController.Instance.RemoveAll(this);
        base.OnDestroy();
    }

}
