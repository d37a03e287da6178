/*
 * Drives the lobby chat panel as a singleton: it listens for notifications about joining and
 * leaving rooms, incoming messages, errors and logout, and draws each message as a prefab stacked
 * downward inside a scroll panel. The selected room id, the list of drawn message objects and the
 * running content height are shared by every handler, so any rebuild must reset all three
 * together. Typed input is sent as a room message or parsed as a slash command. Awake must run
 * first to find the child nodes and register listeners, and Start then wires the send button and
 * the room list. The room list controller writes SelectedRoomId through Instance when a room
 * button is picked.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogLobbyChatGUIController : CogMonoBehaviour {

    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy, so Instance is null before the panel wakes and
    /// after it is destroyed.
    /// </summary>
    private static CogLobbyChatGUIController _instance;

    public float HeightOffset = 100f;
    public float OpenDuration = 0.2f;
    /// <summary>
    /// Y of PositionNode captured in Awake; Close tweens back to it, while Open tweens to
    /// _finalLocalY.
    /// </summary>
    private float _initialLocalY;
    private float _finalLocalY = 100f;

    private bool open;
    private bool _hideButtonWhenClosed;

    /// <summary>
    /// Drawn message objects, oldest first; AddChatMessage keeps at most 200 of them.
    /// </summary>
    private List<GameObject> _messages = new List<GameObject>();
    private CogChatRoomListController _roomListController;

    private CogButton _chatTab;
    private CogButton _sendButton;
    private CogInputBox _inputBox;
    private CogScrollPanel _messagesContainer;

    private CogScaleTransformBehavior _positionNode;

    /// <summary>
    /// Sum of every drawn message's HeightOffset plus text height; the next message is placed at
    /// its negative.
    /// </summary>
    private float _messagesHeight;
    private string _messageObjPath = "Menus/Chat/LobbyChatMessage";
    private string _selfObjPath = "Menus/Chat/LobbyChatMessageSelf";
    private string _directObjPath = "Menus/Chat/LobbyChatMessageDirect";
    private string _errorObjPath = "Menus/Chat/LobbyChatMessageError";
    private string _systemObjPath = "Menus/Chat/LobbyChatMessageSystem";

    /// <summary>
    /// -1 means no room is selected; sending then shows a noRoom error instead of going to the
    /// network.
    /// </summary>
    private long _selectedRoomId = -1L;

    public float NameLabelWidth = 140f;

    public bool TabShowing = true;

    #region Properties

    public static CogLobbyChatGUIController Instance {
        get { return _instance; }
    }

    public bool HideButtonWhenClosed {
        get { return _hideButtonWhenClosed; }
        set {
            _hideButtonWhenClosed = value;
            // Takes effect at once on the chat button; Close also reads this flag when it hides
            // the panel.
            CogTransform.FindChild("PositionNode").FindChild("ChatButton").gameObject.SetActive(!_hideButtonWhenClosed);
        }
    }

    public long SelectedRoomId {
        get { return _selectedRoomId; }
        set { _selectedRoomId = value; }
    }

    #endregion

    protected override void Awake() {
        base.Awake();
        // Set before the child lookups so other components can reach Instance as soon as this
        // Awake has run.
        _instance = this;

        _positionNode = CogTransform.FindChild("PositionNode").GetComponent<CogScaleTransformBehavior>();
        _initialLocalY = _positionNode.GetLocalPosition().y;
        _chatTab = CogTransform.FindChild("PositionNode").FindChild("ChatButton").GetComponent<CogButton>();
        _chatTab.ButtonPressedEvent += OnOpenClose;
        _sendButton = CogTransform.FindChild("PositionNode").FindChild("ChatWindowContent").FindChild("CommentEntry").FindChild("SendButton").FindChild("SendButton").GetComponent<CogButton>();
        _inputBox = CogTransform.FindChild("PositionNode").FindChild("ChatWindowContent").FindChild("CommentEntry").FindChild("CommentEntryWindow").GetComponent<CogInputBox>();
        _messagesContainer = CogTransform.FindChild("PositionNode").FindChild("ChatWindowContent").FindChild("ChatMessages").GetComponent<CogScrollPanel>();

        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogJoinedChatRoom", OnJoinedChatRoom);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogReceivedChatMessage", OnReceivedChat);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogReceivedDirectMessage", OnReceivedChat);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedIn", OnUserLoggedIn);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedOut", OnUserLoggedOut);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogPartedChatRoom", OnPartedChatRoom);

        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogChatError", OnChatError);
    }

    protected override void Start() {
        // ParseCommand needs this for /leave with a room name, so commands must not run before
        // Start.
        _roomListController = CogTransform.FindChild("PositionNode").FindChild("ChatRooms").FindChild("ChatRoomButtons").GetComponent<CogChatRoomListController>();
        _sendButton.ButtonPressedEvent += OnSendMessage;
        base.Start();
    }

    protected void OnGUI() {
        // Pressing Return submits the input box; OnSendMessage accepts a null source and ignores
        // empty text.
        if(Event.current.isKey && Event.current.keyCode == KeyCode.Return) {
            OnSendMessage(null);
        }
    }

    private void OnChatError(Dictionary<string, object> notificationData) {
        // Both keys must be present with these types or the casts throw. The shown text comes from
        // localization by code only, so code 101 gives chat.error.invalidRoom, and 102, 107 or any
        // unlisted code gives chat.error.general.
        int code = (int)notificationData["code"];
        string message = (string)notificationData["message"];

        switch(code) {
            case 100:
                AddErrorMessage(CreateMessageString("chat.error.invalidUser"));
                break;
            case 101:
                AddErrorMessage(CreateMessageString("chat.error.invalidRoom"));
                break;
            case 103:
                AddErrorMessage(CreateMessageString("chat.error.notInRoom"));
                break;
            case 104:
                AddErrorMessage(CreateMessageString("chat.error.invalidMessage"));
                break;
            case 105:
                AddErrorMessage(CreateMessageString("chat.error.noAuth"));
                break;
            case 106:
                AddErrorMessage(CreateMessageString("chat.error.unknownCommand"));
                break;
            case 108:
                AddErrorMessage(CreateMessageString("chat.error.invalidToken"));
                break;
            case 109:
                AddErrorMessage(CreateMessageString("chat.error.invalidRoomName"));
                break;
            default:
                AddErrorMessage(CreateMessageString("chat.error.general"));
                break;
        }
    }

    private void AddErrorMessage(string message) {
        // Type 5 makes AddChatMessage choose the error prefab, and tagging it with the current
        // room keeps it in that room's view.
        CogChatMessage msg = CreateMessage(message, 5, _selectedRoomId);
        AddChatMessage(msg);
    }

    private string CreateMessageString(string key, string toReplace = null, string replacement = null) {
        string message = Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Menus, key);

        // Replacement happens only when both strings are non-empty, as with "{ROOM}" and the room
        // name in the joined notice.
        if(!string.IsNullOrEmpty(toReplace) && !string.IsNullOrEmpty(replacement)) {
            message = message.Replace(toReplace, replacement);
        }

        return message;
    }

    private CogChatMessage CreateMessage(string message, int type, long roomId) {
        CogChatMessage msg = new CogChatMessage();
        msg.roomId = roomId;
        msg.message = message;
        msg.type = type;
        // A null user means no name label is drawn and the self-message check is never reached for
        // these types.
        msg.user = null;

        return msg;
    }

    private void OnJoinedChatRoom(Dictionary<string, object> notificationData) {
        CogChatRoom room = (CogChatRoom)notificationData["room"];
        bool isNewRoom = (bool)notificationData["newRoom"];
        // The room becomes selected before the window is rebuilt, so messages that arrive
        // afterwards are filtered against it.
        _selectedRoomId = room.id;

        DestroyCurrentText();
        EnableSend(true);

        if(isNewRoom) {
            string message = CreateMessageString("chat.system.joined", "{ROOM}", room.name);
            CogChatMessage joinedMsg = CreateMessage(message, 4, _selectedRoomId);
            // The joined notice goes to the network controller rather than being drawn here
            // directly.
            CogLobbyChatNetworkController.Instance.AddMessageToRoom(joinedMsg);
        }

        List<CogChatMessage> messages = new List<CogChatMessage>();
        // Room history and all direct messages are merged, then ordered by CogChatMessage's own
        // comparison.
        messages.AddRange(CogLobbyChatNetworkController.Instance.JoinedRooms[_selectedRoomId]);
        messages.AddRange(CogLobbyChatNetworkController.Instance.DirectMessages);
        messages.Sort();

        // Only the newest 200 are kept: with 250 after sorting, the first 50 are dropped.
        if(messages.Count > 200) {
            messages.RemoveRange(0, messages.Count - 200);
        }

        foreach(CogChatMessage msg in messages) {
            // false stops replayed history from lighting the combat GUI's activity and direct-chat
            // icons.
            AddChatMessage(msg, false);
        }

        if(messages.Count > 0) {
            _messagesContainer.ScrollToBottom();
            // Calls UpdateVisibility on every component under the container that defines it.
            _messagesContainer.BroadcastMessage("UpdateVisibility");
        }
    }

    private void OnPartedChatRoom(Dictionary<string, object> notificationData) {
        CogChatRoom room = (CogChatRoom)notificationData["room"];

        // Leaving a room that is not shown leaves the window alone. Direct messages belong to no
        // room, so they are redrawn after the clear.
        if(_selectedRoomId == room.id) {
            DestroyCurrentText();
            _selectedRoomId = -1;

            //We add our direct messages back to the window.
            foreach(CogChatMessage msg in CogLobbyChatNetworkController.Instance.DirectMessages) {
                AddChatMessage(msg, false);
            }
        }
    }

    public void EnableSend(bool enable) {
        _sendButton.SetEnabled(enable, false);
    }

    private void OnUserLoggedIn(Dictionary<string, object> notificationData) {
    }

    private void OnUserLoggedOut(Dictionary<string, object> notificationData) {
        DestroyCurrentText();
        _selectedRoomId = -1;
    }

    /// <summary>
    /// Event that is fired every time a message is recieved.  If it's a direct message, we will print it to the current
    /// chat window.  Otherwise, we will only print it if the message room id matches
    /// the currenty selected room id.
    /// </summary>
    /// <param name="notificationData"></param>
    private void OnReceivedChat(Dictionary<string, object> notificationData) {
        CogChatMessage message = (CogChatMessage)notificationData["message"];

        // Direct messages (type 3) show whatever room is selected; all others need a matching room
        // id.
        if(message.type == 3 || message.roomId == _selectedRoomId) {
            AddChatMessage(message);
        }
    }

    private void AddChatMessage(CogChatMessage message, bool isNewMessage = true) {
        // The prefab is chosen by type first (3 direct, 5 error, 4 system), then by whether the
        // sender is the local user; plain is the fallback.
        string objPath = _messageObjPath;
        if(message.type == 3) {
            objPath = _directObjPath;
            if(isNewMessage && CogCombatGuiController.Instance != null) {
                CogCombatGuiController.Instance.ShowNewDirectChatIcon(true);
            }
        }
        else if(message.type == 5) {
            objPath = _errorObjPath;
        }
        else if(message.type == 4) {
            objPath = _systemObjPath;
        }
        else if(message.user.id == CogLobbyChatNetworkController.Instance.MyUser.id) {
            objPath = _selfObjPath;
        }

        // Activity indicators are raised only for live messages, not for rebuilt history.
        if(isNewMessage && CogCombatGuiController.Instance != null) {
            CogCombatGuiController.Instance.ShowLobbyChatActivity(true);
        }

        // The prefab is loaded by path from a Resources folder each time.
        GameObject newTextObject = Instantiate(Resources.Load(objPath)) as GameObject;

        if(message.user != null) {
            CogTextMesh nameMesh = newTextObject.transform.FindChild("NameLabel").GetComponent<CogTextMesh>();
            CogUtil.SetShortenedStringOnMesh(nameMesh, message.user.name + ":", NameLabelWidth, ":");
        }

        CogTextGroupingBehavior commentGroup = newTextObject.transform.FindChild("Comment").GetComponent<CogTextGroupingBehavior>();
        commentGroup.InitWithString(message.message);

        // Each message sits at minus the current height, and the height then grows by HeightOffset
        // plus the text height. With HeightOffset 100 and a first comment 40 high, the first is at
        // y 0, the total becomes 140, and the second is at y -140.
        newTextObject.GetComponent<CogScaleTransformBehavior>().SetLocalPositionY(-1f * _messagesHeight);
        _messagesHeight += HeightOffset + commentGroup.TotalHeight;
        // Read before ContentHeight changes, so auto-scroll only happens when the view was already
        // at the old bottom.
        float lastMaxY = _messagesContainer.MaxPositionY;
        _messagesContainer.ContentHeight = _messagesHeight;
        newTextObject.GetComponent<CogScaleTransformBehavior>().SetParent(_messagesContainer.transform);

        newTextObject.BroadcastMessage("InitializeLineMask");

        if(_messagesContainer.CurrentPosition == lastMaxY) {
            _messagesContainer.ScrollToBottom();
        }

        _messages.Add(newTextObject);

        // The 201st message removes the oldest one and restacks the rest.
        if(_messages.Count > 200) {
            RemoveOldestMessage();
        }
    }

    public void RemoveOldestMessage() {
        CogTextGroupingBehavior commentGroup = _messages[0].transform.FindChild("Comment").GetComponent<CogTextGroupingBehavior>();
        float offset = commentGroup.TotalHeight + HeightOffset;

        bool atTop = _messagesContainer.IsAtTop();
        bool atBottom = _messagesContainer.IsAtBottom();

        Destroy(_messages[0]);
        _messages.RemoveAt(0);

        RepositionMessages();
    }

    public void RepositionMessages() {
        // Captured before the heights are reset, since resetting ContentHeight changes the maximum
        // position.
        bool atBottom = _messagesContainer.CurrentPosition == _messagesContainer.MaxPositionY;

        _messagesHeight = 0f;
        _messagesContainer.ContentHeight = 0f;

        // Repeats AddChatMessage's stacking from zero, so the remaining messages close the gap
        // left by the removed one.
        foreach(GameObject tO in _messages) {
            CogTextGroupingBehavior commentGroup = tO.transform.FindChild("Comment").GetComponent<CogTextGroupingBehavior>();
            tO.GetComponent<CogScaleTransformBehavior>().SetLocalPositionY(-1f * _messagesHeight);
            _messagesHeight += HeightOffset + commentGroup.TotalHeight;

            _messagesContainer.ContentHeight = _messagesHeight;
        }

        if(atBottom) {
            _messagesContainer.ScrollToBottom();
        }
    }

    private void DestroyCurrentText() {
        foreach(GameObject text in _messages) {
            Destroy(text);
        }

        _messages.Clear();
        _messagesHeight = 0f;
        _messagesContainer.ContentHeight = 0f;
        // Scroll goes back to the top because the content is now empty.
        _messagesContainer.SetToTop();
    }

    private void OnSendMessage(CogButton source) {
        // Whitespace-only input is ignored and left in the box.
        if(!string.IsNullOrEmpty(_inputBox.text) && _inputBox.text.Trim().Length > 0) {
            if(_inputBox.text[0] == '/') {
                ParseCommand(_inputBox.text);
            }
            else {
                // Any room id of 0 or more is sent over the network; only -1 produces the local
                // error.
                if(_selectedRoomId > -1) {
                    CogLobbyChatNetworkController.Instance.SendChatMessage(_selectedRoomId, _inputBox.text, 1);
                }
                else if(_selectedRoomId == -1) {
                    string message = CreateMessageString("chat.error.noRoom");
                    AddErrorMessage(message);
                }
            }
            // The box is cleared after a command, a sent message or the noRoom error alike.
            _inputBox.text = string.Empty;
        }
    }

    private void ParseCommand(string command) {
        // Splitting is on single spaces and the command is matched case-insensitively: "/JOIN Main
        // Hall" becomes ["/JOIN","Main","Hall"], and the room name is "Main Hall".
        string[] split = command.Split(' ');
        switch(split[0].ToLower()) {
            case "/join":
            case "/j":
                // With only "/join", the Join takes zero elements and yields an empty string, so
                // it is safe to build before the length check.
                string roomName = string.Join(" ", split, 1, split.Length - 1);
                if(split.Length < 2 || roomName.Trim().Length == 0) {
                    return;
                }
                CogLobbyChatNetworkController.Instance.SendJoinMessage(roomName);
                break;

            case "/direct":
            case "/d":
                // "/d bob hi there" sends "hi there" to bob; with fewer than three tokens nothing
                // is sent and no error is shown.
                if(split.Length >= 3) {
                    string recevingUser = split[1];
                    string message = string.Join(" ", split, 2, split.Length - 2);

                    if(string.IsNullOrEmpty(recevingUser) || recevingUser.Trim().Length == 0) {
                        return;
                    }

                    if(string.IsNullOrEmpty(message) || message.Trim().Length == 0) {
                        return;
                    }

                    CogLobbyChatNetworkController.Instance.SendDirectChatMessage(null, recevingUser, message);
                }
                break;

            case "/leave":
            case "/l":
            case "/part":
            case "/p":
                // With no argument the selected room is parted, even when it is -1; a name not in
                // the room list also gives -1.
                if(split.Length < 2) {
                    CogLobbyChatNetworkController.Instance.SendPartMessage(_selectedRoomId);
                }
                else {
                    string room = string.Join(" ", split, 1, split.Length - 1);
                    long roomId = _roomListController.GetIdForRoom(room);
                    CogLobbyChatNetworkController.Instance.SendPartMessage(roomId);
                }

                break;

            default:
                AddErrorMessage(CreateMessageString("chat.error.unknownCommand"));
                break;
        }
    }

    public void PopulateDirectMessage(CogChatUser user) {
        // The "/d name" prefix is stripped before being added again, so picking the same user
        // twice turns "/d bob hi" into "/d bob hi" and not a doubled prefix.
        string text = _inputBox.text.Trim();
        string command = "/d " + user.name;

        text = text.Replace(command, string.Empty);
        _inputBox.text = command + " " + text;
    }

    public void Open() {
        open = true;

        CogTransform.FindChild("PositionNode").FindChild("ChatButton").gameObject.SetActive(true);
        // The tween starts from the current Y, so opening during a close animation continues from
        // wherever the panel is.
        StartCoroutine(CogUtil.TweenFloat(SetLocalY, _positionNode.localPosition.y, _finalLocalY, OpenDuration, 0f));
    }

    public void Close() {
        open = false;

        CogTransform.FindChild("PositionNode").FindChild("ChatButton").gameObject.SetActive(!HideButtonWhenClosed);
        StartCoroutine(CogUtil.TweenFloat(SetLocalY, _positionNode.localPosition.y, _initialLocalY, OpenDuration, 0f));
        // Only closing sends a notification; Open sends none.
        CogNotificationController.Instance.SendNotification("cogLobbyChatClosed");
    }

    private void OnOpenClose(CogButton source) {
        // The flag is flipped first and then selects the direction; Open and Close set it again
        // themselves.
        open = !open;
        if(open) {
            Open();
        }
        else {
            Close();
        }
    }

    public void SetLocalY(float y) {
        _positionNode.SetLocalPositionY(y);
    }

    public void HideTab() {
        // This moves the whole panel by its GUI position, apart from the open and close tween on
        // PositionNode; TabShowing records which state it is in.
        scaleBehavior.SetGuiPositionY(-.5f);
        TabShowing = false;
    }

    public void ShowTab() {
        scaleBehavior.SetGuiPositionY(0f);
        TabShowing = true;
    }

    protected override void OnDestroy() {
        // Unregistering and clearing Instance stop notifications and other callers from reaching a
        // destroyed panel.
        CogNotificationController.Instance.RemoveAll(this);
        _instance = null;

        base.OnDestroy();
    }
}
