/*
 * Finishes a login. On status 200 with a decodable reply that holds a token, it passes the request
 * and reply to CogSession.Login, which carries on with the rest of the login chain. Every failure
 * ends in one catch block, which shows an "Unable to Log In" dialog and sends "cogUserLoggedOut".
 * The dialog text comes from the server's "code" field when the body has one. Otherwise it comes
 * from the overridden GetErrorMessage, which maps HTTP statuses and clears the saved password for
 * 400 and 401.
 */
using System;
using UnityEngine;
using CogNetwork.Shared;
using CogNetwork;
using System.Collections.Generic;

namespace CogNetwork
{
public class AuthenticateResponseHandler : CogHandler
{
	public override bool Process (CogMessage msg, HTTP.Response response)
	{
        Debug.Log("PROCESSING LOGIN RESPONSE!" + response.status);
        try
        {
            // Any non-200 status throws with a message from the overridden GetErrorMessage below,
            // which may also delete the saved password.
            if (response.status != 200)
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message + "  Full Text: " + response.Text);
                throw new Exception(GetErrorMessage(response));
            }
            
            if (response.status == 200)
            {
                AuthenticateRequest request = (AuthenticateRequest)msg;
                AuthenticateResponse auth = Decode<AuthenticateResponse>(response);
                
                // A null reply or an empty token counts as a failed login; a null token throws
                // NullReferenceException here, which the same catch handles. The exception text
                // includes the raw response body.
                if(auth == null || auth.token.Length == 0)
                {
                    throw new Exception("Unable to process login!\n[RESPONSE.TEXT]\n (" + response.Text + ")");
                }
                CogSession.Instance.Login(request, auth);
                return true;
            }
            else 
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message + "  Full Text: " + response.Text);
                throw new Exception("Server Error: " + response.status + ": " + response.message);
            }
        }
        catch(Exception e)
        {
            //Checking what the error is below is getting increasingly more hacky.
            Debug.LogException(e);
            // The body is decoded again for a "code" field that can replace the message; for
            // example, code "-3" swaps in the invalid-credentials text and deletes "cogPassword",
            // so CogSession.IsLoggedIn then returns false.
            Dictionary<string, string> errorObject = CogUtil.Decode<Dictionary<string, string>>(response.Text);
            
            string errorMessage = e.Message;
            if(errorObject != null && errorObject.ContainsKey("code"))
            {
                string errorCode = errorObject["code"];
                // Codes "-3" and "-4" clear the saved password; "-5" changes only the message.
                if(errorCode == "-3")
                {
                    errorMessage = "Invalid username or password. Request password recovery help at support@game-studio.example.";
                    CogUtil.DeleteSaveData("cogPassword");

                }
                else if(errorCode == "-4")
                {
                    errorMessage = "Invalid E-mail. Please ensure you are using a valid e-mail address.";
                    CogUtil.DeleteSaveData("cogPassword");
                }
                else if(errorCode == "-5")
                {
                    errorMessage = "We are currently updating Conquest.  Please try again later and check ConquestOfChampions on Facebook for the latest status.";
                }
                else 
                {
                    // An unknown code is logged, and the message from the exception is kept for
                    // the dialog.
                    Debug.LogError("[ERROR] Unrecognized Code in error response from Createuser. Code: " + errorCode + " and full text: " + response.Text);
                }
            
            }
            
            CogWindowController.Instance.DisplayOKDialog("Unable to Log In", errorMessage);
            CogNotificationController.Instance.SendNotification("cogUserLoggedOut");
        }
        return false;
    }

    /// <summary>
    /// Maps login statuses to fixed messages: a null response or status 106 gives the connection
    /// message; 400 and 401 also delete "cogPassword"; 500 gives a help message; every other status
    /// falls back to the base mapping.
    /// </summary>
    protected override string GetErrorMessage(HTTP.Response response, string localizationKey = "network.generalError")
    {
        // The null check comes first so that status is never read from a missing response.
        if (ReferenceEquals(response, null) || response.status == 106)
            return "Unable to make network connection! Please check your connection and try again later!";
        if (response.status == 400)
        {
            CogUtil.DeleteSaveData("cogPassword");
            return "Request login help by emailing: support@game-studio.example. [ref 400]";
        }
        if (response.status == 401)
        {
            CogUtil.DeleteSaveData("cogPassword");
            return "Account unknown or not authorized for Private Beta. Send questions to: support@game-studio.example. [ref 401]";
        }
        if (response.status == 500)
            return "Request login help by emailing: support@game-studio.example. [ref 500]";
        return base.GetErrorMessage(response);
    }
}
}
