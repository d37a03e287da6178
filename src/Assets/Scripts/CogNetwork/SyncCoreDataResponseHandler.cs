/*
 * Applies a core-data sync reply and reports which requested content arrived. Process first stores
 * every returned VersionedContent with CogDataManager.Set. A second pass collects the returned
 * ids, names and de-duplicated content type ids, then compares the request's keysAndRevisions
 * against them to list what failed. Everything goes out in one "cogNetworkNotifyContentReceived"
 * notification. On error it instead sends "cogNetworkNotifyContentRequestFailed", carrying the
 * request's keys and whether it was a sync or a get.
 */
using System;
using System.Collections.Generic;

using HTTP;
using CogNetwork;
using CogNetwork.CoreDataService;

using CogJsonResponses = CogNetwork.CoreDataService.SyncCoreDataResponse;

namespace CogNetwork {
public class SyncCoreDataResponseHandler : CogHandler {
	public SyncCoreDataResponseHandler() {}

	public override bool Process (CogMessage msg, Response response)
	{
		try
		{
			if (response.status == 200)
			{
				var jsonResponse = this.Decode<CogJsonResponses>(response);
				var versionedContents = jsonResponse.versionedContent;
				var contentIds = new List<long>();
				var contentUrls = new List<string>();
				var contentTypeIds = new List<long>();
				if (versionedContents != null)
				{
					// All content is stored before any lists are built, so a listener never sees
					// ids for content that was not yet set.
					foreach(VersionedContent versionedContent in versionedContents) {
						CogDataManager.Set (versionedContent);
					}
					foreach(VersionedContent contentVersion in versionedContents)
					{
						contentIds.Add(contentVersion.contentId);
						// The content name is collected here, and the failure check below compares
						// requested names against this list.
						contentUrls.Add(contentVersion.name);

						// gather up the list of content types so we can fire off updates
						foreach (var localContentTypeId in contentVersion.contentTypeIds) {
							// De-duplicates content type ids across entries. For example, entries
							// with types [1,2] and [2,3] give [1,2,3], in first-seen order.
							if (!contentTypeIds.Contains (localContentTypeId)) {
								contentTypeIds.Add (localContentTypeId);
							}
						}
					}
				}

				UnityEngine.Debug.Log ("[MG] Sync Finished: " + response.Text);

				var cogNotificationData = new Dictionary<string, object>();
				cogNotificationData.Add ("contentIds",contentIds);
				cogNotificationData.Add ("contentTypeIds", contentTypeIds);

				var failedContentNames = new List<string>();
				var failedContentIds = new List<long>();
				// Failure detection only applies to SyncCoreDataRequest. For any other message
				// type both failure lists go out empty.
				if(msg is SyncCoreDataRequest)
				{
					var request = msg as SyncCoreDataRequest;
					if(request.keysAndRevisions != null)
					{
						foreach(KeyAndRevision contentIdsAndRevision in request.keysAndRevisions)
						{
							// A requested id that is missing from the response is counted as a
							// failed id. The name is checked only when the id is null or was
							// returned. For example, if the request is {id 7} and {name "x"} and
							// the response has id 7 named "y", then failedContentNames is ["x"]
							// and failedContentIds is empty.
							if(contentIdsAndRevision.contentId != null && !contentIds.Contains((long) contentIdsAndRevision.contentId))
							{
								UnityEngine.Debug.LogWarning("Failed to sync content for " + contentIdsAndRevision.contentId);
								failedContentIds.Add((long) contentIdsAndRevision.contentId);
							} else if(contentIdsAndRevision.name != null && !contentUrls.Contains(contentIdsAndRevision.name))
							{
								UnityEngine.Debug.LogWarning("Failed to sync content for " + contentIdsAndRevision.name);
								failedContentNames.Add(contentIdsAndRevision.name);
							}
						}
					}
				}

				cogNotificationData ["failedContentNames"] = failedContentNames;
				cogNotificationData ["failedContentIds"] = failedContentIds;

				CogNotificationController.Instance.SendNotification("cogNetworkNotifyContentReceived", cogNotificationData);
				
				return true;
			}
			else
			{
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				throw new Exception(GetErrorMessage(response,"network.failedSyncCoreData"));
			}
		}
		catch(Exception ex)	
		{
			UnityEngine.Debug.LogException(ex);

			Dictionary <string, object> notificationData = new Dictionary<string, object>();
			notificationData["status"] = response.status;
			notificationData["error"] = ex.Message;

			// The request's keys are attached so listeners can retry. "type" records which request
			// kind failed.
			if(msg is SyncCoreDataRequest)
			{
				var request = msg as SyncCoreDataRequest;
				notificationData["contentIdsAndRevisions"] = request.keysAndRevisions;
				notificationData["type"] = "sync";
			} else if(msg is GetCoreDataRequest)
			{
				var request = msg as GetCoreDataRequest;
				notificationData["contentIdsAndRevisions"] = request.keysAndRevisions;
				notificationData["type"] = "get";
			} else
			{
				// For other message types the payload carries only status and error.
				UnityEngine.Debug.LogWarning("Invalid message request type");
			}

			CogNotificationController.Instance.SendNotification("cogNetworkNotifyContentRequestFailed", notificationData);
		}

		return false;
	}
}
}
