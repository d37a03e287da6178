/*
 * Turns the reply to a check-game request into a "cogGameChecked" notification. On success it
 * carries the last-turn date, the time until the game expires, the game status and, when present,
 * the current user's id. Failures send the same notification with success false, the HTTP status
 * and the error text. It returns true only on the success path.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using CogNetwork.GameService;

namespace CogNetwork
{
public class CheckGameResponseHandler : CogHandler
{
	public override bool Process (CogMessage msg, HTTP.Response response)
	{
        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        try
        {
            if (response.status == 200)
            {
                CheckGameResponse checkGameResponse = Decode<CheckGameResponse>(response);
                notificationData["dateLastTurn"] = checkGameResponse.dateLastTurn;
                notificationData["durationToExpire"] = checkGameResponse.durationToExpire;
                // On success "status" holds the game's status from the body, but on failure it
                // holds the HTTP status, so listeners must check "success" before reading it.
                notificationData["status"] = checkGameResponse.status;
                // The key is added only when the server supplies a user id, so listeners must test
                // for it rather than expect a null.
                if(checkGameResponse.userIdCurrent != null)
                    notificationData["currentUserId"] = checkGameResponse.userIdCurrent;
                notificationData["success"] = true;
                CogNotificationController.Instance.SendNotification("cogGameChecked", notificationData);
            }
            else
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message + "  Full Text: " + response.Text);
                throw new Exception(GetErrorMessage(response, "network.checkGameFailed"));
            }
            return true;
        }
        catch (Exception e)
        {
            notificationData["status"] = response.status;
            notificationData["error"] = e.Message;
            notificationData["success"] = false;
            CogNotificationController.Instance.SendNotification("cogGameChecked", notificationData);
            Debug.LogError("Error Text: " + response.Text);
            Debug.LogException(e);
        }
        return false;
    }
}
}
