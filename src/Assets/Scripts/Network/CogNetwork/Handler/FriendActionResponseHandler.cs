/*
 * Reports a friend action through "cogNetworkNotifyFriendAction". On status 200 it sends the
 * action and the friend's user id, both taken from the request, since the response body is never
 * read. Any other status, or an exception while reading the request, sends success false with an
 * error text from GetErrorMessage.
 */
using System;
using UnityEngine;
using CogNetwork.AccountService;
using System.Collections.Generic;

namespace CogNetwork
{
public class FriendActionResponseHandler : CogHandler
{
    public override bool Process(CogMessage msg, HTTP.Response response)
    {
        Dictionary<string, object> notificationData = new Dictionary<string, object>();

        try
        {
            if (response.status == 200)
            {
                notificationData["success"] = true;
                FriendActionRequest req = msg as FriendActionRequest;
                // The request's action is converted to EFriendRelationshipAction by its name; a
                // name with no matching member makes Enum.Parse throw ArgumentException, so a 200
                // reply is then reported as a failure.
                EFriendRelationshipAction action = (EFriendRelationshipAction)(Enum.Parse(typeof(EFriendRelationshipAction), req.action.ToString()));
                notificationData["action"] = action;
                // The user id is echoed from the request, so listeners can tell which friend the
                // result refers to.
                notificationData["userId"] = req.friendUserId;
                CogNotificationController.Instance.SendNotification("cogNetworkNotifyFriendAction", notificationData);
                return true;
            }
            else
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message + "  Full Text: " + response.Text);
                throw new Exception(GetErrorMessage(response));
            }
        }
        catch (Exception e)
        {
            notificationData["success"] = false;
            notificationData["error"] = e.Message;
            CogNotificationController.Instance.SendNotification("cogNetworkNotifyFriendAction", notificationData);
            Debug.LogException(e);
        }
        return false;
    }
}
}
