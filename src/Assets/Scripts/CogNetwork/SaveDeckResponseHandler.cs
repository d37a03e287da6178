/*
 * Reports a deck save as a "cogDeckSaved" notification. Status 200 alone means success, since the
 * body is not read. Any other status is thrown into the catch, which adds the status and the error
 * text.
 */
using System;
using System.Collections.Generic;

using HTTP;
using CogNetwork;

namespace CogNetwork {
public class SaveDeckResponseHandler : CogHandler {
	public SaveDeckResponseHandler(){}

	public override bool Process(CogMessage msg, Response response){
		var cogNotificationData = new Dictionary<string, object>();

		try{
			if (response.status == 200)
			{
				cogNotificationData["success"] = true;
				// Nothing from the request or the response is passed on, only the success flag.
				CogNotificationController.Instance.SendNotification("cogDeckSaved", cogNotificationData);

				return true;
			}
			else
			{
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				throw new Exception(GetErrorMessage(response,"network.failedSaveDeck"));
			}
		}
		catch(Exception ex)	
		{
			UnityEngine.Debug.LogException(ex);
			cogNotificationData["success"] = false;
			cogNotificationData["status"] = response.status;
			cogNotificationData["error"] = ex.Message;
			CogNotificationController.Instance.SendNotification("cogDeckSaved", cogNotificationData);
		}

		return false;
	}
}
}
