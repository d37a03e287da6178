/*
 * Account-service request messages. Each derives from CogMessage, carries its parameters as public
 * fields, and sets service to a fixed "ams/..." path in its constructor.
 */
using System;
using System.Collections.Generic;
namespace CogNetwork.AccountService
{
	public class AddFriendRequest : CogMessage {
		public string friendKey;
		public System.Nullable<long> friendUserId;
		
		public AddFriendRequest() : base () {
			// service is assigned after base() has run, so this path replaces any value the base
			// constructor may set. All the classes below follow the same pattern.
			service = "ams/add-friend";
		}
	}
	
	public class CompleteGoalsRequest : CogMessage {
		public System.Nullable<long> factionId;
		public List<long> goalIds;

		
		public CompleteGoalsRequest() : base () {
			service = "ams/complete-goals";
		}
	}
	
	public class FriendActionRequest : CogMessage {
		public int action;
		public long friendUserId;
		
		public FriendActionRequest() : base () {
			service = "ams/friend-action";
		}
	}
	
	/// <summary>
	/// GetBlobRequest and GetPendingFriendsCountRequest have no fields of their own, so only the
	/// service path identifies them.
	/// </summary>
	public class GetBlobRequest : CogMessage {
		public GetBlobRequest() : base () {
			service = "ams/get-blob";
		}
	}
	
	public class GetCompletedGoalsRequest : CogMessage {
		public List<long> goalIds;
		public List<long> goalTypeIds;
		public List<long> userGoalIds;
		
		public GetCompletedGoalsRequest() : base () {
			service = "ams/get-completed-goals";
		}
	}
	
	public class GetFriendsRequest : CogMessage {
		/// <summary>
		/// page has no default other than 0, while resultsPerPage and userId may be left null.
		/// </summary>
		public int page;
		public System.Nullable<int> resultsPerPage;
		public System.Nullable<long> userId;
		
		public GetFriendsRequest() : base () {
			service = "ams/get-friends";
		}
	}

	public class GetGoalsChecklistRequest : CogMessage {
		public List<long> goalTypeIds;
		
		public GetGoalsChecklistRequest() : base () {
			service = "ams/get-goals-checklist";
		}
	}
	
	public class GetPendingFriendsCountRequest : CogMessage {
		public GetPendingFriendsCountRequest() : base () {
			service = "ams/get-pending-friends-count";
		}
	}

	/// <summary>
	/// userId is a plain long, so an unset request sends 0.
	/// </summary>
	public class GetProfileRequest : CogMessage {
		public long userId;

		public GetProfileRequest() : base () {
			service = "ams/get-profile";
		}
	}
	
	public class GetValuesRequest : CogMessage {
		public List<string> keys;
		
		public GetValuesRequest() : base () {
			service = "ams/get-values";
		}
	}
	
	public class SelectAvatarRequest : CogMessage {
		public long contentId;
		
		public SelectAvatarRequest() : base () {
			service = "ams/select-avatar";
		}
	}
	
	public class SetBlobRequest : CogMessage {
		public string blob;
		
		public SetBlobRequest() : base () {
			service = "ams/set-blob";
		}
	}
	
	public class SetValuesRequest : CogMessage {
		/// <summary>
		/// The values are given as a string-to-string dictionary, so non-string values must be
		/// converted by the caller first.
		/// </summary>
		public Dictionary<string, string> keyValues;
		
		public SetValuesRequest() : base () {
			service = "ams/set-values";
		}
	}
	
	public class UpdateGoalRequest : CogMessage {
		public long goalId;
		/// <summary>
		/// progress is a float, matching the nullable float progress on UserGoal.
		/// </summary>
		public float progress;
		
		public UpdateGoalRequest() : base () {
			service = "ams/update-goal";
		}
	}
}
