/*
 * Runs the in-game chat panel. Awake finds the child widgets and hooks up the send button, and
 * Start subscribes to the submit-result and incoming-chat notifications. Local text goes to the
 * network and is held as the one pending message until the submit result arrives with a date, and
 * only then is it shown. Incoming messages for this game from the other user are buffered until
 * PopulateMessagesForGameState merges them with the saved history. After that they are shown at
 * once. AddChatMessage stacks rows downward and records the newest date, which later population
 * uses to drop messages already shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CogInGameChatController :CogMonoBehaviour
{
  private CogScrollPanel _scrollPanel;
  private CogInputBox _inputBox;
  private CogButton _sendButton;
  private List<CogSerializableChatMessage> _messages;
  private bool _initialPopulationComplete = false;
  private CogScaleTransformBehavior _chatList;
  /// <summary>
  /// Holds only one outgoing message; the send button stays disabled until a successful submit
  /// result adds it.
  /// </summary>
  private CogSerializableChatMessage _pendingMessage;
  private List<CogSerializableChatMessage> _pendingMessages = new List<CogSerializableChatMessage>();
  /// <summary>
  /// Starts at -1, so any message with a date of 0 or more passes the date filter in
  /// PopulateMessagesForGameState.
  /// </summary>
  private long _latestDate = -1;

  //GUI Info
  public float HeightOffset = 50.0f;
  /// <summary>
  /// Running height of all rows; each new row is placed at -TotalHeight, then the total grows.
  /// </summary>
  private float _totalHeight;
  private GameObject _notificationIcon;

  public List<CogSerializableChatMessage> Messages {get { return _messages; } }

  public float TotalHeight
  {
    get 
    {
      return _totalHeight;
    }
  }
	
  protected override void Awake ()
  {
    base.Awake();
    // These child paths must exist; FindChild returns null for a missing child and the chained
    // call then throws.
    _scrollPanel = CogTransform.FindChild("ChatList").GetComponent<CogScrollPanel>();
    _inputBox = CogTransform.FindChild("TextEntryBox").FindChild("TextBox").GetComponent<CogInputBox>();
    _sendButton = CogTransform.FindChild("TextEntryBox").FindChild("SendButton").GetComponent<CogButton>();
    _sendButton.ButtonPressedEvent += OnSendMessage;
    _chatList = CogTransform.FindChild("ChatList").GetComponent<CogScaleTransformBehavior>();
    _messages = new List<CogSerializableChatMessage>();
    // The icon sits under the parent's UpperTabs, outside this panel, and starts hidden.
    _notificationIcon = CogTransform.parent.FindChild("UpperTabs").FindChild("NotificationIcon").gameObject;
    _notificationIcon.SetActive(false);
  }
	
  protected override void Start ()
  {
    base.Start();
    CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogChatSubmitted", OnChatSubmitted);
    CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNotificationChatReceieved", OnChatNotification);
  }

  protected void OnGUI() 
  {
    if (Event.current.isKey &&
    Event.current.keyCode == KeyCode.Return &&
    gameObject.activeSelf)
    {
      // Return uses the same path as the button; OnSendMessage ignores empty or whitespace-only
      // text, and the source argument is not read.
      OnSendMessage(null);
    }
  }

  protected override void OnEnable()
  {
    base.OnEnable();
    // Opening the panel clears the new-chat indicator.
    ShowNotificationIcon(false);
  }

  private void OnAssaultStarted(Dictionary<string, object> notificationData)
  {
    if (CogGamePhaseController.Instance.IsLocalPlayersTurn())
      _sendButton.SetEnabled(true);
  }

  private void OnTurnEnded(Dictionary<string, object> notificationData)
  {
    _sendButton.SetEnabled(false);
  }
	
  private void OnChatNotification(Dictionary<string, object> notificationData)
  {
    // Expects a List of ChatNotification under the "chat" key; a missing key or another type
    // throws.
    List<CogNetwork.GameService.ChatNotification> messages = (List<CogNetwork.GameService.ChatNotification>)notificationData["chat"];
    foreach(CogNetwork.GameService.ChatNotification message in messages)
    {
      // Filter messages for this specific game and don't duplicate the local player's own chat
      if (message.gameId == null || 
          message.gameId != CogGameManager.Instance.GameId || 
          message.fromUserId == CogCombatController.Instance.LocalPlayer.UserId)
        continue;

      CogSerializableChatMessage chatMessage = new CogSerializableChatMessage();
      chatMessage.message = message.message;
      chatMessage.userId = message.fromUserId;
      chatMessage.date = message.date;

      if (!_initialPopulationComplete)
      {
        _pendingMessages.Add(chatMessage);
      }
      else
      {
        AddChatMessage(chatMessage);
        // The icon turns on only while the panel is inactive in the hierarchy, and turns off
        // otherwise.
        ShowNotificationIcon(!gameObject.activeInHierarchy);
      }
    }

  }
	
  private void OnSendMessage(CogButton source)
  {
    string inputText =_inputBox.text;

    int playerNumber = (CogCombatController.Instance.LocalPlayer != null) ? CogCombatController.Instance.LocalPlayer.number : CogGamePhaseController.Instance.activePlayer.number;
    string playerString = (CogCombatController.Instance.LocalPlayer != null) ? CogCombatController.Instance.LocalPlayer.Username : "Player " + playerNumber;
    // Sending needs a local player and text with some non-space character, so "   " sends nothing.
    if (CogCombatController.Instance.LocalPlayer != null &&
      inputText != null &&
      inputText.Trim().Length > 0)
    {      
      _pendingMessage = new CogSerializableChatMessage();
      _pendingMessage.message = inputText;
      _pendingMessage.userId = CogCombatController.Instance.LocalPlayer.UserId;

      CogNetwork.GameService.SubmitChatRequest submitChatRequest = new CogNetwork.GameService.SubmitChatRequest();
      submitChatRequest.message = inputText;
      submitChatRequest.gameId = CogGameManager.Instance.GameId;
      CogNetwork.CogNetworkController.Instance.Send(submitChatRequest);

      _sendButton.SetEnabled(false);
      _inputBox.text = string.Empty;
    }
  }

  private void OnChatSubmitted(Dictionary<string, object> notificationData)
  {
    // A success with no pending message does nothing; a failure shows the error text from the
    // notification.
    bool success = (bool)notificationData["success"];
    if (success && _pendingMessage != null)
    {
      // The server's date is stamped on the message before it is added, so _latestDate stays in
      // step with the server's dates.
      long date = (long)notificationData["date"];
      _pendingMessage.date = date;
      AddChatMessage(_pendingMessage);
      _pendingMessage = null;

      _sendButton.SetEnabled(true);
    }
    else if (!success)
    {
      string error = (string)notificationData["error"];
      CogWindowController.Instance.DisplayOKDialog("Error", error);
    }
  }

  public void AddChatMessage(CogSerializableChatMessage message)
  {
    // Get player controller
    CogCombatPlayerController controller = (CogCombatController.Instance.playerOne.UserId == message.userId) ? 
                                            CogCombatController.Instance.playerOne : 
                                            CogCombatController.Instance.playerTwo;

    // Create Container
    GameObject chatContainer = Instantiate(Resources.Load("Gui/ChatListPlayer1")) as GameObject;

    // Create message
    CogTextGroupingBehavior messageTextGroup = chatContainer.transform.FindChild("ChatEntry").FindChild("Comment").GetComponent<CogTextGroupingBehavior>();
    messageTextGroup.InitWithString(message.message);

    // Name
    chatContainer.transform.FindChild("ChatEntry").FindChild("NameLabel").GetComponent<CogTextMesh>().SetPreParsedText(controller.Username);

    // Remove Separator Line if first
    if (_messages.Count == 0)
    {
      // Only the very first row hides its divider line.
      chatContainer.transform.FindChild("ChatEntry").FindChild("TurndividerLine").gameObject.SetActive(false);
    }

    // augment local position to add to the bottom
    chatContainer.GetComponent<CogScaleTransformBehavior>().AddToLocalPosition(new Vector3(0, -1.0f * TotalHeight, 0));
    _totalHeight += HeightOffset + messageTextGroup.TotalHeight;
    _scrollPanel.ContentHeight = _totalHeight;
    chatContainer.GetComponent<CogScaleTransformBehavior>().SetParent(_chatList.transform);
    // Every line mask under the panel is re-initialized on each add so the new row is masked too.
    foreach(CogBattleLogLineMask xMask in GetComponentsInChildren<CogBattleLogLineMask>())
    {
      xMask.InitializeLineMask();
    }

    if (message.date > _latestDate)
    {
      _latestDate = message.date;
    }
    _messages.Add(message);
    _scrollPanel.ScrollToBottom();
  }

  public void PopulateMessagesForGameState(List<CogSerializableChatMessage> messages)
  {
    bool showChatIcon = (_pendingMessages.Count > 0);

    // A copy is used so that adding the buffered messages does not change the caller's list.
    List<CogSerializableChatMessage> messagesToAdd = new List<CogSerializableChatMessage>(messages);
    if (!_initialPopulationComplete)
      messagesToAdd.AddRange(_pendingMessages);

    foreach(CogSerializableChatMessage message in messagesToAdd)
    {
      // Filter any duplicates
      if (!string.IsNullOrEmpty(message.message) && 
        message.date > _latestDate)
      {
        AddChatMessage(message);
        
        if(!showChatIcon)
        {
          // The icon is raised for a message from the other user on the current or previous turn;
          // this reads LocalPlayer, which must not be null.
          showChatIcon = ((message.gameTurn == (CogGamePhaseController.Instance.Turn - 1) ||
                          message.gameTurn == CogGamePhaseController.Instance.Turn) &&
                          (message.userId != CogCombatController.Instance.LocalPlayer.UserId));
        }
      }
    }

    // From here on, incoming notifications call AddChatMessage directly instead of buffering.
    _initialPopulationComplete = true;
    if (showChatIcon)
      ShowNotificationIcon(true);
  }

  public void EnableScroll(bool enable)
  {
    enable = true;
    _scrollPanel.EnableScroll = enable;
  }

  public void UpdateMasking()
  {
    foreach(CogBattleLogLineMask xMask in GetComponentsInChildren<CogBattleLogLineMask>())
    {
      xMask.InitializeLineMask();
    }
  }

  private void ShowNotificationIcon(bool show)
  {
    // When there is no combat GUI instance, neither the GUI icon nor the tab icon changes.
    if (CogCombatGuiController.Instance != null)// was not mapmode
    {
      CogCombatGuiController.Instance.ShowNewChatIcon(show);
      _notificationIcon.SetActive(show);
    }
  }

  protected override void OnDestroy()
  {
    // Listeners are removed before the base teardown, so notifications no longer reach this
    // destroyed panel.
    CogNotificationController.Instance.RemoveAll(this);
    base.OnDestroy();
  }
}
