/*
 * Reports whether the client entered the matchmaking queue, using "cogEnteredMatchmakingQueue". On
 * 200 it echoes the requested game type; on 400 it sends a localized already-in-queue failure with
 * no dialog. Any other status throws into the catch block, which first sends the failure
 * notification and then reads the body's "code" to pick a dialog message. Code "-16" gives a
 * game-type-specific limit message, and "-5" shows the update-required modal instead of a dialog.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CogNetwork.MatchmakingService;

namespace CogNetwork
{
public class EnterMatchmakerResponseHandler : CogHandler
{
    public override bool Process(CogMessage msg, HTTP.Response response)
    {
        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        try
        {
            if (response.status == 200)
            {
                // With "as", any other message type gives null, and the next line then throws
                // NullReferenceException, which the catch reports as a failure.
                EnterMatchmakerRequest req = msg as EnterMatchmakerRequest;
                notificationData["gameTypeId"] = req.gameTypeId;
                notificationData["success"] = true;
                CogNotificationController.Instance.SendNotification("cogEnteredMatchmakingQueue", notificationData);
                return true;
            }
            // A 400 does not throw, so it skips the catch block's dialog and ends at the final
            // return false.
            if (response.status == 400)
            {
                notificationData["success"] = false;
                notificationData["error"] = Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Menus, "network.alreadyInQueue");
                CogNotificationController.Instance.SendNotification("cogEnteredMatchmakingQueue", notificationData);
            }
            else
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message + "  Full Text: " + response.Text);
                throw new Exception(GetErrorMessage(response, "network.failedMatchmaker"));
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            notificationData["status"] = response.status;
            notificationData["success"] = false;
            notificationData["error"] = e.Message;
            // Sent before the code is inspected, so it goes out even when "-5" later shows the
            // modal instead of a dialog.
            CogNotificationController.Instance.SendNotification("cogEnteredMatchmakingQueue", notificationData);
            
            string errorMessage = e.Message;
            
            Dictionary<string, string> errorObject = CogUtil.Decode<Dictionary<string, string>>(response.Text);
            if (errorObject != null && errorObject.ContainsKey("code"))
            {
                string errorCode = errorObject["code"];
                // For example, "-16" with a gameTypeId that casts to Ranked shows the
                // untimed-ranked message; any other game type keeps the general limit text.
                if (errorCode == "-16")
                {
                    errorMessage = "You have exceeded the number of active games allowed of this type. Complete your existing games in order to create new ones.";
                    EnterMatchmakerRequest queueRequest = msg as EnterMatchmakerRequest;
                    if(queueRequest != null)
                    {
                        // The id is cast straight to the enum; a value with no matching member
                        // fails both comparisons and keeps the general text.
                        CogConstants.GameType gameType = (CogConstants.GameType)queueRequest.gameTypeId;
                        if (gameType == CogConstants.GameType.Ranked)
                        {
                            errorMessage = "You have exceeded the number of untimed ranked games allowed. Check out the campaigns or play against friends while these games are completing.";
                        }
                        else if (gameType == CogConstants.GameType.RankedQuick)
                        {
                            errorMessage = "You have exceeded the number of timed ranked games allowed. Complete your existing games in order to create new ones.";
                        }
                    }
                }
                else if (errorCode == "-5")
                {
                    // Returns before the OK dialog, so the modal is the only thing shown.
                    CogWindowController.Instance.DisplayUpdateRequiredModal();
                    return false;
                }
                else
                {
                    Debug.LogError("[ERROR] Unrecognized Code in error response from EnterMatchmaker. Code: " + errorCode + " and full text: " + response.Text);
                }
            }
            
            // Reached for "-16", for unknown codes, and for bodies with no code, which keep the
            // exception's message.
            CogWindowController.Instance.DisplayOKDialog("Unable to Enter Queue", errorMessage);
        }
        return false;
    }

}
}
