/*
 * Converts a deck-list response into CogDeck objects and broadcasts them as
 * cogNetworkNotifyDecksReceived with success true. Non-200 responses are logged and rethrown, so
 * the catch block broadcasts the same notification with success false and the error message.
 */
using UnityEngine;
using System.Collections.Generic;
using PrivetorNetwork.Client;
using JsonFx.Json;
using System;
using CogNetwork.DeckService;

namespace CogNetwork
{
	public class GetDeckListResponseHandler : CogHandler
	{
		public GetDeckListResponseHandler()
		{
		}
		
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();

			try
			{
				if(response.status == 200)
				{
					GetDeckListResponse resp = Decode<GetDeckListResponse>( response );
					
					List<CogDeck> decks = ToCogDeck(resp.decks);
					
					data[ "success" ] = true;
					data.Add( "decks", decks );
					
					CogNotificationController.Instance.SendNotification( "cogNetworkNotifyDecksReceived", data );
					return true;
				}
				else
				{
					Debug.LogError( "[ERROR] Response Status: " + response.status + 
					                "Message: " + response.message + 
					                "  Full Text: " + response.Text );

					throw new Exception( GetErrorMessage( response, "network.failedDeckList" ) );
				}
			}
			catch ( Exception e )
			{
				Debug.LogException( e );
				data[ "success" ] = false;
				data[ "error" ] = e.Message;
				CogNotificationController.Instance.SendNotification( "cogNetworkNotifyDecksReceived", data );
			}
			
			return false;
		}
	
		/// <summary>
		/// Builds one CogDeck per DeckListing, in list order. A null list gives an empty list
		/// instead of failing, so a response with no decks still reports success with zero decks.
		/// </summary>
		private List<CogDeck> ToCogDeck(List<DeckListing> list)
		{
			List<CogDeck> decks = new List<CogDeck>();
			
			if(list != null)
			{
				foreach(DeckListing listing in list)
				{
					decks.Add(new CogDeck(listing));
				}
			}
			
			return decks;
		}
	}
}
