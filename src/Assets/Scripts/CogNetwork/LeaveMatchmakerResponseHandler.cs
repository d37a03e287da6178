/*
 * Reports the result of leaving the matchmaker as a "cogLeftMatchmaker" notification. The reply
 * body is not decoded. The gameTypeId in the payload is taken from the original request message,
 * so listeners can tell which queue was left.
 */
using System;
using System.Collections.Generic;

using HTTP;
using CogNetwork;
using CogMatchmakerNetMessages = CogNetwork.MatchmakingService.LeaveMatchmakerRequest;

namespace CogNetwork {
public class LeaveMatchmakerResponseHandler : CogHandler {
	public LeaveMatchmakerResponseHandler(){}

	public override bool Process(CogMessage msg, Response response){
		Dictionary<string, object> cogNotificationData = new Dictionary<string, object>();
		
		try{
			if(response.status == 200){
				// msg must be a LeaveMatchmakerRequest. With any other type the as cast yields
				// null, reading gameTypeId throws, and the catch reports a failure.
				CogMatchmakerNetMessages cogMsg = msg as CogMatchmakerNetMessages;

				cogNotificationData["success"] = true;
				cogNotificationData["gameTypeId"] = cogMsg.gameTypeId;
				CogNotificationController.Instance.SendNotification("cogLeftMatchmaker", cogNotificationData);
				return true;
			}
			else{
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				throw new Exception(GetErrorMessage(response,"network.failedLeaveMatchmaker"));
			}
		}
		catch(Exception ex)	{
			UnityEngine.Debug.LogException(ex);
			// The failure payload adds the HTTP status alongside the error text.
			cogNotificationData["status"] = response.status;
			cogNotificationData["success"] = false;
			cogNotificationData["error"] = ex.Message;

			CogNotificationController.Instance.SendNotification("cogLeftMatchmaker", cogNotificationData);
		}

		return false;
	}
}
}
