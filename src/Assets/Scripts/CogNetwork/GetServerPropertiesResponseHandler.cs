/*
 * Turns the server-properties reply into a "cogServerPropertiesRetrieved" notification. On status
 * 200 the decoded key/value pairs are published with success true. Otherwise the catch block
 * publishes success false with the error text.
 */
using System;
using System.Collections.Generic;

using HTTP;
using CogNetwork;

using CogJsonResponses = CogNetwork.CoreDataService.GetServerPropertiesResponse;

namespace CogNetwork {
public class GetServerPropertiesResponseHandler : CogHandler {
	public GetServerPropertiesResponseHandler () {}
	
	public override bool Process (CogMessage msg, Response response)
	{
		var cogNotificationData = new Dictionary<string, object>();

		try {
			if (response.status == 200) {
				var jsonResponse = this.Decode<CogJsonResponses>(response);
				
				cogNotificationData["success"] = true;
				// The response field keyValuePairs is published under the different key
				// "properties". Listeners read it by that name.
				cogNotificationData["properties"] = jsonResponse.keyValuePairs;
				CogNotificationController.Instance.SendNotification("cogServerPropertiesRetrieved", cogNotificationData);

				return true;
			} else {
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				throw new Exception(GetErrorMessage(response,"network.failedGetProperties"));
			}
		} catch(Exception ex) {
			cogNotificationData["success"] = false;
			cogNotificationData["error"] = ex.Message;
			CogNotificationController.Instance.SendNotification("cogServerPropertiesRetrieved", cogNotificationData);
			UnityEngine.Debug.LogException(ex);
		}
		
		return false;
	}
}
}
