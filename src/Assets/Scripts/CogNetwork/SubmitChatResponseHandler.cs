/*
 * Turns the submit-chat reply into a "cogChatSubmitted" notification. On status 200 it publishes
 * the date from the decoded body with success true. Otherwise it publishes success false with the
 * status and error text.
 */
using System;
using System.Collections.Generic;

using HTTP;
using CogNetwork;

using CogJsonResponses = CogNetwork.GameService.SubmitChatResponse;

namespace CogNetwork {
public class SubmitChatResponseHandler : CogHandler {
	public SubmitChatResponseHandler() {}
	
	public override bool Process(CogMessage msg, Response response){
		Dictionary<string, object> cogNotificationData = new Dictionary<string, object>();

		try{
			if (response.status == 200)
			{
				var jsonResponse = this.Decode<CogJsonResponses>(response);
				cogNotificationData["success"] = true;
				// date is passed on exactly as decoded, with no conversion.
				cogNotificationData["date"] = jsonResponse.date;
				CogNotificationController.Instance.SendNotification("cogChatSubmitted", cogNotificationData);

				return true;
			}
			else
			{
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				throw new Exception(GetErrorMessage(response,"network.failedSubmitChat"));
			}
		}
		catch(Exception ex)	
		{
			UnityEngine.Debug.LogException(ex);
			cogNotificationData["success"] = false;
			cogNotificationData["status"] = response.status;
			cogNotificationData["error"] = ex.Message;
			CogNotificationController.Instance.SendNotification("cogChatSubmitted", cogNotificationData);
		}

		return false;
	}
}
}
