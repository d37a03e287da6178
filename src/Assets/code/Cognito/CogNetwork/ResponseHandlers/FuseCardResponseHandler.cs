using UnityEngine;
using System.Collections.Generic;
using PrivetorNetwork.Client;
using System;
using JsonFx.Json;
using CogNetwork.CardCraftingService;

namespace CogNetwork
{
	public class FuseCardResponseHandler : CogHandler
	{
		public FuseCardResponseHandler()
		{
		}
		
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			try
			{
				if(response.status == 200)
				{
					Debug.Log("Fusion Response: " + response.Text);
					FuseCardResponse resp = Decode<FuseCardResponse>( response );
					
					data[ "fusedCard" ] = resp;
					data[ "success" ] = true;

					CogNotificationController.Instance.SendNotification( "cogCardFusionComplete", data );

					return true;
				}
				else
				{
					Debug.LogError( "[ERROR] Response Status: " + response.status + 
					                "Message: " + response.message + 
					                "  Full Text: " + response.Text );

					throw new Exception( GetErrorMessage( response, "network.failedFuse" ) );
				}
			}
			catch ( Exception e )
			{
				data[ "error" ] = e.Message;
				
				//Parse out the actual error code so we can handle the error better
				if(response != null && !string.IsNullOrEmpty(response.Text))
				{
					var errResp = CogUtil.Decode<Dictionary<string, string>>(response.Text);
					if(errResp != null && errResp.ContainsKey("code"))
					{
						var errStatus = errResp["code"];
						//Trying to fuse a card that is already in a deck, we don't disable the cards when doing drag-n-drop
						//So we have to tell them they can't do that.
						if(errStatus == "-7")
						{
							data[ "error" ] = "Fuse Failed: You can not fuse a card that is currently in one of your decks. Please try another card.";
						}
					}
				}
				data[ "success" ] = false;
				CogNotificationController.Instance.SendNotification( "cogCardFusionComplete", data );
				Debug.LogException( e );
			}
			
			return false;
		}
	}
}
