/*
 * Decodes the inventory, logs its item count and sends the stacks as
 * cogNetworkNotificationInventoryReceived. There is no success key. Failures are only logged: a
 * non-200 status or a decode error sends no notification and returns false.
 */
using UnityEngine;
using System.Collections.Generic;
using PrivetorNetwork.Client;
using System;
using JsonFx.Json;
using CogNetwork.InventoryService;

namespace CogNetwork
{
	public class GetInventoryResponseHandler : CogHandler
	{
		public GetInventoryResponseHandler()
		{
		}
		
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			try
			{
				if(response.status == 200)
				{
					GetInventoryResponse resp = Decode<GetInventoryResponse>( response );
					
					Dictionary<string, object> data = new Dictionary<string, object>();
					data.Add( "stacks", resp.inventory );
					// A null inventory throws here, after the dictionary is built, so no
					// notification goes out.
					Debug.Log("inventory has "+resp.inventory.Count+" items");
					CogNotificationController.Instance.SendNotification( "cogNetworkNotificationInventoryReceived", data );
					return true;
				}
				else
				{
					Debug.LogError( "[ERROR] Response Status: " + response.status + 
					                "Message: " + response.message + 
					                "  Full Text: " + response.Text );

					throw new Exception( GetErrorMessage( response, "network.generalError" ) );
				}
			}
			catch ( Exception e )
			{
				Debug.LogException( e );
			}
			
			return false;
		}
	}
}
