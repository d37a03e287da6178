/*
 * Checks the submit-event reply without notifying listeners. Only status 200 returns true. Other
 * statuses log the status and call FailedToSubmitToServer instead of throwing.
 */
using System;
using System.Collections.Generic;

using HTTP;
using CogNetwork;

namespace CogNetwork {
public class SubmitEventResponseHandler : CogHandler {
	public SubmitEventResponseHandler(){}

	public override bool Process(CogMessage msg, Response response){
		var cogNotificationData = new Dictionary<string, object>();

		try{
			if (response.status == 200)
			{
				cogNotificationData["success"] = true;
				return true;
			}
			else
			{
				UnityEngine.Debug.LogError("[ERROR] SubmitEvent Failed: " + response.status);
				// Error reporting here goes through CogErrorController rather than a notification,
				// so nothing is published for this call.
				CogErrorController.Instance.FailedToSubmitToServer();
			}
		}
		catch(Exception ex)	
		{
			cogNotificationData["success"] = false;
			UnityEngine.Debug.LogException(ex);
		}

		return false;
	}
}
}
