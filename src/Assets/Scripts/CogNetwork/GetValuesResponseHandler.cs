/*
 * Turns the get-values reply into a "cogGetValue" notification carrying the decoded keyValues on
 * status 200. On any failure the payload instead holds the HTTP status, the error text and success
 * false.
 */
using System;
using System.Collections.Generic;

using HTTP;
using CogNetwork;

using CogJsonResponses = CogNetwork.AccountService.GetValuesResponse;

namespace CogNetwork {
public class GetValuesResponseHandler : CogHandler{
	
	public GetValuesResponseHandler(){}

	public override bool Process(CogMessage msg, Response response){
		Dictionary<string, object> cogNotificationData = new Dictionary<string, object>();

		try
		{
			if (response.status == 200)
			{
				var jsonResponse = this.Decode<CogJsonResponses>(response);

				cogNotificationData["success"] = true;
				cogNotificationData["keyValues"] = jsonResponse.keyValues;
				// The raw body is logged on success only. The failure branch logs it separately
				// before throwing.
				UnityEngine.Debug.Log ("GetValue: " + response.Text);
				CogNotificationController.Instance.SendNotification("cogGetValue", cogNotificationData);

				return true;
			}
			else
			{
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				throw new Exception(GetErrorMessage(response,"network.failedGetValues"));
			}
		}
		catch(Exception ex)	
		{
			UnityEngine.Debug.LogException(ex);
			// The HTTP status is included so listeners can tell a server rejection from a decode
			// failure that happened on a 200 reply.
			cogNotificationData["status"] = response.status;
			cogNotificationData["error"] = ex.Message;
			cogNotificationData["success"] = false;
			CogNotificationController.Instance.SendNotification("cogGetValue", cogNotificationData);
		}
		
		return false;
	}
}
}
