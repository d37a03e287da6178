/*
 * Turns a fulfill-entitlement HTTP response into a cogNetworkNotifyFulfillmentReceived
 * notification. On status 200 the decoded fulfillments are sent both as they are and wrapped in a
 * CogFulfillmentPack, and then a balance refresh is requested. Any other status is logged and
 * rethrown as an exception, so the catch block sends the same notification with success false and
 * the error message.
 */
using UnityEngine;
using System.Collections.Generic;
using PrivetorNetwork.Client;
using System;
using JsonFx.Json;
using CogNetwork.CardCraftingService;
using CogNetwork.GameService;
using CogNetwork.StoreService;
using CogNetwork.AccountService;
using CogNetwork.InventoryService;
using CogNetwork.CoreDataService;
using CogNetwork.DeckService;
using CogNetwork.NotificationService;
using CogNetwork.Shared;

namespace CogNetwork
{
	public class FulfillEntitlementResponseHandler : CogHandler
	{
		public FulfillEntitlementResponseHandler()
		{
		}
		
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			
			try
			{
				if(response.status == 200)
				{
					FulfillEntitlementResponse resp = Decode<FulfillEntitlementResponse>(response);
					
					data[ "success" ] = true;
					data.Add( "fulfillments", resp.fulfillments );
					data.Add( "fulfillmentPack", new CogFulfillmentPack( resp.fulfillments ) );
					
					CogNotificationController.Instance.SendNotification( "cogNetworkNotifyFulfillmentReceived", data );
					
					// Reached only after a successful decode and notification, so a failed
					// fulfillment requests no balance refresh.
					CogPlayerController.RequestBalanceRefresh();

					return true;
				}
				else
				{
					Debug.LogError( "[ERROR] Response Status: " + response.status + 
					                "Message: " + response.message + 
					                "  Full Text: " + response.Text );

					throw new Exception( GetErrorMessage( response, "network.failedFulfillment" ) );
				}
			}
			catch ( Exception e )
			{
				// Uses the indexer because success may already be true if the failure came after
				// decoding.
				data[ "success" ] = false;
				data.Add( "error", e.Message );
				CogNotificationController.Instance.SendNotification( "cogNetworkNotifyFulfillmentReceived", data );
				Debug.LogException( e );
			}
			
			return false;
		}
	}
}
