/*
 * Handles the submit-turn reply and publishes "cogTurnSubmitted". On status 200 the decoded
 * fulfillments are sent with success true. On failure the error body is first checked for code
 * "-5", which shows the update-required modal and returns before any notification. Every other
 * failure notifies with the status and the error text.
 */
using System;
using System.Collections.Generic;

using HTTP;
using CogNetwork;

using CogJsonResponses = CogNetwork.GameService.SubmitTurnResponse;

namespace CogNetwork {
public class SubmitTurnResponseHandler : CogHandler {
	public SubmitTurnResponseHandler() {}

	public override bool Process(CogMessage msg, Response response){
		var cogNotificationData = new Dictionary<string, object>();

		try{
			if (response.status == 200)
			{
				var jsonResponse = this.Decode<CogJsonResponses>(response);
				cogNotificationData["success"] = true;
				cogNotificationData["fulfillments"] = jsonResponse.fulfillments;
				CogNotificationController.Instance.SendNotification("cogTurnSubmitted", cogNotificationData);

				return true;
			}
			else
			{
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				throw new Exception(GetErrorMessage(response,"network.failedSubmitTurn"));
			}
		}
		catch(Exception ex)	
		{
			UnityEngine.Debug.LogException(ex);

			// The inner try ensures that a body which can't be decoded as a string dictionary
			// still ends in the failure notification below.
			try
			{
				Dictionary<string, string> errorMessageJSON = CogUtil.Decode<Dictionary<string, string>>(response.Text);
				if (errorMessageJSON != null && errorMessageJSON.ContainsKey("code"))
				{
					string returnCode = errorMessageJSON["code"];
					if (returnCode == "-5")
					{
						CogWindowController.Instance.DisplayUpdateRequiredModal();
						// Returning here means no "cogTurnSubmitted" notification is sent for code
						// "-5".
						return false;
					}
				}
			}
			catch(System.Exception)
			{
			}

			cogNotificationData["success"] = false;
			cogNotificationData["status"] = response.status;
			cogNotificationData["error"] = ex.Message;
			CogNotificationController.Instance.SendNotification("cogTurnSubmitted", cogNotificationData);
		}

		return false;
	}
}
}
