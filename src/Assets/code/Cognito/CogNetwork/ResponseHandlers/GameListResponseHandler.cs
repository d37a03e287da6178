/*
 * Relays a game-list response as a cogGamesListRetrieved notification carrying the games, the
 * challenges and the open flag copied from the originating GameListRequest. A non-200 status is
 * logged and turned into an exception, so success and failure both reach listeners on the same
 * notification. A failure carries the HTTP status and the error message.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using PrivetorNetwork.Client;
using JsonFx.Json;
using CogNetwork.GameService;

namespace CogNetwork
{
	public class GameListResponseHandler : CogHandler
	{
		public GameListResponseHandler()
		{
		}
		
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();

			try
			{
				if(response.status == 200)
				{
					GameListResponse httpResponse = Decode<GameListResponse>( response );
					
					//GameListRequest
					var request = msg as GameListRequest;
					// Echoed from the request, so listeners can tell which kind of list this reply
					// answers.
					data[ "open" ] = request.open;
					
					data[ "games" ] = httpResponse.games;
					data[ "challenges" ] = httpResponse.challenges;
					data[ "success" ] = true;
					CogNotificationController.Instance.SendNotification( "cogGamesListRetrieved", data );
					return true;
				}
				else
				{
					Debug.LogError( "[ERROR] Response Status: " + response.status + 
					                "Message: " + response.message + 
					                "  Full Text: " + response.Text );

					throw new Exception( GetErrorMessage( response, "network.failedGameList" ) );
				}
			}
			catch ( Exception e )
			{
				Debug.LogException( e );
				
				data[ "status" ] = response.status;
				data[ "error" ] = e.Message;
				data[ "success" ] = false;
				CogNotificationController.Instance.SendNotification( "cogGamesListRetrieved", data );
				
				Debug.LogException( e );
			}
			
			return false;
		}
	}
}
