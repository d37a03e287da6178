/*
 * Three friend-request notifications, each carrying only a friendId.
 */
using CogNetwork.Shared;

namespace CogNetwork.AccountService 
{
	public class FriendRequestAcceptedNotification{
		public long friendId;
	}
	
	public class FriendRequestReceivedNotification{
		public long friendId;
	}
	
	public class FriendRequestRejectedNotification{
		public long friendId;
	}
}
