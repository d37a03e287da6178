/*
 * Groups decoded product details by productId and refreshes the store once for each product. It
 * then sends cogProductDetailsRetrieved with no payload. Failures are only logged and return
 * false, and no notification is sent for them.
 */
using UnityEngine;
using System.Collections.Generic;
using CogNetwork.Shared;
using PrivetorNetwork.Client;
using JsonFx.Json;
using System;

namespace CogNetwork
{
	public class GetProductDetailResponseHandler : CogHandler
	{
		public GetProductDetailResponseHandler()
		{
		}
	
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			try
			{
				if(response.status == 200)
				{
					GetProductDetailResponse resp = Decode<GetProductDetailResponse>(response);
					
					//Break apart the details into their separate product lists by id.
					var detailsById = new Dictionary<long, List<CogProductDetail>>();
					// Records ids in first-seen order, so products are refreshed in response
					// order; enumerating the dictionary alone does not guarantee any order.
					var productIds = new List<long>();
					
					foreach(ProductDetail detail in resp.productDetails)
					{
						var cogProductDetail = new CogProductDetail(detail);
						long productId = cogProductDetail.productId;
						
						if(!detailsById.ContainsKey(productId))
						{
							detailsById.Add(productId, new List<CogProductDetail>());
							productIds.Add(productId);
						}
						
						// Example: details for products 5, 7, 5 give 5 with two details and 7 with
						// one, and RefreshDetailsForProduct is then called for 5 and then for 7.
						detailsById[productId].Add(cogProductDetail);
					}
					
					//Now for each product list in the details, refresh the details of products of the same id.
					foreach(long productId in productIds)
					{
						CogStoreController.Instance.RefreshDetailsForProduct(productId, detailsById[productId]);
					}
					
					CogNotificationController.Instance.SendNotification( "cogProductDetailsRetrieved");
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
