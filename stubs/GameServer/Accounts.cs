// Part of the stand-in for the game's server: accounts, profiles, friends, goals and values (ams/), events (as/).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public sealed partial class Server
	{
		#region Sign in
		[Path("ams/authenticate", true)]
		Reply Authenticate(Call c)
		{
			if (OldClient(c, State.RequiredLoginVersion) is Reply old) return old;
			string name = c.S("name") ?? "";
			Account a = State.FindUser(name) ?? State.Accounts.FirstOrDefault(x => !string.IsNullOrEmpty(x.Email) && string.Equals(x.Email, name, StringComparison.OrdinalIgnoreCase));
			if (a == null || a.Password != c.S("password")) return Fail(401, "Invalid username or password", "-3");
			string token = Guid.NewGuid().ToString("N");
			a.Tokens.Add(token);
			return Ok(new { token, userId = a.Id, name = a.Name, hasInitialDeck = a.Decks.Count > 0 });
		}

		[Path("ams/create-user", true)]
		Reply CreateUser(Call c)
		{
			string name = (c.S("name") ?? "").Trim(), password = c.S("password"), email = (c.S("email") ?? "").Trim();
			if (name.Length == 0 || string.IsNullOrEmpty(password)) return Fail(400, "A name and a password are needed", "-3");
			if (email.Length > 0 && !email.Contains("@")) return Fail(400, "Invalid e-mail", "-4");
			if (State.FindUser(name) != null) return Fail(400, "That name is taken", "-1");
			if (email.Length > 0 && State.Accounts.Any(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase))) return Fail(400, "That e-mail is taken", "-2");
			Account account = new Account { Id = State.NewId(), Name = name, Password = password, Email = email };
			State.Accounts.Add(account);
			return Ok(new { userId = account.Id });
		}

		[Path("ams/get-balances")]
		Reply GetBalances(Call c)
		{
			return Ok(new { balances = new[] { State.Crystals, State.Coins }.Select(id => new { currencyId = id, amount = c.User.Balance(id) }) });
		}
		#endregion

		#region Profile
		[Path("ams/get-profile")]
		Reply GetProfile(Call c)
		{
			Account u = c.L("userId") != 0 ? State.User(c.L("userId")) : c.User;
			if (u == null) return Fail(400, "No such player");
			(int rankedPlayed, int rankedWon, int rankedForfeited) = State.Stats(u, 1, 101);
			(int friendlyPlayed, int friendlyWon, int friendlyForfeited) = State.Stats(u, 2, 102);
			(int botPlayed, int botWon, int botForfeited) = State.Stats(u, 3);
			return Ok(new
			{
				userId = u.Id, ranking = State.Rank(u), rating = u.Rating, level = State.PlayerLevel(u), topRanked = State.Rank(u),
				rankedGamesPlayed = rankedPlayed, rankedGamesWon = rankedWon, rankedGamesForfeited = rankedForfeited,
				friendlyGamesPlayed = friendlyPlayed, friendlyGamesWon = friendlyWon, friendlyGamesForfeited = friendlyForfeited,
				botGamesPlayed = botPlayed, botGamesWon = botWon, botGamesForfeited = botForfeited,
				friendCount = State.Friendships.Count(f => f.Acknowledged != null && (f.SourceId == u.Id || f.TargetId == u.Id)),
				factionExperience = new long[] { 1, 2, 3 }.Select(f => new { factionId = f, experience = u.Experience.GetValueOrDefault(f), level = State.FactionLevel(u.Experience.GetValueOrDefault(f)) }),
				avatarId = u.AvatarId, favoriteHeroId = u.HeroId, favoriteFactionId = u.FactionId, hasInitialDeck = u.Decks.Count > 0
			});
		}

		[Path("ams/select-avatar")]
		Reply SelectAvatar(Call c)
		{
			Item avatar = State.Content.Get(c.L("contentId"));
			if (avatar == null || !avatar.Is(13)) return Fail(400, "No such avatar");
			string card = avatar.Name.Replace("AVATAR:", "");
			if (!c.User.Avatars.Contains(avatar.Id) && !c.User.Cards.Any(x => State.Content.Get(x.ItemId)?.Name == card)) return Fail(403, "That avatar is not in the collection");
			c.User.AvatarId = avatar.Id;
			return Ok(Empty);
		}
		#endregion

		#region Friends
		object FriendJson(Friendship f, Account viewer)
		{
			Account other = State.User(f.SourceId == viewer.Id ? f.TargetId : f.SourceId);
			(int played, int won, int forfeited) = State.Stats(other, 1, 2, 3, 101, 102);
			return new
			{
				userIdSource = f.SourceId, userIdTarget = f.TargetId, name = other.Name, ranking = State.Rank(other), rating = other.Rating,
				avatarId = other.AvatarId, dateAcknowledged = f.Acknowledged, favoriteFactionId = other.FactionId, gamesPlayed = played, gamesWon = won, blocked = false
			};
		}

		Friendship FriendshipWith(long a, long b)
		{
			return State.Friendships.FirstOrDefault(f => (f.SourceId == a && f.TargetId == b) || (f.SourceId == b && f.TargetId == a));
		}

		[Path("ams/get-friends")]
		Reply GetFriends(Call c)
		{
			Account u = c.L("userId") != 0 ? State.User(c.L("userId")) : c.User;
			if (u == null) return Fail(400, "No such player");
			List<Friendship> all = State.Friendships.Where(f => f.SourceId == u.Id || f.TargetId == u.Id).ToList();
			int perPage = (int)(c.NL("resultsPerPage") ?? Math.Max(all.Count, 1));
			return Ok(new { count = (long)all.Count, friends = all.Skip((int)c.L("page") * perPage).Take(perPage).Select(f => FriendJson(f, u)) });
		}

		[Path("ams/add-friend")]
		Reply AddFriend(Call c)
		{
			Account friend = c.NL("friendUserId") is long id ? State.User(id) : State.FindUser(c.S("friendKey") ?? "");
			if (friend == null) return Fail(400, "No player has that name");
			if (friend == c.User) return Fail(400, "You cannot befriend yourself");
			if (FriendshipWith(c.User.Id, friend.Id) != null) return Fail(409, "Already friends or invited");
			State.Friendships.Add(new Friendship { SourceId = c.User.Id, TargetId = friend.Id });
			State.Notify(friend.Id, "FriendRequestReceivedNotification", new { friendId = c.User.Id });
			return Ok(Empty);
		}

		// action 1 accept, 2 decline, 3 remove
		[Path("ams/friend-action")]
		Reply FriendAction(Call c)
		{
			long other = c.L("friendUserId"), action = c.L("action");
			Friendship f = FriendshipWith(c.User.Id, other);
			if (f == null) return Fail(400, "No such friend");
			if (action == 1 || action == 2)
			{
				if ((f.TargetId != c.User.Id && action == 1) || f.Acknowledged != null) return Fail(400, "No invitation to answer");
				if (action == 1) f.Acknowledged = State.Now;
				else State.Friendships.Remove(f);
				State.Notify(other, action == 1 ? "FriendRequestAcceptedNotification" : "FriendRequestRejectedNotification", new { friendId = c.User.Id });
			}
			else if (action == 3) State.Friendships.Remove(f);
			else return Fail(400, "Unknown action");
			return Ok(Empty);
		}

		[Path("ams/get-pending-friends-count")]
		Reply GetPendingFriendsCount(Call c)
		{
			return Ok(new { count = (long)State.Friendships.Count(f => f.TargetId == c.User.Id && f.Acknowledged == null) });
		}
		#endregion

		#region Goals
		[Path("ams/complete-goals")]
		Reply CompleteGoals(Call c)
		{
			List<GoalDef> goals = c.Ls("goalIds").Select(id => State.Content.Goals.FirstOrDefault(g => g.Id == id)).ToList();
			if (goals.Contains(null)) return Fail(400, "No such goal");
			return Ok(new { fulfillments = goals.Select(g => State.CompleteGoal(c.User, g)).Where(f => f != null).ToList() });
		}

		[Path("ams/get-completed-goals")]
		Reply GetCompletedGoals(Call c)
		{
			List<long> ids = c.Ls("goalIds"), types = c.Ls("goalTypeIds"), userGoalIds = c.Ls("userGoalIds");
			return Ok(new
			{
				goals = c.User.Goals.Select(g => (g, def: State.Content.Goals.First(d => d.Id == g.GoalId)))
					.Where(x => (ids.Count == 0 || ids.Contains(x.def.Id)) && (types.Count == 0 || types.Contains(x.def.TypeId)) && (userGoalIds.Count == 0 || userGoalIds.Contains(x.g.Id)))
					.Select(x => new { id = x.g.Id, goal = x.def.Json(), dateCompleted = x.g.DateCompleted, progress = (float?)x.g.Progress }).ToList()
			});
		}

		[Path("ams/get-goals-checklist")]
		Reply GetGoalsChecklist(Call c)
		{
			List<long> types = c.Ls("goalTypeIds");
			return Ok(new
			{
				goalChecklistItems = State.Content.Goals.Where(g => types.Count == 0 || types.Contains(g.TypeId))
					.Select(g => new { goal = g.Json(), count = (long?)(c.User.Goals.FirstOrDefault(u => u.GoalId == g.Id)?.Count ?? 0) }).ToList()
			});
		}
		#endregion

		#region Values, events
		[Path("ams/get-values")]
		Reply GetValues(Call c)
		{
			// every key asked for; an unset one answers null
			return Ok(new { keyValues = c.Ss("keys").Distinct().ToDictionary(k => k, k => c.User.Values.GetValueOrDefault(k)) });
		}

		[Path("ams/set-values")]
		Reply SetValues(Call c)
		{
			foreach (KeyValuePair<string, JsonNode> pair in c["keyValues"] as JsonObject ?? new JsonObject()) c.User.Values[pair.Key] = pair.Value?.ToString();
			return Ok(Empty);
		}

		[Path("as/submit-event", true)]
		Reply SubmitEvent(Call c)
		{
			State.Events.Add(new Event { UserId = c.User?.Id ?? 0, Name = c.S("eventTypeName"), Data = c.Json as JsonObject });
			return Ok(Empty);
		}
		#endregion
	}
}
