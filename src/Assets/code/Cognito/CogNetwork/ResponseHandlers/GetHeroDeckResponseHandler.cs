/*
 * Handles hero-deck replies exactly like GetDeckResponseHandler, notifying
 * cogNetworkNotifyDeckReceived.
 */
using UnityEngine;
using PrivetorNetwork.Client;
using JsonFx.Json;
using CogNetwork.GetHeroDeck;

namespace CogNetwork
{
	public class GetHeroDeckResponseHandler : GetDeckResponseHandler
	{
		public GetHeroDeckResponseHandler()
		{
		}
	}
}
