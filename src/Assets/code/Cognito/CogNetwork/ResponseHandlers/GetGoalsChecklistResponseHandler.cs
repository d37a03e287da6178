/*
 * Decodes the goals checklist and passes its items to cogGoalsChecklistRetrieved listeners under
 * goalChecklist with success true. A non-200 status is logged and rethrown. The catch then sends
 * the same notification with success false and the exception message.
 */
using UnityEngine;
using System.Collections.Generic;
using PrivetorNetwork.Client;
using System;
using JsonFx.Json;
using CogNetwork.AccountService;

namespace CogNetwork
{
	public class GetGoalsChecklistResponseHandler : CogHandler
	{
		public GetGoalsChecklistResponseHandler()
		{
		}
		
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			try
			{
				if(response.status == 200)
				{
					// Logged before decoding, so the raw body is visible even when decoding fails.
					Debug.Log("[bjo] response text: " + response.Text);
					GetGoalsChecklistResponse resp = Decode<GetGoalsChecklistResponse>( response );
					data[ "success" ] = true;
					data["goalChecklist"] = resp.goalChecklistItems;

					CogNotificationController.Instance.SendNotification( "cogGoalsChecklistRetrieved", data );
	
					return true;
				}
				else
				{
					Debug.LogError( "[ERROR] Response Status: " + response.status + 
					                "Message: " + response.message + 
					                "  Full Text: " + response.Text );

					throw new Exception( GetErrorMessage( response, "network.failedGetGoals" ) );
				}
			}
			catch ( Exception e )
			{
				// The indexer overwrites a success true left behind if sending the success
				// notification threw.
				data[ "success" ] = false;
				data[ "error" ] = e.Message;
				CogNotificationController.Instance.SendNotification( "cogGoalsChecklistRetrieved", data );
				Debug.LogException( e );
			}
			
			return false;
		}
	}
}
