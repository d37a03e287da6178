/*
 * Goal-related data: a checklist item pairs a Goal with an optional count, and a user goal adds an
 * id, an optional completion date and optional progress.
 */
using System;
using CogNetwork.Shared;

namespace CogNetwork.AccountService
{
	public class GoalChecklistItem{
		public System.Nullable<long> count;
		public Goal goal;
	}

	public class UserGoal{
		public System.Nullable<long> dateCompleted;
		public Goal goal;
		public long id;
		public System.Nullable<float> progress;
	}
}
