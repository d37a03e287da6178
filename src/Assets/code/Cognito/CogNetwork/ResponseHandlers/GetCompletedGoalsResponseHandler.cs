/*
 * Forwards the goals list from a completed-goals response to cogGoalsRetrieved listeners with
 * success true. A non-200 status is logged and rethrown. The catch block then sends the same
 * notification with success false and the exception message, so subscribers hear about failures on
 * the same channel.
 */
using UnityEngine;
using System.Collections.Generic;
using PrivetorNetwork.Client;
using System;
using JsonFx.Json;
using CogNetwork.AccountService;

namespace CogNetwork
{
	public class GetCompletedGoalsResponseHandler : CogHandler
	{
		public GetCompletedGoalsResponseHandler()
		{
		}
		
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			
			try
			{
				if(response.status == 200)
				{
					GetCompletedGoalsResponse resp = Decode<GetCompletedGoalsResponse>( response );
					data[ "success" ] = true;
					data["goals"] = resp.goals;

					CogNotificationController.Instance.SendNotification( "cogGoalsRetrieved", data );

					return true;
				}
				else
				{
					Debug.LogError( "[ERROR] Response Status: " + response.status + 
					                "Message: " + response.message + 
					                "  Full Text: " + response.Text );

					throw new Exception( GetErrorMessage( response, "network.failedGetCompletedGoals" ) );
				}
			}
			catch ( Exception e )
			{
				// Uses the indexer because success may already be true if sending the success
				// notification threw.
				data[ "success" ] = false;
				data[ "error" ] = e.Message;
				CogNotificationController.Instance.SendNotification( "cogGoalsRetrieved", data );
				Debug.LogException( e );
			}
			
			return false;
		}
	}
}
