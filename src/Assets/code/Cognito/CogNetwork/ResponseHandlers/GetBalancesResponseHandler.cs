/*
 * Decodes a balances reply, copies currency 1 into the player's crystal total and currency 2 into
 * the coin total, and sends "cogBalancesRetrieved" with the balances and how much each total
 * changed. A non-200 status or any thrown error sends the same notification with success false and
 * the error text.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PrivetorNetwork.Client;
using JsonFx.Json;
using CogNetwork.StoreService;

namespace CogNetwork
{
	public class GetBalancesResponseHandler : CogHandler
	{
		public GetBalancesResponseHandler()
		{
		}
		
		public override bool Process(CogMessage msg, HTTP.Response response)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();

			try
			{
				if(response.status == 200)
				{
					GetBalancesResponse resp = Decode<GetBalancesResponse>( response );
					data[ "balances" ] = resp.balances;
					data[ "success" ] = true;

					// The old totals are kept to report the change: 100 coins before and 150 after
					// gives coinsAdded 50, and a drop gives a negative number.
					int oldCoins = CogPlayerController.Instance.GetTotalCoins();
					int oldCrystals = CogPlayerController.Instance.GetTotalCrystals();
					foreach(Balance balance in resp.balances)
					{
						// Other currency ids are ignored, and if an id repeats, its last amount is
						// the one kept.
						switch (balance.currencyId)
						{
							case 1L:
							{
								CogPlayerController.Instance.SetTotalCrystals(balance.amount);
								break;
							}
							case 2L:
							{
								CogPlayerController.Instance.SetTotalCoins(balance.amount);
								break;
							}
						}
					}
					data["coinsAdded"] = CogPlayerController.Instance.GetTotalCoins() - oldCoins;
					data["crystalsAdded"] = CogPlayerController.Instance.GetTotalCrystals() - oldCrystals;
					
					CogNotificationController.Instance.SendNotification( "cogBalancesRetrieved", data );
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
				data[ "success" ] = false;
				data.Add( "error", e.Message );
				CogNotificationController.Instance.SendNotification( "cogBalancesRetrieved", data );
				
				Debug.LogException( e );
			}
			
			return false;
		}
	}
}
