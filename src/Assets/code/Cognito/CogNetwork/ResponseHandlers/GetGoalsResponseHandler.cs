/*
 * Decodes the goal definitions and sends them as goals on cogGoalTypesRetrieved with success true.
 * A non-200 status is logged and rethrown. The catch then sends the same notification with success
 * false and the exception message.
 */
using UnityEngine;
using System.Collections.Generic;
using PrivetorNetwork.Client;
using System;
using JsonFx.Json;
using CogNetwork.CoreDataService;

namespace CogNetwork
{
	public class GetGoalsResponseHandler : CogHandler
	{
		public GetGoalsResponseHandler()
		{
		}
		
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			
			try
			{
				if(response.status == 200)
				{
					GetGoalsResponse resp = Decode<GetGoalsResponse>( response );
					data[ "success" ] = true;
					data["goals"] = resp.goals;

					// The notification name differs from the completed-goals handler's
					// cogGoalsRetrieved, so the two replies reach separate listeners.
					CogNotificationController.Instance.SendNotification( "cogGoalTypesRetrieved", data );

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
				data[ "success" ] = false;
				data[ "error" ] = e.Message;
				CogNotificationController.Instance.SendNotification( "cogGoalTypesRetrieved", data );
				Debug.LogException( e );
			}
			
			return false;
		}
	}
}
