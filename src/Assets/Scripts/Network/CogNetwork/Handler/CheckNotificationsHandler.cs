/*
 * Reads the pending notification count and broadcasts it under "notifications" with
 * "cogNetworkNotificationCountReceived". Failures are only logged: no notification and no success
 * flag are sent, so listeners hear nothing when the check fails.
 */
using System;
using UnityEngine;
using CogNetwork.NotificationService;
using System.Collections.Generic;


namespace CogNetwork
{
public class CheckNotificationsHandler : CogHandler
{
	public override bool Process (CogMessage msg, HTTP.Response response)
	{
        try
        {
            if (response.status == 200)
            {
                CheckNotificationsResponse cnr = Decode<CheckNotificationsResponse>(response);
                Debug.Log("Notification Count: "+cnr.count);
                Dictionary<string, object> notificationData = new Dictionary<string, object>();
                // Add would throw on a duplicate key, but the dictionary is new and holds only
                // this entry.
                notificationData.Add("notifications", cnr.count);
                CogNotificationController.Instance.SendNotification("cogNetworkNotificationCountReceived", notificationData);
                return true;
            }
            else
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message + "  Full Text: " + response.Text);
                // The error text carries only the status and skips GetErrorMessage, because it is
                // logged and never shown.
                throw new Exception("Error "+response.status);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        return false;
    }
}
}
