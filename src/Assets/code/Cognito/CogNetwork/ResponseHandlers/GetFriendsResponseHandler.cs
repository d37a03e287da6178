/*
 * Publishes one page of the friends list as cogNetworkNotifyFriendsListReceived. Each page is
 * tagged with the page number and page size from the originating GetFriendsRequest, plus the count
 * from the response. Non-200 statuses are logged and rethrown. The catch logs the raw body and
 * sends the same notification with success false and the error message.
 */
using UnityEngine;
using System.Collections.Generic;
using PrivetorNetwork.Client;
using System;
using JsonFx.Json;
using CogNetwork.AccountService;

namespace CogNetwork
{
	public class GetFriendsResponseHandler : CogHandler
	{
		public GetFriendsResponseHandler()
		{
		}
		
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();

			try
			{

				if(response.status == 200)
				{
					GetFriendsResponse resp = Decode<GetFriendsResponse>( response );

					// Add parameter so that we know where the data came from
					data[ "friendsPerPage" ] = ( msg as GetFriendsRequest ).resultsPerPage;
					// Both paging values come from the request, not from the response.
					data[ "page" ] = ( msg as GetFriendsRequest ).page;
					data[ "friends" ] = resp.friends;
					data[ "friendsCount" ] = resp.count;
					data[ "success" ] = true;
					CogNotificationController.Instance.SendNotification( "cogNetworkNotifyFriendsListReceived", data );
					return true;
				}
				else
				{
					Debug.LogError( "[ERROR] Response Status: " + response.status + 
					                "Message: " + response.message + 
					                "  Full Text: " + response.Text );

					throw new Exception( GetErrorMessage( response, "network.failedGetFriends" ) );
				}
			}
			catch ( Exception e )
			{
				Debug.LogError("[MG] Full Text: " + response.Text);
			
				data[ "success" ] = false;
				data[ "error" ] = e.Message;
				CogNotificationController.Instance.SendNotification( "cogNetworkNotifyFriendsListReceived", data );
				Debug.LogException( e );
			}
			
			return false;
		}
	}
}
