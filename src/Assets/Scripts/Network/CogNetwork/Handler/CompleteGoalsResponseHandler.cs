/*
 * Posts "cogGoalCompleted" with the server's fulfillments after a complete-goals request returns
 * 200. Any other status, or a decode failure, sends the same notification with success false and
 * an error text but no HTTP status. It returns true only on the success path.
 */
using System;
using UnityEngine;
using CogNetwork.AccountService;
using System.Collections.Generic;

namespace CogNetwork
{
public class CompleteGoalsResponseHandler : CogHandler
{
	public override bool Process (CogMessage msg, HTTP.Response response)
	{
        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        try
        {
            if (response.status == 200)
            {
                CompleteGoalsResponse cgr = Decode<CompleteGoalsResponse>(response);

                notificationData["success"] = true;
                // Fulfillments are passed on as decoded, and any reward handling is left to the
                // listeners.
                notificationData["fulfillments"] = cgr.fulfillments;

                CogNotificationController.Instance.SendNotification("cogGoalCompleted", notificationData);
                return true;
            }
            else
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message + "  Full Text: " + response.Text);
                throw new Exception(GetErrorMessage(response, "network.completeGoalFailed"));
            }
        }
        catch (Exception e)
        {
            notificationData["success"] = false;
            notificationData["error"] = e.Message;
            CogNotificationController.Instance.SendNotification("cogGoalCompleted", notificationData);
            Debug.LogException(e);
        }
        return false;
    }

}
}
