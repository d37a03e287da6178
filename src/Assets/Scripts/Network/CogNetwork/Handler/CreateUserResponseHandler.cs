using System;
using UnityEngine;
using CogNetwork.Shared;
using System.Collections.Generic;

namespace CogNetwork
{
public class CreateUserResponseHandler : CogHandler
{
	public override bool Process (CogMessage msg, HTTP.Response response)
	{
        Debug.Log("Create User Response Message: " + response.message);
        Dictionary<string,object> notificationData = new Dictionary<string,object>();
        try
        {
            if (response.status == 200)
            {
                CreateUserResponse createResponse = Decode<CreateUserResponse>(response);
                notificationData.Add("success", true);
                notificationData.Add("userId", createResponse.userId);
                CogNotificationController.Instance.SendNotification("cogAccountCreated", notificationData);
            }
            else
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message + "  Full Text: " + response.Text);
                string errorMessage = CogUtil.GetErrorMessageForResponse(response);
                // A null result means CogUtil found no message; the localized template's {STATUS}
                // placeholder then gets the numeric status, so a 500 response yields the template
                // with "500" in it.
                if(errorMessage != null)
                    throw new Exception(errorMessage);
                else
                    throw new Exception(Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Menus, "network.createUserFailed").Replace("{STATUS}", ""+response.status));
            }
            return true;
        }
        catch (Exception e)
        {
            notificationData["success"] = false;
            
            // The body is decoded again even when the exception came from the success path, for
            // example a failed Decode; a null result skips the code mapping and keeps the
            // exception's message.
            Dictionary<string, string> responseObject = CogUtil.Decode<Dictionary<string,string>>(response.Text);
            string errorMessage = e.Message;
            
            // Codes arrive as strings, so they are compared as "-1", "-2" and so on rather than as
            // numbers.
            if(responseObject != null && responseObject.ContainsKey("code"))
            {
                string errorCode = responseObject["code"];
                if(errorCode == "-1")
                {
                    errorMessage = "Username already exists. Please try a different name.";
                }
                else if(errorCode == "-2")
                {
                    errorMessage = "E-mail already exists. Request password recovery help at support@game-studio.example.";
                }
                else if(errorCode == "-3")
                {
                    errorMessage = "Invalid username or password. Request password recovery help at support@game-studio.example.";
                }
                else if(errorCode == "-4")
                {
                    errorMessage = "Invalid E-mail. Please make sure you are using a valid e-mail address.";
                }
				else if (errorCode == "-8")
				{
					errorMessage = "Conquest is currently in a private beta. You can request beta access by registering here: www.game-studio.example/";
				}
                else
                {
                    // An unrecognized code keeps the earlier exception message and is only logged.
                    Debug.LogError("[ERROR] Unrecognized Code in error response from Createuser. Code: " + errorCode + " and full text: " + response.Text);
                }
            
            }
            // The dictionary was created fresh for this call, and only the success path adds other
            // keys, so Add cannot hit an existing "error" key here.
            notificationData.Add("error", errorMessage);
            CogNotificationController.Instance.SendNotification("cogAccountCreated", notificationData);
            Debug.LogException(e);
        }
        return false;
    }
}
}
