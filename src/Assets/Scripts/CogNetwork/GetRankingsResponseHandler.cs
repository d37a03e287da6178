/*
 * Turns the get-rankings reply into a "cogRankingsRetrieved" notification. A 200 body is decoded
 * and its rankings and count are published with success true. Any other status, or any exception,
 * produces the same notification with success false and an error message.
 */
using System;
using System.Collections.Generic;

using HTTP;
using CogNetwork;

using CogJsonResponses = CogNetwork.GameService.GetRankingsResponse;

namespace CogNetwork {
public class GetRankingsResponseHandler : CogHandler{
	
	public GetRankingsResponseHandler(){}

	public override bool Process(CogMessage msg, Response response){
		Dictionary<string, object> cogNotificationData = new Dictionary<string, object>();

		try
		{
			if (response.status == 200)
			{
				var jsonResponse = this.Decode<CogJsonResponses>(response);

				cogNotificationData["success"] = true;
				// rankings and count are passed on exactly as decoded, with no checks on either.
				cogNotificationData["rankings"] = jsonResponse.rankings;
				cogNotificationData["count"] = jsonResponse.count;
				CogNotificationController.Instance.SendNotification("cogRankingsRetrieved", cogNotificationData);

				return true;
			}
			else
			{
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				// The thrown exception is caught just below, so the caller only ever sees a false
				// return.
				throw new Exception(GetErrorMessage(response,"network.failedGetRankings"));
			}
		}
		catch(Exception ex)	
		{
			UnityEngine.Debug.LogException(ex);
			cogNotificationData["success"] = false;
			cogNotificationData["error"] = ex.Message;
			CogNotificationController.Instance.SendNotification("cogRankingsRetrieved", cogNotificationData);
		}
		
		return false;
	}
}
}
