/*
 * Decodes a checklist response, wraps every ChecklistItem in a CogChecklistItem and hands the
 * whole list to CogChecklistController.RefreshLists. No notification is sent in either case: a
 * non-200 status or a decode failure is only logged, and the method returns false.
 */
using UnityEngine;
using System.Collections.Generic;
using PrivetorNetwork.Client;
using System;
using JsonFx.Json;
using CogNetwork.CoreDataService;
using CogNetwork.InventoryService;

namespace CogNetwork
{
	public class GetChecklistResponseHandler : CogHandler
	{
		public GetChecklistResponseHandler()
		{
		}
		
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			try
			{
				if(response.status == 200)
				{
					GetChecklistResponse resp = Decode<GetChecklistResponse>( response );
					List<CogChecklistItem> checklistItems = new List<CogChecklistItem>();
					// A null checklist throws here and ends in the catch block, so RefreshLists is
					// not called.
					foreach (ChecklistItem item in resp.checklist)
					{
						checklistItems.Add(new CogChecklistItem(item));
					}

					CogChecklistController.Instance.RefreshLists(checklistItems);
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
			}
			
			return false;
		}
	}
}
