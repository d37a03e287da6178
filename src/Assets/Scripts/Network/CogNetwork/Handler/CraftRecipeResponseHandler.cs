/*
 * Posts "cogCraftingComplete" after a craft-recipe request. On status 200 the whole decoded reply
 * goes under "item", rather than separate fields. Other statuses and decode failures send success
 * false with an error built from "network.craftingFailed". It returns true only on success.
 */
using System;
using UnityEngine;
using CogNetwork.CardCraftingService;
using System.Collections.Generic;

namespace CogNetwork
{
public class CraftRecipeResponseHandler : CogHandler
{
	public override bool Process (CogMessage msg, HTTP.Response response)
	{
        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        try
        {
            if (response.status == 200)
            {
                CraftRecipeResponse craftRecipeResponse = Decode<CraftRecipeResponse>(response);

                // Listeners get the decoded CraftRecipeResponse object itself, so they depend on
                // its shape directly.
                notificationData["item"] = craftRecipeResponse;
                notificationData["success"] = true;
                
                CogNotificationController.Instance.SendNotification("cogCraftingComplete", notificationData);
                return true;
            }
            else
            {
                Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message + "  Full Text: " + response.Text);
                throw new Exception(GetErrorMessage(response, "network.craftingFailed"));
            }
        }
        catch (Exception e)
        {
            notificationData["success"] = false;
            notificationData["error"] = e.Message;
            CogNotificationController.Instance.SendNotification("cogCraftingComplete", notificationData);
            Debug.LogException(e);
        }
        return false;
    }
	
}
}
