/*
 * Turns the get-recipes reply into a "cogRecipesRetrieved" notification. A 200 body is decoded and
 * its recipes are published with success true. Other statuses are thrown into the local catch,
 * which sends success false with the error text and then logs the exception.
 */
using System;
using System.Collections.Generic;

using HTTP;
using CogNetwork;

using CogJsonResponses = CogNetwork.CardCraftingService.GetRecipesResponse;

namespace CogNetwork {
public class GetRecipesResponseHandler : CogHandler
{
	public GetRecipesResponseHandler () {}

	public override bool Process (CogMessage msg, Response response)
	{
		var cogNotificationData = new Dictionary<string, object>();

		try {
			if (response.status == 200) {
				var jsonResponse = this.Decode<CogJsonResponses>(response);
				// The decoded recipes value is stored as is, so a null field reaches listeners as
				// null.
				cogNotificationData["recipes"] = jsonResponse.recipes;

				cogNotificationData["success"] = true;
				CogNotificationController.Instance.SendNotification("cogRecipesRetrieved", cogNotificationData);

				return true;
			} else {
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				throw new Exception(GetErrorMessage (response, "network.failedGetRecipes"));
			}
		} catch(Exception ex) {
			cogNotificationData["success"] = false;
			cogNotificationData["error"] = ex.Message;
			CogNotificationController.Instance.SendNotification("cogRecipesRetrieved", cogNotificationData);
			UnityEngine.Debug.LogException(ex);
		}

		return false;
	}
}
}
