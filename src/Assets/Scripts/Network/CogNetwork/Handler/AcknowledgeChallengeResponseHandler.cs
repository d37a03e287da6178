/*
 * Turns the reply to an acknowledge-challenge request into a "cogChallengeAccepted" notification.
 * On status 200 it decodes the game id and current turn and pairs them with the request's queue
 * id. Any other status, or any exception while decoding, goes to the catch block, which sends the
 * same notification with success false, the HTTP status and the error text. It returns true only
 * on the success path.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using CogNetwork.MatchmakingService;

namespace CogNetwork
{
public class AcknowledgeChallengeResponseHandler : CogHandler
{
    public override bool Process(CogMessage msg, HTTP.Response response)
    {
        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        try
        {
            if (response.status == 200)
            {
                AcknowledgeChallengeResponse acknowledgeChallengeResponse = Decode<AcknowledgeChallengeResponse>(response);
                // msg must be an AcknowledgeChallengeRequest; any other type throws
                // InvalidCastException, which the catch reports as a failed acceptance.
                notificationData["challengeId"] = ((AcknowledgeChallengeRequest)msg).gameQueueId;
                notificationData["gameId"] = acknowledgeChallengeResponse.gameId;
                notificationData["currentTurn"] = acknowledgeChallengeResponse.currentTurn;
                notificationData["success"] = true;
                CogNotificationController.Instance.SendNotification("cogChallengeAccepted", notificationData);
            }
            else
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + " Message: " + response.message + "  Full Text: " + response.Text);
                // Throwing sends a non-200 reply through the single failure path below.
                throw new Exception(GetErrorMessage(response, "network.failedAcknowledgeChallenge"));
            }
            return true;
        }
        catch (Exception e)
        {
            notificationData["status"] = response.status;
            notificationData["error"] = e.Message;
            notificationData["success"] = false;
            CogNotificationController.Instance.SendNotification("cogChallengeAccepted", notificationData);
            Debug.LogError("Error Text: " + response.Text);
            Debug.LogException(e);
        }
        return false;
    }
}
}
