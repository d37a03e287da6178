/*
 * Decodes a single deck response straight into a CogDeck and sends it as
 * cogNetworkNotifyDeckReceived. The status line is logged inside the catch block, so a decode
 * failure on a 200 also logs status, message and body. The failure notification carries success
 * false and the error message.
 */
using UnityEngine;
using System.Collections.Generic;
using PrivetorNetwork.Client;
using JsonFx.Json;
using System;
using CogNetwork.DeckService;

namespace CogNetwork
{
	public class GetDeckResponseHandler : CogHandler
	{
		public GetDeckResponseHandler()
		{
		}
		
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			try
			{
				if(response.status == 200)
				{
					CogDeck resp = Decode<CogDeck>( response );
	
					Dictionary<string, object> data = new Dictionary<string, object>();
					data[ "deck" ] = resp;
					data[ "success" ] = true;
					CogNotificationController.Instance.SendNotification( "cogNetworkNotifyDeckReceived", data );
					return true;
				}
				else
				{
					throw new Exception( GetErrorMessage( response, "network.generalError" ) );
				}
			}
			catch ( Exception e )
			{
				Debug.LogException( e );
				
				Debug.LogError( "[ERROR] Response Status: " + response.status + 
				                "Message: " + response.message + 
				                "  Full Text: " + response.Text );
				
				// A new dictionary is built here because the success dictionary exists only inside
				// the try block.
				var data = new Dictionary<string, object>();
				data["success"] = false;
				data["error"] = e.Message;
				
				CogNotificationController.Instance.SendNotification( "cogNetworkNotifyDeckReceived", data );
			}
			
			return false;
		}
	}
}
