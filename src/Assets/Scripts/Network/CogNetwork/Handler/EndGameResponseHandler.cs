/*
 * Posts "cogGameEnded" with the server's fulfillments when an end-game request returns 200. Any
 * other status, or a decode failure, sends the same notification with success false, the HTTP
 * status and the error text. Unlike AcknowledgeGameResponseHandler, it does not check the body for
 * an update-required code.
 */
using System;
using UnityEngine;
using CogNetwork.GameService;
using System.Collections.Generic;

namespace CogNetwork
{
public class EndGameResponseHandler : CogHandler
{
	public override bool Process (CogMessage msg, HTTP.Response response)
	{
        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        try
        {
            if (response.status == 200)
            {
                EndGameResponse endGameResponse = Decode<EndGameResponse>(response);
                // Fulfillments go straight to listeners under the same key that
                // AcknowledgeGameResponseHandler uses.
                notificationData["fulfillments"] = endGameResponse.fulfillments;
                notificationData["success"] = true;
                
                CogNotificationController.Instance.SendNotification("cogGameEnded", notificationData);
                return true;
            }
            else
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message + "  Full Text: " + response.Text);
                throw new Exception(GetErrorMessage(response, "endGame.failedRequest"));
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            notificationData["status"] = response.status;
            notificationData["error"] = e.Message;
            notificationData["success"] = false;
            CogNotificationController.Instance.SendNotification("cogGameEnded", notificationData);
        }
        return false;
    }
}
}
