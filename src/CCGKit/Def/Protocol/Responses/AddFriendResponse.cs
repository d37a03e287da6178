/*
 * Response shapes for add-friend, which has no fields, and complete-goals, which has a list of
 * fulfillments.
 */
using System.Collections.Generic;
using CogNetwork.Shared;

namespace CogNetwork.AccountService
{
	public class AddFriendResponse{
	}
	
	public class CompleteGoalsResponse{
		public List<Fulfillment> fulfillments;
	}
}
