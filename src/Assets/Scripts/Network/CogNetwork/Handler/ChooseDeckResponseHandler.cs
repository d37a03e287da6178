/*
 * Posts "cogFactionChosen" with the chosen deck's id when a choose-deck request succeeds. Other
 * statuses, and decode failures, send the same notification with success false, the HTTP status
 * and an error built from the "network.chooseFactionFailed" key. It returns true only on success.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using CogNetwork.DeckService;

namespace CogNetwork
{
public class ChooseDeckResponseHandler : CogHandler
{
	public override bool Process (CogMessage msg, HTTP.Response response)
	{
        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        try
        {
            if (response.status == 200)
            {
                ChooseDeckResponse cdr = Decode<ChooseDeckResponse>(response);
                notificationData["success"] = true;
                // The deck id comes from the server's reply, not from the request.
                notificationData["deckId"] = cdr.deckId;
                CogNotificationController.Instance.SendNotification("cogFactionChosen", notificationData);
                return true;
            }
            else
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message + "  Full Text: " + response.Text);
                throw new Exception(GetErrorMessage(response, "network.chooseFactionFailed"));
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            notificationData["status"] = response.status;
            notificationData["error"] = e.Message;
            notificationData["success"] = false;
            CogNotificationController.Instance.SendNotification("cogFactionChosen", notificationData);
        }
        return false;
    }
}
}
