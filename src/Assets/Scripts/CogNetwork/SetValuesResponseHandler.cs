/*
 * Reports a set-values call as a "cogSetValue" notification. Status 200 is success with no body
 * decoded. Any other status is thrown and then reported with the status, the error text and
 * success false.
 */
using System;
using System.Collections.Generic;

using HTTP;
using CogNetwork;

namespace CogNetwork {
public class SetValuesResponseHandler : CogHandler{
	
	public SetValuesResponseHandler(){}

	public override bool Process(CogMessage msg, Response response){
		Dictionary<string, object> cogNotificationData = new Dictionary<string, object>();

		try{
			if (response.status == 200){
				// Which keys were written is not echoed back. Listeners must keep the request
				// themselves if they need it.
				cogNotificationData["success"] = true;
				CogNotificationController.Instance.SendNotification("cogSetValue", cogNotificationData);

				return true;
			}
			else{
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				throw new Exception(GetErrorMessage(response,"network.failedSetValues"));
			}
		}
		catch(Exception ex)	
		{
			UnityEngine.Debug.LogException(ex);
			cogNotificationData["status"] = response.status;
			cogNotificationData["error"] = ex.Message;
			cogNotificationData["success"] = false;
			CogNotificationController.Instance.SendNotification("cogSetValue", cogNotificationData);
		}
		
		return false;
	}
}
}
