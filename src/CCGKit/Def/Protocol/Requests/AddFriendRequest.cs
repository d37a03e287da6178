/*
 * A friend record holding names, ids, rating, ranking and game counts. The Nullable fields may
 * hold null, while ranking and rating always have a value.
 */
using System;

namespace CogNetwork.AccountService
{
	public class Friend{
		public System.Nullable<long> avatarId;
		public System.Nullable<long> dateAcknowledged;
		public System.Nullable<long> favoriteFactionId;
		public System.Nullable<int> gamesPlayed;
		public System.Nullable<int> gamesWon;
		public string name;
		public int ranking;
		public int rating;
		public long userIdSource;
		public long userIdTarget;
		public bool blocked;
	}
}
