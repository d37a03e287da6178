/*
 * Reports the result of an add-friend request through "cogNetworkNotifyFriendAdded". Status 200
 * counts as success without reading the body. Any other status is routed through the catch block,
 * which sends success false with an error text built by GetErrorMessage. Unlike several other
 * handlers, it does not include the HTTP status.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using CogNetwork.AccountService;

namespace CogNetwork
{
public class AddFriendResponseHandler : CogHandler 
{
    public override bool Process(CogMessage msg, HTTP.Response response)
    {
        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        try
        {
            if (response.status == 200)
            {
                notificationData["success"] = true;
                CogNotificationController.Instance.SendNotification("cogNetworkNotifyFriendAdded", notificationData);
                // Success depends only on the status; the response body is not decoded.
                return true;
            }
            else
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message + "  Full Text: " + response.Text);
                throw new Exception(GetErrorMessage(response, "network.inviteFriendFailed"));
            }
        }
        catch (Exception e)
        {
            notificationData["success"] = false;
            notificationData["error"] = e.Message;
            CogNotificationController.Instance.SendNotification("cogNetworkNotifyFriendAdded", notificationData);
            Debug.LogException(e);
        }
        return false;
    }

}
}
