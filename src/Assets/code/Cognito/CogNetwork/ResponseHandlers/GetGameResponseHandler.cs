/*
 * Unpacks a get-game response into a flat dictionary of game fields and sends it as
 * cogGameRetrieved. A 200 with no body or a zero gameId counts as handled but sends nothing. On
 * failure the error body is read for a code. Code -5 shows the update-required modal and stops
 * there. Any other failure sends cogGameRetrieved with success false, the HTTP status, the message
 * and the gameId from the GetGameRequest.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using PrivetorNetwork.Client;
using JsonFx.Json;
using CogNetwork.GameService;

namespace CogNetwork
{
	public class GetGameResponseHandler : CogHandler
	{
		public GetGameResponseHandler()
		{
		}
		
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();

			try
			{
				if(response.status == 200)
				{
					GetGameResponse httpResponse = Decode<GetGameResponse>( response );
					// A null decode or a zero gameId counts as no game: no notification is sent,
					// yet the method still returns true.
					if(httpResponse == null || httpResponse.gameId == 0L)
					{
						//Got response of 200, but didn't have any game data
						Debug.Log("get-game responded with no game data");
						return true;
					}
					
					Debug.Log ( "game msg = " + response.Text );
					
					data[ "gameId" ] = httpResponse.gameId;
					data[ "gameState" ] = httpResponse.gameState;
					data[ "gameDelta" ] = httpResponse.gameDelta;
					data[ "mapId" ] = httpResponse.mapId;
					data[ "gameType" ] = httpResponse.gameType;
					
					// Opponent keys are added only when an opponent exists, so listeners must
					// check for opponentUserId before reading them.
					if(httpResponse.opponent != null)
					{
						data["opponentUserId"] = httpResponse.opponent.userId;
						data["opponentName"] = httpResponse.opponent.name;
						data["opponentHeroId"] = httpResponse.opponent.heroId;
					}
					
					data[ "gameTurn" ] = httpResponse.ordinal;
					data[ "status" ] = httpResponse.status;
					data[ "currentTurn" ] = httpResponse.currentTurn;
					data[ "playerDeckId" ] = httpResponse.deckId;
					data[ "success" ] = true;
					data[ "lastActivity" ] = httpResponse.lastActivity;
					// A null or empty activity string yields a new Activity instead of being
					// decoded.
					data[ "activity" ] = string.IsNullOrEmpty(httpResponse.activity) ? new Activity() : CogUtil.Decode<Activity>(httpResponse.activity);

					data[ "goal" ] = httpResponse.goal;

					data[ "winnerFaction" ] = httpResponse.factionIdWinner;

					data[ "winnerId" ] = httpResponse.userIdWinner;
					
					CogNotificationController.Instance.SendNotification( "cogGameRetrieved", data );
					return true;
				}
				else
				{
					Debug.LogError( "[ERROR] Response Status: " + response.status + 
					                "Message: " + response.message + 
					                "  Full Text: " + response.Text );

					throw new Exception( GetErrorMessage( response, "network.failedGetGame" ) );
				}
			}
			catch ( Exception e )
			{
				// An exception whose message is exactly Game not retrieved is not logged, but it
				// still reaches the failure notification below.
				if(e.Message != "Game not retrieved")
				{
					Debug.LogException( e );	
				}
			
				var errResp = CogUtil.Decode<Dictionary<string, string>>(response.Text);
				if(errResp != null && errResp.ContainsKey("code"))
				{
					var errStatus = errResp["code"];
					//ERROR_NEW_VERSION_REQUIRED
					if(errStatus == "-5")
					{
						CogWindowController.Instance.DisplayUpdateRequiredModal();
						return false; //Don't bother processing this response, they're just going to restart the app after they go to the update link.
					}
				}
				
				data[ "status" ] = response.status;
				data[ "error" ] = e.Message;
				data[ "success" ] = false;
				// The gameId comes from the request because no game data was decoded on this path.
				data[ "gameId" ] = ( msg as GetGameRequest ).gameId;
				
				CogNotificationController.Instance.SendNotification( "cogGameRetrieved", data );
			}
			
			return false;
		}
	}
}
