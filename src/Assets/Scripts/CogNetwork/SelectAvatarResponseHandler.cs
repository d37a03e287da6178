/*
 * Reports an avatar selection as a "cogAvatarSelected" notification. Status 200 alone is success,
 * and the body is not read. Other statuses become a failure notification carrying the error text
 * but not the status.
 */
using System;
using System.Collections.Generic;

using HTTP;
using CogNetwork;

namespace CogNetwork {
public class SelectAvatarResponseHandler : CogHandler{
	
	public SelectAvatarResponseHandler(){}
	
	public override bool Process(CogMessage msg, Response response){
		var cogNotificationData = new Dictionary<string, object>();
		
		try{
			if (response.status == 200){
				cogNotificationData["success"] = true;
				CogNotificationController.Instance.SendNotification("cogAvatarSelected", cogNotificationData);
				
				return true;
			}
			else
			{
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				// The failure payload holds only success and error, unlike handlers that also
				// include the status.
				throw new Exception(GetErrorMessage(response,"network.failedSetAvatar"));
			}
		}
		catch(Exception ex)	
		{
			UnityEngine.Debug.LogException(ex);
			cogNotificationData["success"] = false;
			cogNotificationData["error"] = ex.Message;
			CogNotificationController.Instance.SendNotification("cogAvatarSelected", cogNotificationData);
		}
		
		return false;
	}
}
}
