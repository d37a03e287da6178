/*
 * Reuses SyncCoreDataResponseHandler's processing unchanged under a separate handler type.
 */
using UnityEngine;
using PrivetorNetwork.Client;
using CogNetwork.CoreDataService;

namespace CogNetwork
{
    public class GetCoreDataResponseHandler : SyncCoreDataResponseHandler
	{
		public GetCoreDataResponseHandler() : base()
		{
		
		}
	}
}
