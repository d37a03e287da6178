/*
 * Handles the reply to a friend challenge and publishes "cogFriendChallenged" in every outcome. On
 * status 200 it combines isTimed from the request with the gameQueueId decoded from the body.
 * Status 400 is reported with a fixed queue message and no dialog. Other statuses are thrown,
 * notified as failures, and then the error body's "code" chooses what the user sees: an
 * update-required modal, a specific dialog text, or the generic error text.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using HTTP;
using CogNetwork;

using CogJsonResponses = CogNetwork.MatchmakingService.SubmitChallengeResponse;
using CogMatchmakerNetMessages = CogNetwork.MatchmakingService.SubmitChallengeRequest;


namespace CogNetwork {
public class SubmitChallengeResponseHandler : CogHandler {
	public SubmitChallengeResponseHandler(){ }


	public override bool Process (CogMessage msg, Response response)
	{
		var CogNotificationData = new Dictionary<string, object>();
		
		try
		{
			if (response.status == 200)
			{
				var cogMsg = msg as CogMatchmakerNetMessages;
				var jsonResponse = this.Decode<CogJsonResponses>(response);
				
				CogNotificationData["success"] = true;
				// isTimed comes from the outgoing request and gameQueueId from the response. msg
				// must be a SubmitChallengeRequest, or this line throws and the catch handles it.
				CogNotificationData["isTimed"] = cogMsg.isTimed;
				CogNotificationData["gameQueueId"] = jsonResponse.gameQueueId;
				CogNotificationController.Instance.SendNotification("cogFriendChallenged", CogNotificationData);
				
				return true;
			}
			else if (response.status == 400)
			{
				// This branch neither throws nor returns, so execution falls through to the final
				// return false without showing a dialog.
				CogNotificationData["success"] = false;
				CogNotificationData["error"] = "You are already in the queue.";
				CogNotificationController.Instance.SendNotification("cogFriendChallenged", CogNotificationData);
			}
			else
			{
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				throw new Exception(GetErrorMessage(response, "network.failedSubmitChallenge"));
			}
		}
		catch(Exception ex)	
		{
			UnityEngine.Debug.LogException(ex);
			CogNotificationData["status"] = response.status;
			CogNotificationData["success"] = false;
			CogNotificationData["error"] = ex.Message;
			CogNotificationController.Instance.SendNotification("cogFriendChallenged", CogNotificationData);
			
			// Log error and/or present error to the user
			string errorMessage = ex.Message;
			
			// The error body is decoded as a flat string dictionary to read the "code" entry. When
			// there is no code, errorMessage keeps the exception text for the dialog below.
			Dictionary<string, string> errorMessageJSON = CogUtil.Decode<Dictionary<string, string>>(response.Text);
			if (errorMessageJSON != null && errorMessageJSON.ContainsKey("code"))
			{
				string returnCode = errorMessageJSON["code"];
				if (returnCode == "-15")
				{
					// Code "-15" replaces only the dialog text. The notification sent above still
					// carries the original exception message.
					errorMessage = "You have exceeded the number of open challenges allowed against this player. Once the open challenges have been accepted, you may create new ones.";
				}
				else if(returnCode == "-5")
				{
					CogWindowController.Instance.DisplayUpdateRequiredModal();
					// Code "-5" shows the update modal instead of the OK dialog. The early return
					// skips the dialog, but the failure notification has already gone out.
					return false;
				}
				else
				{
					UnityEngine.Debug.LogError("[ERROR] Unrecognized Code in error response from EnterMatchmaker. Code: " + returnCode + " and full text: " + response.Text);
				}
			}
			CogWindowController.Instance.DisplayOKDialog("Unable to Enter Queue", errorMessage, null, false, false);
		}
		
		return false;
	}
}
}
