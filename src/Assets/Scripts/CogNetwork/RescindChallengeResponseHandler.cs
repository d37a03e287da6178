/*
 * Reports the result of rescinding a challenge as a "cogChallengeRescinded" notification. No body
 * is decoded. The success payload echoes the gameQueueId from the request so listeners know which
 * challenge was withdrawn. Failures carry the status, the error text and success false.
 */
using System;
using System.Collections.Generic;

using HTTP;
using CogNetwork;
using CogRescindMatchRequest = CogNetwork.MatchmakingService.RescindChallengeRequest;

namespace CogNetwork {
public class RescindChallengeResponseHandler : CogHandler {
	public RescindChallengeResponseHandler(){}

	public override bool Process(CogMessage msg, Response response){
		Dictionary<string, object> cogNotificationData = new Dictionary<string, object>();
		
		try{
			if(response.status == 200){
				// A direct cast, so a message of any other type throws InvalidCastException. The
				// catch turns that into a failure notification.
				CogRescindMatchRequest rescindMatchesRequest = (CogRescindMatchRequest) msg;

				cogNotificationData["success"] = true;
				cogNotificationData["id"] = rescindMatchesRequest.gameQueueId;
				CogNotificationController.Instance.SendNotification("cogChallengeRescinded", cogNotificationData);
				return true;
			}
			else{
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				throw new Exception(GetErrorMessage(response,"network.failedRescindChallenge"));
			}
		}
		catch(Exception ex)	{
			cogNotificationData["status"] = response.status;
			cogNotificationData["error"] = ex.Message;
			cogNotificationData["success"] = false;

			CogNotificationController.Instance.SendNotification("cogChallengeRescinded", cogNotificationData);
			UnityEngine.Debug.LogException(ex);
			// The exception message is logged a second time on its own, after the full exception.
			UnityEngine.Debug.LogError(ex.Message);
		}

		return false;
	}
}
}
