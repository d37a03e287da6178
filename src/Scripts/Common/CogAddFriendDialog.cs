/*
 * Sends a friend request for a typed username and reports the result. Awake wires the OK button
 * and subscribes to the friend-added notification. OnActionPressed sends the request only for a
 * valid username. OnFriendRequestSent closes the dialog on success, or shows the server error with
 * the username filled in. OnDestroy removes the subscription.
 */
using UnityEngine;
using System.Collections.Generic;
using CogNetwork;
using CogNetwork.AccountService;
using CogNetwork.Shared;

public class CogAddFriendDialog : CogDialog
{
    private CogInputBox _usernameInput;

    protected override void Awake()
    {
        base.Awake();
        CogButton closeButton = (CogButton)CogTransform.FindChild("DialogBox").FindChild("OKButton").GetComponent<CogButton>();
        _usernameInput = (CogInputBox)CogTransform.FindChild("DialogBox").FindChild("Username").FindChild("UsernameInput").GetComponent<CogInputBox>();
        closeButton.ButtonPressedEvent += new CogButton.ButtonHandlerDelegate(OnActionPressed);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyFriendAdded", new CogNotificationController.RespondingFunc(OnFriendRequestSent));
    }

    private void OnActionPressed(CogButton source)
    {
        // An invalid username does nothing and shows no message.
        if (CogSession.IsValidUsername(_usernameInput.text))
        {
            CogEventController.Instance.DispatchPlayerMilestone("First.Friend.Request");

            AddFriendRequest request = new AddFriendRequest();
            request.friendKey = _usernameInput.text;

            CogNetwork.CogNetworkController.Instance.Send(request);
        }

    }

    private void OnFriendRequestSent(Dictionary<string, object> notificationData)
    {
        // "success" must be present as a bool, or the cast throws.
        if ((bool)notificationData["success"])
        {
            Close();
            CogWindowController.Instance.DisplayOKDialog("Invite Sent", "A friend invite has been sent.", null, false);
        }
        else
        {
            // On failure the dialog stays open so another name can be tried.
            string errorMessage = (string)notificationData["error"];

            // The error text's {USERNAME} placeholder becomes the typed text in single quotes.
            CogWindowController.Instance.DisplayOKDialog("Invite Error", errorMessage.Replace("{USERNAME}", "'" + _usernameInput.text + "'"), null, false);
        }

    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyFriendAdded", new CogNotificationController.RespondingFunc(OnFriendRequestSent));
    }
}
