// Part of the stand-in for the game's server: games and rankings (gs/), matchmaking, challenges and bot games (mms/), notifications (ns/).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public sealed partial class Server
	{
		const int Ranked = 1, Friendly = 2, Bot = 3, RankedTimed = 101, FriendlyTimed = 102;

		#region Helpers
		static bool IsRanked(Game g) { return g.TypeId == Ranked || g.TypeId == RankedTimed; }
		static bool IsTimed(Game g) { return g.TypeId == RankedTimed || g.TypeId == FriendlyTimed; }

		// the player's side for a hero (the "deckId" the client sends is the hero id) or a deck id
		static Player PlayerFor(Account a, long heroOrDeckId)
		{
			Deck deck = a.Decks.FirstOrDefault(d => d.HeroId == heroOrDeckId) ?? a.Decks.FirstOrDefault(d => d.Id == heroOrDeckId);
			return deck == null ? null : new Player { UserId = a.Id, DeckId = deck.Id, HeroId = deck.HeroId };
		}

		// the first player moves first; the map is that of the second player's faction
		Game NewGame(int type, Player first, Player second)
		{
			Game g = new Game { Id = State.NewId(), TypeId = type, Created = State.Now, Modified = State.Now, MapId = State.MapFor(second.HeroId) };
			g.Players.Add(first);
			g.Players.Add(second);
			State.Games.Add(g);
			return g;
		}

		Game MyGame(Call c)
		{
			Game g = State.Games.FirstOrDefault(x => x.Id == c.L("gameId"));
			return g != null && g.Of(c.User.Id) != null ? g : null;
		}

		// an ended game is this player's move until acknowledged (the listing offers Play to see the end)
		static bool IsCurrent(Game g, long userId)
		{
			return g.Ended ? !g.Of(userId).Acknowledged : g.TypeId == Bot || g.Players[g.Current].UserId == userId;
		}

		// 1 open, 2 closed, 3 pending closed, 4 pending forfeited (ended, not yet acknowledged by this player)
		static int Status(Game g, long userId)
		{
			return !g.Ended ? 1 : g.Of(userId).Acknowledged ? 2 : g.ForfeitedBy != null ? 4 : 3;
		}

		long? WinnerFaction(Game g)
		{
			Player winner = g.WinnerId == null ? null : g.Of(g.WinnerId.Value);
			return winner == null ? null : State.FactionOf(State.Content.Get(winner.HeroId));
		}

		string OpponentName(Player p)
		{
			return State.User(p.UserId)?.Name ?? State.Content.Get(p.HeroId)?.Name ?? "Bot";
		}

		object GoalJson(Game g)
		{
			return g.GoalId == null ? null : State.Content.Goals.FirstOrDefault(x => x.Id == g.GoalId)?.Json();
		}

		object Listing(Game g, Account viewer)
		{
			Account opponent = State.User(g.Other(viewer.Id).UserId);
			return new
			{
				gameId = g.Id, dateCreated = g.Created, dateModified = g.Modified, opponent = opponent?.Name, opponentFacebookId = (string)null,
				avatarId = opponent?.AvatarId, factionIdWinner = WinnerFaction(g), gameType = new { id = g.TypeId }, goal = GoalJson(g), mapId = g.MapId,
				productIdsLoser = g.ProductIdsLoser, status = Status(g, viewer.Id), turns = g.Turns.Count, currentTurn = IsCurrent(g, viewer.Id),
				ranked = IsRanked(g), won = g.WinnerId == viewer.Id
			};
		}

		void Finish(Game g, long winnerId, long? forfeitedBy)
		{
			g.Ended = true;
			g.WinnerId = winnerId;
			g.ForfeitedBy = forfeitedBy;
			g.Modified = State.Now;
			Account winner = State.User(winnerId), loser = State.User(g.Other(winnerId).UserId);
			if (IsRanked(g) && winner != null && loser != null)
			{
				winner.Rating += 25;
				loser.Rating = Math.Max(0, loser.Rating - 25);
			}
		}

		// a player's end-of-game awards, once: the reward crates asked for (the discounted pack is paid for),
		// faction experience, and a won campaign level's goal
		List<Fulfillment> Rewards(Game g, Account a, List<long> productIds)
		{
			Player me = g.Of(a.Id);
			List<Fulfillment> list = new List<Fulfillment>();
			if (me.Acknowledged) return list;
			me.Acknowledged = true;
			foreach (Product p in productIds.Distinct().Select(State.Product).Where(p => p != null))
			{
				if (Store.GameRewards.Contains(p.Id) || (p.Id == Store.DiscountedPack && State.Pay(a, p, p.Costs[0].currencyId))) list.Add(State.Fulfill(a, p, 0));
			}
			Fulfillment experience = new Fulfillment();
			experience.attributes.Add(State.AddExperience(a, State.FactionOf(State.Content.Get(me.HeroId)), g.WinnerId == a.Id ? 100 : 50));
			list.Add(experience);
			GoalDef goal = State.Content.Goals.FirstOrDefault(x => x.Id == g.GoalId);
			if (goal != null && g.WinnerId == a.Id && State.CompleteGoal(a, goal) is Fulfillment done) list.Add(done);
			return list;
		}
		#endregion

		#region gs/
		[Path("gs/game-list")]
		Reply GameList(Call c)
		{
			bool open = c.B("open");
			long me = c.User.Id;
			IEnumerable<Game> games = State.Games.Where(g => g.Of(me) != null && (Status(g, me) != 2) == open).OrderByDescending(g => g.Modified);
			if (!open && c.L("limit") > 0) games = games.Take((int)c.L("limit"));
			return Ok(new
			{
				games = games.Select(g => Listing(g, c.User)).ToList(),
				challenges = !open ? new List<object>() : State.Challenges.Where(ch => ch.FromUserId == me || ch.ToUserId == me).Select(ch =>
				{
					Account other = State.User(ch.FromUserId == me ? ch.ToUserId : ch.FromUserId);
					return (object)new { id = ch.Id, dateCreated = ch.Created, gameType = new { id = ch.TypeId }, opponent = other.Name, opponentFacebookId = (string)null, avatarId = other.AvatarId, creator = ch.FromUserId == me };
				}).ToList()
			});
		}

		// always the latest state; ordinal = the number of turns submitted
		[Path("gs/get-game")]
		Reply GetGame(Call c)
		{
			if (OldClient(c) is Reply old) return old;
			Game g = MyGame(c);
			if (g == null) return Fail(400, "No such game");
			Player me = g.Of(c.User.Id), opponent = g.Other(c.User.Id);
			Turn last = g.Turns.LastOrDefault();
			return Ok(new
			{
				gameId = g.Id, gameState = last?.State, gameDelta = last?.Delta, mapId = g.MapId, map = (string)null, gameType = new { id = g.TypeId },
				opponent = new { userId = (long?)opponent.UserId, name = OpponentName(opponent), heroId = (long?)opponent.HeroId, facebookId = (string)null },
				ordinal = g.Turns.Count, status = Status(g, c.User.Id), currentTurn = IsCurrent(g, c.User.Id), deckId = me.DeckId,
				lastActivity = g.Activity.Count == 0 ? null : ToJson(new { actions = g.Activity }),
				activity = g.Chat.Count == 0 ? "" : ToJson(new { chatTranscript = g.Chat }),
				goal = GoalJson(g), factionIdWinner = WinnerFaction(g), userIdWinner = g.WinnerId, productIdsLoser = g.ProductIdsLoser
			});
		}

		// timed games: the player to move has TimedTurnSeconds; past that the waiting player may claim the win
		[Path("gs/check-game")]
		Reply CheckGame(Call c)
		{
			Game g = MyGame(c);
			if (g == null) return Fail(400, "No such game");
			long me = c.User.Id, current = g.Players[g.Current].UserId;
			long lastTurn = g.Turns.Count > 0 ? g.Turns[g.Turns.Count - 1].Date : g.Created;
			int? left = IsTimed(g) ? (int)Math.Max(0, (lastTurn + State.TimedTurnSeconds * 1000L - State.Now) / 1000) : (int?)null;
			int status = g.Ended ? Status(g, me) : 5;
			if (!g.Ended && left == 0 && current != me && c.B("forfeitIfExpired"))
			{
				Finish(g, me, current);
				State.Notify(current, "ForfeitNotification", new { gameId = g.Id, userId = current });
				status = 6;
			}
			return Ok(new { dateLastTurn = lastTurn, durationToExpire = left, status, userIdCurrent = (long?)current, gameId = g.Id, gameType = new { id = g.TypeId }, rated = IsRanked(g) ? 1 : 0 });
		}

		[Path("gs/submit-turn")]
		Reply SubmitTurn(Call c) { return Submit(c, false); }

		[Path("gs/submit-bot-turn")]
		Reply SubmitBotTurn(Call c) { return Submit(c, true); }

		// keeps the turn's state, passes the move (not in bot games) and pays turn rewards up to the servers' maximum
		Reply Submit(Call c, bool bot)
		{
			if (OldClient(c) is Reply old) return old;
			Game g = MyGame(c);
			if (g == null) return Fail(400, "No such game");
			if (g.Ended || !IsCurrent(g, c.User.Id)) return Fail(409, g.Ended ? "The game is over" : "It is not your turn");
			g.Turns.Add(new Turn { UserId = bot ? -1 : c.User.Id, State = c.S("gameState"), Delta = c.S("gameDelta"), Date = State.Now });
			g.Activity.Clear();
			g.Modified = State.Now;
			if (g.TypeId != Bot)
			{
				g.Current = 1 - g.Current;
				State.Notify(g.Players[g.Current].UserId, "EndTurnNotification", new { gameId = g.Id, ordinal = g.Turns.Count });
			}
			Player me = g.Of(c.User.Id);
			int.TryParse(State.Properties.GetValueOrDefault(g.TypeId == Bot ? "game.maximumTurnRewardsBot" : "game.maximumTurnRewardsPvP"), out int cap);
			List<Fulfillment> fulfillments = new List<Fulfillment>();
			if (c.Ls("productIds").Contains(Store.TurnReward) && me.TurnRewards < cap)
			{
				me.TurnRewards++;
				fulfillments.Add(State.Fulfill(c.User, State.Product(Store.TurnReward), 0));
			}
			return Ok(new { fulfillments });
		}

		// the actions of the turn in progress, for the opponent to watch
		[Path("gs/submit-update")]
		Reply SubmitUpdate(Call c)
		{
			Game g = MyGame(c);
			if (g == null) return Fail(400, "No such game");
			List<string> actions = c.Ss("lastActivity");
			g.Activity.AddRange(actions);
			State.Notify(g.Other(c.User.Id).UserId, "GameUpdateNotification", new { gameId = g.Id, lastActivity = actions });
			return Ok(Empty);
		}

		[Path("gs/submit-chat")]
		Reply SubmitChat(Call c)
		{
			Game g = MyGame(c);
			if (g == null) return Fail(400, "No such game");
			long date = State.Now;
			g.Chat.Add(new ChatLine { message = c.S("message"), userId = c.User.Id, date = date, gameTurn = g.Turns.Count });
			State.Notify(g.Other(c.User.Id).UserId, "ChatNotification", new { date, fromName = c.User.Name, fromUserId = c.User.Id, gameId = (long?)g.Id, message = c.S("message") });
			return Ok(new { date });
		}

		// the player who sees the end ends the game (its final state kept as a turn) and takes the awards of its side
		[Path("gs/end-game")]
		Reply EndGame(Call c)
		{
			Game g = MyGame(c);
			if (g == null) return Fail(400, "No such game");
			long me = c.User.Id;
			if (!g.Ended)
			{
				if (c.S("gameState") != null) g.Turns.Add(new Turn { UserId = me, State = c.S("gameState"), Delta = c.S("gameDelta"), Date = State.Now });
				Finish(g, c.NL("winnerId") is long w && g.Of(w) != null ? w : g.Other(me).UserId, null);
				g.ProductIdsLoser = c.Ls("productIdsLoser");
				State.Notify(g.Other(me).UserId, "EndTurnNotification", new { gameId = g.Id, ordinal = g.Turns.Count });
			}
			return Ok(new { fulfillments = Rewards(g, c.User, g.WinnerId == me ? c.Ls("productIdsWinner") : c.Ls("productIdsLoser")) });
		}

		[Path("gs/acknowledge-game")]
		Reply AcknowledgeGame(Call c)
		{
			if (OldClient(c) is Reply old) return old;
			Game g = MyGame(c);
			if (g == null) return Fail(400, "No such game");
			if (!g.Ended) return Fail(409, "The game is not over");
			return Ok(new { fulfillments = Rewards(g, c.User, c.Ls("productIds")) });
		}

		[Path("gs/forfeit-game")]
		Reply ForfeitGame(Call c)
		{
			Game g = MyGame(c);
			if (g == null) return Fail(400, "No such game");
			if (g.Ended) return Fail(409, "The game is over");
			long me = c.User.Id, other = g.Other(me).UserId;
			Finish(g, other, me);
			g.Of(me).Acknowledged = true;
			State.Notify(other, "ForfeitNotification", new { gameId = g.Id, userId = me });
			return Ok(new { fulfillments = new List<Fulfillment>() });
		}

		[Path("gs/get-rankings")]
		Reply GetRankings(Call c)
		{
			List<Account> ranked = State.Accounts.OrderBy(State.Rank).ToList();
			int perPage = (int)(c.NL("resultsPerPage") ?? 20);
			return Ok(new
			{
				count = (long)ranked.Count,
				rankings = ranked.Skip((int)c.L("page") * perPage).Take(perPage).Select(a =>
				{
					(int played, int won, int forfeited) = State.Stats(a, Ranked, RankedTimed);
					return new { userId = a.Id, username = a.Name, rank = State.Rank(a), divisionId = (long?)null, favoriteFactionId = a.FactionId, leagueId = (long?)null, divisionPoints = (int?)a.Rating, rankedGamesPlayed = (int?)played, rankedGamesWon = (int?)won };
				}).ToList()
			});
		}
		#endregion

		#region mms/
		[Path("mms/enter-matchmaker")]
		Reply EnterMatchmaker(Call c)
		{
			if (OldClient(c) is Reply old) return old;
			Account a = c.User;
			int type = (int)c.L("gameTypeId");
			Player me = PlayerFor(a, c.L("deckId"));
			if (me == null) return Fail(400, "No deck for that hero");
			if (type != Ranked && type != RankedTimed) return Fail(400, "No matchmaking for game type " + type);
			if (type == RankedTimed && State.Queue.Any(q => q.UserId == a.Id && q.TypeId == type)) return Fail(400, "Already in the queue");
			if (State.Games.Count(g => !g.Ended && g.TypeId == type && g.Of(a.Id) != null) + State.Queue.Count(q => q.UserId == a.Id && q.TypeId == type) >= State.MaxActiveGames)
			{
				return Fail(403, "Too many active games of this type", "-16");
			}
			QueueEntry waiting = State.Queue.FirstOrDefault(q => q.TypeId == type && q.UserId != a.Id);
			if (waiting == null)
			{
				State.Queue.Add(new QueueEntry { Id = State.NewId(), UserId = a.Id, TypeId = type, Player = me, Created = State.Now });
				return Ok(Empty);
			}
			State.Queue.Remove(waiting);
			Game game = NewGame(type, waiting.Player, me);
			State.Notify(waiting.UserId, "MatchFoundNotification", new { gameId = game.Id, gameTypeId = (long)type, currentTurn = true });
			State.Notify(a.Id, "MatchFoundNotification", new { gameId = game.Id, gameTypeId = (long)type, currentTurn = false });
			return Ok(Empty);
		}

		[Path("mms/leave-matchmaker")]
		Reply LeaveMatchmaker(Call c)
		{
			State.Queue.RemoveAll(q => q.UserId == c.User.Id && q.TypeId == c.L("gameTypeId"));
			return Ok(Empty);
		}

		[Path("mms/check-matchmaker")]
		Reply CheckMatchmaker(Call c)
		{
			return Ok(new { matchmakerCheckMessages = new[] { Ranked, RankedTimed }.Select(t => new { gameTypeId = (long)t, count = State.Queue.Count(q => q.UserId == c.User.Id && q.TypeId == t) }).ToList() });
		}

		[Path("mms/submit-challenge")]
		Reply SubmitChallenge(Call c)
		{
			if (OldClient(c) is Reply old) return old;
			long me = c.User.Id, friend = c.L("userIdFriend");
			bool timed = c.B("isTimed");
			Player player = PlayerFor(c.User, c.L("deckId"));
			if (State.User(friend) == null || friend == me) return Fail(400, "No such player");
			if (player == null) return Fail(400, "No deck for that hero");
			if (timed && State.Challenges.Any(ch => ch.FromUserId == me && ch.TypeId == FriendlyTimed)) return Fail(400, "You are already in the queue.");
			if (State.Challenges.Any(ch => ch.FromUserId == me && ch.ToUserId == friend)) return Fail(409, "Too many open challenges against this player", "-15");
			Challenge challenge = new Challenge { Id = State.NewId(), FromUserId = me, ToUserId = friend, TypeId = timed ? FriendlyTimed : Friendly, Player = player, Created = State.Now };
			State.Challenges.Add(challenge);
			State.Notify(friend, "ChallengeReceivedNotification", new { gameQueueId = challenge.Id, opponentId = me });
			return Ok(new { gameQueueId = challenge.Id });
		}

		// deckId (a hero id) accepts: the accepting player moves first; null declines
		[Path("mms/acknowledge-challenge")]
		Reply AcknowledgeChallenge(Call c)
		{
			if (OldClient(c) is Reply old) return old;
			long me = c.User.Id;
			Challenge challenge = State.Challenges.FirstOrDefault(ch => ch.Id == c.L("gameQueueId") && ch.ToUserId == me);
			if (challenge == null) return Fail(400, "No such challenge");
			if (c.NL("deckId") is long hero)
			{
				Player player = PlayerFor(c.User, hero);
				if (player == null) return Fail(400, "No deck for that hero");
				State.Challenges.Remove(challenge);
				Game g = NewGame(challenge.TypeId, player, challenge.Player);
				State.Notify(challenge.FromUserId, "ChallengeAcceptedNotification", new { gameId = g.Id, gameQueueId = challenge.Id, opponentId = me });
				return Ok(new { gameId = g.Id, currentTurn = (bool?)true });
			}
			State.Challenges.Remove(challenge);
			State.Notify(challenge.FromUserId, "ChallengeRejectedNotification", new { gameQueueId = challenge.Id, opponentId = me });
			return Ok(new { gameId = 0L, currentTurn = (bool?)null });
		}

		[Path("mms/rescind-challenge")]
		Reply RescindChallenge(Call c)
		{
			return State.Challenges.RemoveAll(ch => ch.Id == c.L("gameQueueId") && ch.FromUserId == c.User.Id) == 0 ? Fail(400, "No such challenge") : Ok(Empty);
		}

		// the scenario (a campaign level's, else the one named in gameState, else the skirmish) gives the bot's hero and the map
		[Path("mms/create-bot-game")]
		Reply CreateBotGame(Call c)
		{
			Player me = PlayerFor(c.User, c.L("deckId"));
			if (me == null) return Fail(400, "No deck for that hero");
			Item level = c.NL("campaignLevelContentId") is long levelId ? State.Content.Get(levelId) : null;
			string scenario = level != null ? level.Str("ScenarioFolder") + "/" + level.Str("ScenarioName") : (c.S("gameState") ?? "").Split(':')[0].Trim();
			var data = State.Content.Resource(scenario.Length > 0 ? scenario : "Scenarios/AI/default") ?? State.Content.Resource("Scenarios/AI/default");
			Player bot = new Player { UserId = -1, HeroId = Call.Long(data?["player2"]?["Hero"]?["DBId"]) ?? 0 };
			Game g = NewGame(Bot, me, bot);
			g.MapId = State.Content.Items.FirstOrDefault(i => i.Is(12) && "Data/" + i.Path == data?["Map"]?.ToString())?.Id ?? g.MapId;
			g.GoalId = level == null ? null : State.Content.Goals.FirstOrDefault(x => x.TypeId == GoalDef.Level && x.ContentId == level.Id)?.Id;
			return Ok(new { gameId = g.Id });
		}
		#endregion

		#region ns/
		// answers the undelivered notifications; with ?poll=1 and none, null makes the caller wait
		[Path("ns/get-notifications")]
		Reply GetNotifications(Call c)
		{
			List<Notification> batch = c.User.Notifications.Where(n => !n.Delivered).ToList();
			if (batch.Count == 0 && c.Poll) return null;
			batch.ForEach(n => n.Delivered = true);
			return Ok(new { notifications = batch.Select(n => new { type = n.Type, content = n.Content }).ToList() });
		}
		#endregion
	}
}
