/*
 * Wraps each decoded Product in a CogProduct and stores the list in CogStoreController under the
 * product group from the originating GetProductsRequest. It then sends cogProductsRetrieved with
 * that group and success true. A failure sends the same notification with success false and the
 * error message, but with no group.
 */
using UnityEngine;
using System.Collections.Generic;
using PrivetorNetwork.Client;
using JsonFx.Json;
using CogNetwork.Shared;
using System;

namespace CogNetwork
{
	public class GetProductsResponseHandler : CogHandler
	{
		public GetProductsResponseHandler()
		{
		}
		
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			var data = new Dictionary<string, object>();
			
			try
			{
				if(response.status == 200)
				{
					GetProductsResponse resp = Decode<GetProductsResponse>( response );
					
					var products = new List<CogProduct>();
					foreach(Product product in resp.products)
					{
						products.Add(new CogProduct(product));
					}
					
					var request = msg as GetProductsRequest;
					// groupId is nullable and is narrowed to int before the enum cast. A request
					// with no group makes Value throw, which ends in the failure notification even
					// when the response decoded.
					CogStoreController.Instance.RefreshProductsForGroup((EProductGroup)(int)request.groupId.Value, products);

					data["group"] = (EProductGroup)(int)request.groupId.Value;
					data[ "success" ] = true;
					CogNotificationController.Instance.SendNotification( "cogProductsRetrieved", data );
					return true;
				}
				else
				{
					Debug.LogError( "[ERROR] Response Status: " + response.status +
					                " Message: " + response.message + 
					                "  Full Text: " + response.Text );

					throw new Exception( GetErrorMessage( response, "network.generalError" ) );
				}
			}
			catch ( Exception e )
			{
				Debug.LogException( e );
				data[ "success" ] = false;
				data[ "error" ] = e.Message;
				CogNotificationController.Instance.SendNotification( "cogProductsRetrieved", data );
			}
			
			return false;
		}
	}
}
