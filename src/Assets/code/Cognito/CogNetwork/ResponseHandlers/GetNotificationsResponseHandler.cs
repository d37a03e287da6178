/*
 * Decodes pending notifications and broadcasts them on cogNetworkNotificationsReceived with
 * success true. A non-200 status or a decode failure is logged and reported on the same
 * notification name, so listeners learn of the failure but not its cause.
 */
using UnityEngine;
using System.Collections.Generic;
using PrivetorNetwork.Client;
using JsonFx.Json;
using System;
using CogNetwork.NotificationService;
using CogNetwork.Shared;

namespace CogNetwork
{
	public class GetNotificationsResponseHandler : CogHandler
	{
		public GetNotificationsResponseHandler()
		{
		}
		
		public override bool Process( CogMessage msg, HTTP.Response response )
		{
			try
			{
				if( response.status == 200 )
				{
					GetNotificationsResponse resp = Decode<GetNotificationsResponse>( response );
					
					Dictionary<string, object> data = new Dictionary<string, object>();
					data.Add( "notifications", resp.notifications );
					data.Add( "success", true );
					CogNotificationController.Instance.SendNotification( "cogNetworkNotificationsReceived", data );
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
				// Uses the key-and-value overload to send only success false, with no error
				// message.
				CogNotificationController.Instance.SendNotification( "cogNetworkNotificationsReceived", "success", false );
			}
			
			return false;
		}
	}
}
