/*
 * Decodes the player's entitlements, wraps each one in a CogEntitlement and gives the list to
 * CogStoreController.RefreshEntitlements. It then broadcasts the entitlements as
 * cogNetworkNotifyEntitlementsReceived. Failures are only logged: no failure notification is sent
 * and the method returns false.
 */
using UnityEngine;
using PrivetorNetwork.Client;
using System;
using JsonFx.Json;
using System.Collections.Generic;
using CogNetwork.StoreService;
using CogNetwork.Shared;

namespace CogNetwork
{
	public class GetEntitlementsResponseHandler : CogHandler
	{
		public GetEntitlementsResponseHandler()
		{
		}
		
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			try
			{
				if(response.status == 200)
				{
					GetEntitlementsResponse resp = Decode<GetEntitlementsResponse>( response );
					
					var entitlements = new List<CogEntitlement>();
					foreach(Entitlement entitlementData in resp.entitlements)
					{
						entitlements.Add(new CogEntitlement(entitlementData));
					}

					CogStoreController.Instance.RefreshEntitlements(entitlements);

					Dictionary<string, object> data = new Dictionary<string, object>();
					
					// The notification carries the decoded Entitlement objects, not the
					// CogEntitlement wrappers, and it has no success key.
					data.Add( "entitlements", resp.entitlements );
					
					CogNotificationController.Instance.SendNotification( "cogNetworkNotifyEntitlementsReceived", data );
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
