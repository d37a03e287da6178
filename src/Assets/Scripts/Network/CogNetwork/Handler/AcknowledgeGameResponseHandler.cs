/*
 * Handles the reply to an acknowledge-game request by decoding it as an EndGameResponse and
 * posting "cogGameEnded" with its fulfillments. On failure the catch block first decodes the body
 * for an error code: a code of "-5" shows the update-required modal and returns without any
 * notification. Otherwise listeners get "cogGameEnded" with success false, the HTTP status and the
 * error text. It returns true only when status is 200 and decoding succeeds.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using CogNetwork.GameService;

namespace CogNetwork
{
public class AcknowledgeGameResponseHandler : CogHandler
{
    public override bool Process(CogMessage msg, HTTP.Response response)
    {
        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        try
        {
            // A non-200 status is logged here and again in the else branch, so each such failure
            // writes two error lines.
            if (response.status != 200)
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message + "  Full Text: " + response.Text);
            }
            
            if (response.status == 200)
            {
                // Uses the same response type and notification name as EndGameResponseHandler, so
                // the same listeners receive both.
                EndGameResponse endGameResponse = Decode<EndGameResponse>(response);
                notificationData["fulfillments"] = endGameResponse.fulfillments;
                notificationData["success"] = true;
                
                
                CogNotificationController.Instance.SendNotification("cogGameEnded", notificationData);
            }
            else
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message + "  Full Text: " + response.Text);
                throw new Exception(GetErrorMessage(response, "endgame.failedRequest"));
            }
            return true;
        }
        catch (Exception e)
        {
            // The body is decoded separately as a string map to look for a "code" field; if that
            // decode throws, it is logged and the generic failure notification below still goes
            // out.
            try
            {
                Dictionary<string, string> errorObject = CogUtil.Decode<Dictionary<string, string>>(response.Text);
                if(errorObject != null && errorObject.ContainsKey("code"))
                {
                    string errorCode = errorObject["code"];
                    // For "-5", returning here skips the "cogGameEnded" failure notification, so
                    // listeners waiting on it hear nothing.
                    if(errorCode == "-5")
                    {
                        CogWindowController.Instance.DisplayUpdateRequiredModal();
                        return false;
                    }
                }
            }
            catch (Exception decodeException)
            {
                Debug.LogError("Could not translate response into string,string dictionary: " + decodeException.Message);
            }
            notificationData["status"] = response.status;
            notificationData["error"] = e.Message;
            notificationData["success"] = false;
            CogNotificationController.Instance.SendNotification("cogGameEnded", notificationData);
            Debug.LogException(e);
        }
        return false;
    }
}
}
