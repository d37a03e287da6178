/*
 * Handles the purchase-product reply. On status 200 it wraps the decoded fulfillment in a
 * CogFulfillmentPack and publishes it with success true on "cogPurchaseProductsCompleted", then
 * asks CogPlayerController to refresh the balance. Other statuses or exceptions publish the same
 * notification with success false and the error text.
 */
using System;
using System.Collections.Generic;

using HTTP;
using CogNetwork;

using CogJsonResponses = CogNetwork.StoreService.PurchaseProductResponse;

namespace CogNetwork {
public class PurchaseProductResponseHandler : CogHandler{
	
	public PurchaseProductResponseHandler(){}
	
	public override bool Process(CogMessage msg, Response response){
		Dictionary<string, object> cogNotificationData = new Dictionary<string, object>();
		
		try{
			if (response.status == 200){
				var jsonResponse = this.Decode<CogJsonResponses>(response);
				cogNotificationData.Add("success", true);
				// The decoded fulfillment is handed to the CogFulfillmentPack constructor, and
				// listeners receive the resulting object.
				cogNotificationData.Add("fulfillmentPack", new CogFulfillmentPack(jsonResponse.fulfillment));

				CogNotificationController.Instance.SendNotification("cogPurchaseProductsCompleted", cogNotificationData);
				// Called only after a successful purchase, once listeners have been notified. A
				// failed purchase triggers no balance refresh.
				CogPlayerController.RequestBalanceRefresh();
				
				return true;
			}else{
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				throw new Exception(GetErrorMessage(response,"network.failedPurchase"));
			}
		}
		catch(Exception ex)	{
			cogNotificationData.Add("success", false);
			cogNotificationData.Add("error", ex.Message);
			CogNotificationController.Instance.SendNotification("cogPurchaseProductsCompleted", cogNotificationData);
			UnityEngine.Debug.LogException(ex);
		}

		return false;
	}
}
}
