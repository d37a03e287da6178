/*
 * Handles the submit-update reply. On status 200 it sends "cogGameUpdatedSubmitted" with a single
 * success entry. Failures send the same notification name with only the status and the error text.
 */
using System;
using System.Collections.Generic;

using HTTP;
using CogNetwork;

using SubmitUpdateResponse = CogNetwork.GameService.SubmitUpdateResponse;

namespace CogNetwork {
public class SubmitUpdateResponseHandler : CogHandler {
	public SubmitUpdateResponseHandler() {}
	
	public override bool Process(CogMessage msg, Response response){
		
		try{
			if (response.status == 200)
			{
				// Decoding still runs, so a 200 reply whose body fails to decode ends in the
				// failure path.
				var jsonResponse = this.Decode<SubmitUpdateResponse>(response);
				
				CogNotificationController.Instance.SendNotification("cogGameUpdatedSubmitted", "success", true);
				return true;
			}
			else
			{
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				throw new Exception(GetErrorMessage(response,"network.failedSubmitUpdate"));
			}
		}
		catch(Exception ex)	
		{
			UnityEngine.Debug.LogException(ex);
			
			// This payload has no "success" entry, only status and error.
			Dictionary<string, object> cogNotificationData = new Dictionary<string, object>();
			cogNotificationData["status"] = response.status;
			cogNotificationData["error"] = ex.Message;
			CogNotificationController.Instance.SendNotification("cogGameUpdatedSubmitted", cogNotificationData);
		}
		
		return false;
	}
}
}
