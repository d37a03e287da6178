/*
 * Posts "cogMatchmakerChecked" with the matchmaker's check messages when the status is 200. Any
 * other status, or a decode failure, sends the same notification with success false, the HTTP
 * status and the error text. It returns true only on success.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using CogNetwork.MatchmakingService;

namespace CogNetwork
{
public class CheckMatchmakerResponseHandler : CogHandler
{
	public override bool Process (CogMessage msg, HTTP.Response response)
	{
        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        try
        {
            if (response.status == 200)
            {
                CheckMatchmakerResponse checkMatchmackerResponse = Decode<CheckMatchmakerResponse>(response);
                // The decoded message list is passed on as it is under "counts"; listeners read
                // the per-entry data from it.
                notificationData["counts"] = checkMatchmackerResponse.matchmakerCheckMessages;
                notificationData["success"] = true;
                CogNotificationController.Instance.SendNotification("cogMatchmakerChecked", notificationData);
            }
            else
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message + "  Full Text: " + response.Text);
                throw new Exception(GetErrorMessage(response, "network.checkMatchmakerFailed"));
            }
            return true;
        }
        catch (Exception e)
        {
            notificationData["status"] = response.status;
            notificationData["error"] = e.Message;
            notificationData["success"] = false;
            CogNotificationController.Instance.SendNotification("cogMatchmakerChecked", notificationData);
            Debug.LogException(e);
        }
        return false;
    }
}
}
