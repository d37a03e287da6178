/*
 * Reads the number of pending friend requests and sends it as count on
 * cogPendingFriendsCountRetrieved with success true. Non-200 statuses are logged and rethrown. The
 * catch then sends the same notification with success false and the error message.
 */
using UnityEngine;
using System.Collections.Generic;
using PrivetorNetwork.Client;
using JsonFx.Json;
using CogNetwork.AccountService;
using System;

namespace CogNetwork
{
	public class GetPendingFriendsCountResponseHandler : CogHandler
	{		
		public GetPendingFriendsCountResponseHandler()
		{
		}
		
		public override bool Process( CogMessage msg, HTTP.Response response )
		{
			var responseData = new Dictionary<string, object>();
			try
			{	
				if( response.status == 200 )
				{
					GetPendingFriendsCountResponse resp = Decode<GetPendingFriendsCountResponse>( response );
					
					responseData.Add( "count", resp.count );
					responseData.Add( "success", true );

					CogNotificationController.Instance.SendNotification( "cogPendingFriendsCountRetrieved", responseData );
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
				// Uses the indexer, not Add: if the success notification threw, success is already
				// in the dictionary and Add would throw again inside the catch.
				responseData["success"] = false;
				responseData["error"] = e.Message;

				CogNotificationController.Instance.SendNotification( "cogPendingFriendsCountRetrieved", responseData);
			}

			return false;
		}
	}
}
