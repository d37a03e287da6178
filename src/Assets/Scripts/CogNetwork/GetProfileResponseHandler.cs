/*
 * Turns the get-profile HTTP reply into a "cogProfileRetrieved" notification whose payload is a
 * string-keyed dictionary. Process decodes a 200 body into the profile response type, copies its
 * fields into the dictionary, and returns true. Any other status is logged and thrown, so the
 * single catch block sends the same notification with success false and the exception text under
 * "error". Listeners get one notification per call either way and tell the outcome from the
 * "success" entry.
 */
using System;
using System.Collections.Generic;
using HTTP;

using CogJsonResponses = CogNetwork.AccountService.GetProfileResponse;
using CogNetwork;

namespace CogNetwork {
public class GetProfileResponseHandler : CogHandler {
	public GetProfileResponseHandler () {
	}

	/// <summary>
	/// Returns true only when the status is 200 and every step up to and including the notification
	/// finished without throwing. The msg argument is not read.
	/// </summary>
	public override bool Process (CogMessage msg, Response response) {
		Dictionary <string,object> notificationDict = new Dictionary<string, object >();
		
		try
		{
			if(response.status == 200)
			{
				CogJsonResponses profileResponse = this.Decode<CogJsonResponses>(response);
				
				notificationDict["success"] = true;
				notificationDict["userId"] = profileResponse.userId;
				notificationDict["ranking"] = profileResponse.ranking;
				// Optional entries such as topRanked are left out entirely when null, so listeners
				// must check for the key rather than expect a null value.
				if(profileResponse.topRanked != null)
				{
					notificationDict["topRanked"] = profileResponse.topRanked;
				}
				notificationDict["rating"] = profileResponse.rating;
				// Game and friend counts are always present: a null count is stored as 0. A
				// response with no friendlyGamesPlayed therefore reads back as 0, not as a missing
				// key.
				if(profileResponse.friendlyGamesPlayed == null)
					notificationDict["friendlyGamesPlayed"] = 0;
				else
					notificationDict["friendlyGamesPlayed"] = profileResponse.friendlyGamesPlayed;
				if(profileResponse.friendlyGamesWon == null)
					notificationDict["friendlyGamesWon"] = 0;
				else
					notificationDict["friendlyGamesWon"] = profileResponse.friendlyGamesWon;
				if(profileResponse.friendlyGamesForfeited == null)
					notificationDict["friendlyGamesForfeited"] = 0;
				else
					notificationDict["friendlyGamesForfeited"] = profileResponse.friendlyGamesForfeited;
				if(profileResponse.rankedGamesPlayed == null)
					notificationDict["rankedGamesPlayed"] = 0;
				else
					notificationDict["rankedGamesPlayed"] = profileResponse.rankedGamesPlayed;
				if(profileResponse.rankedGamesWon == null)
					notificationDict["rankedGamesWon"] = 0;
				else
					notificationDict["rankedGamesWon"] = profileResponse.rankedGamesWon;
				if(profileResponse.rankedGamesForfeited == null)
					notificationDict["rankedGamesForfeited"] = 0;
				else
					notificationDict["rankedGamesForfeited"] = profileResponse.rankedGamesForfeited;
				if(profileResponse.botGamesPlayed == null)
					notificationDict["botGamesPlayed"] = 0;
				else
					notificationDict["botGamesPlayed"] = profileResponse.botGamesPlayed;
				if(profileResponse.botGamesWon == null)
					notificationDict["botGamesWon"] = 0;
				else
					notificationDict["botGamesWon"] = profileResponse.botGamesWon;
				if(profileResponse.botGamesForfeited == null)
					notificationDict["botGamesForfeited"] = 0;
				else
					notificationDict["botGamesForfeited"] = profileResponse.botGamesForfeited;
				notificationDict["level"] = profileResponse.level;
				if(profileResponse.friendCount == null)
					notificationDict["friendCount"] = 0;
				else
					notificationDict["friendCount"] = profileResponse.friendCount;
				
				// As with topRanked, these four keys appear only when the response carries a
				// value.
				if(profileResponse.factionExperience != null)
				{
					notificationDict["factionExperience"] = profileResponse.factionExperience;
				}

				if(profileResponse.avatarId != null)
				{
					notificationDict["avatarId"] = profileResponse.avatarId;
				}

				if(profileResponse.favoriteHeroId != null)
				{
					notificationDict["favoriteHeroId"] = profileResponse.favoriteHeroId;
				}

				if(profileResponse.favoriteFactionId != null)
				{
					notificationDict["favoriteFactionId"] = profileResponse.favoriteFactionId;
				}
				
				UnityEngine.Debug.Log("[mg] Full Profile: " + response.Text);
				CogNotificationController.Instance.SendNotification("cogProfileRetrieved", notificationDict);

				return true;
			}
			else
			{
				UnityEngine.Debug.LogError("[ERROR] Response Status: " + response.status + "Message: " + response.message +  "  Full Text: " + response.Text);
				// Throwing into the local catch sends non-200 replies through the same failure
				// notification as decode errors. The message comes from GetErrorMessage with this
				// handler's key.
				throw new Exception(GetErrorMessage(response,"network.failedGetProfile"));
			}
		}
		catch(Exception ex)	
		{
			UnityEngine.Debug.LogException(ex);
			// Overwrites the true set at the top of the success path, since the failure may come
			// after that point.
			notificationDict["success"] = false;
			notificationDict["error"] = ex.Message;
			CogNotificationController.Instance.SendNotification("cogProfileRetrieved", notificationDict);
		}
		
		return false;
	}
}
}
