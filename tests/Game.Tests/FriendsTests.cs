/*
 * Drives the profile's friends tab through invites, acceptances, declines, withdrawals and
 * removals. Each test checks both the rows shown and the friendship records on the server. Rival
 * accounts play the other side by sending account-service requests directly, while the player acts
 * through clicks. Between finds a friendship in either direction, so null means none exists.
 * OpenFriends starts the game and logs in. It then lets a caller act with the new name, opens the
 * Friends tab of the profile window, and returns the player's user id.
 */
using System;
using System.Linq;
using Friendship = GameServerStandIn.Friendship;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	public class FriendsTests
	{
		internal static string Text(string path)
		{
			GameObject g = Player.Find(path);
			// This fails with a dump of the active objects instead of a null reference when the
			// path is not found.
			Assert.True(g != null, "no active " + path + "\n" + Player.Show());
			return g.GetComponent<CogTextMesh>().text;
		}

		/// <summary>Waits until the object shows that text (a label is drawn in the frame after it is set).</summary>
		internal static void Expect(string path, string text)
		{
			// The null-conditional keeps the wait polling while the object is not yet active,
			// instead of throwing.
			Game.Until(() => Player.Find(path)?.GetComponent<CogTextMesh>().text == text, path + " showing \"" + text + "\"");
		}

		static Friendship Between(long a, long b)
		{
			// A record may have either user as its source, so both orders are matched.
			lock (Game.Server.State) return Game.Server.State.Friendships.FirstOrDefault(f => f.SourceId == a && f.TargetId == b || f.SourceId == b && f.TargetId == a);
		}

		/// <summary>Game.SignUpAndLogIn, then waits for the end of the login ("cogUserLoggedIn" opens the chat connection).</summary>
		internal static string LogIn()
		{
			string name = Game.SignUpAndLogIn();
			Game.Until(() => CogLobbyChatNetworkController.Instance.MyUser != null, "the end of the login");
			return name;
		}

		static long OpenFriends(Action<string> before = null)
		{
			Game.Start();
			string name = LogIn();
			// The callback runs after login but before the profile window opens. Anything it sends
			// is on the server when the friends list first loads.
			before?.Invoke(name);
			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.Profile);
			Game.Run(0.5f);
			Player.Click("Tabs/Friends");
			return CogPlayerController.Instance.Player.UserId;
		}

		[Fact]
		public void InviteAFriendWhoAcceptsThenViewTheirStats()
		{
			long me = OpenFriends();
			Rival b = Rival.New();
			Game.Until(() => Player.Find("FriendsContent/NoFriendsLabel") != null, "no friends yet");
			Player.Click("FriendsContent/InviteButton");
			Player.Type("AddFriendDialog(Clone)/DialogBox/Username/UsernameInput", b.Name);
			Player.Click("AddFriendDialog(Clone)/DialogBox/OKButton");
			Expect("OkDialog(Clone)/DialogBox/Title", "Invite Sent");
			Assert.Null(Player.Find("AddFriendDialog(Clone)"));
			Player.Click("OkDialog(Clone)/DialogBox/OKButton");
			// An unanswered invitation has no acknowledgement on the server, and its sender's row
			// offers no accept button.
			Assert.Null(Between(me, b.Id).Acknowledged);
			Expect("List/FriendRow(Clone)/PlayerName", b.Name + " (Pending Approval)");
			Assert.Null(Player.Find("FriendRow(Clone)/AcceptFriendRequest"));

			// the invitation waits for the other side: selecting it offers to cancel; once accepted, back refreshes the row
			Player.Click("List/FriendRow(Clone)/Button");
			Assert.NotNull(Player.Find("SelectedFriend/InvitedFriendContent/CancelFriendRequestButton"));
			// After the rival's friend-action request, the back click reloads the list, and the
			// row shows the plain name without the pending suffix.
			b.Send("ams/friend-action", new { action = 1, friendUserId = me });
			Player.Click("FriendsContent/BackButton");
			Expect("List/FriendRow(Clone)/PlayerName", b.Name);
			Expect("List/FriendRow(Clone)/Losses", "0");

			Player.Click("List/FriendRow(Clone)/Button");
			Expect("SelectedFriend/Avatar/LabelPlayerName", b.Name);
			Player.Click("SelectedFriend/AcceptedFriendContent/ViewFriendButton");
			// The stats view replaces the list, and its back button restores it.
			Expect("FriendStats/LabelFriendsCount", "1");
			Assert.Null(Player.Find("FriendsContent/List"));
			Player.Click("FriendStats/BackButton");
			Assert.NotNull(Player.Find("FriendsContent/List"));
		}

		[Fact]
		public void DeclineOneInvitationAcceptAnotherThenRemoveThatFriend()
		{
			Rival b = Rival.New(), c = Rival.New();
			// Both rivals invite the player from the callback, so two pending rows exist when the
			// tab opens, with b's row listed first.
			long me = OpenFriends(name =>
			{
				b.Send("ams/add-friend", new { friendKey = name });
				c.Send("ams/add-friend", new { friendKey = name });
			});
			Expect("List/FriendRow(Clone)/PlayerName", b.Name + " (Pending Approval)");

			Player.Click("List/FriendRow(Clone)/DeclineFriendRequest/DeclineFriendRequestButton");
			Expect("List/FriendRow(Clone)/PlayerName", c.Name + " (Pending Approval)");
			// Declining deletes b's record on the server and leaves exactly one row, c's, in the
			// list.
			Assert.Null(Between(me, b.Id));
			Assert.Single(Player.Find("FriendsContent/List").transform.Cast<Transform>());

			Player.Click("List/FriendRow(Clone)/AcceptFriendRequest/AcceptFriendRequestButton");
			Expect("List/FriendRow(Clone)/PlayerName", c.Name);
			// Accepting sets the acknowledgement, and the row becomes a friend row with a
			// challenge button.
			Assert.NotNull(Between(me, c.Id).Acknowledged);
			Assert.NotNull(Player.Find("List/FriendRow(Clone)/ChallengeFriend/ChallengeButton"));

			Player.Click("List/FriendRow(Clone)/Button");
			Player.Click("SelectedFriend/AcceptedFriendContent/RemoveFriendButton");
			Game.Until(() => Player.Find("FriendsContent/NoFriendsLabel") != null, "the empty list");
			// Removing the friend deletes the record, and the list falls back to the empty-list
			// message.
			Assert.Null(Between(me, c.Id));
			Expect("FriendsContent/NoFriendsLabel", "You have no friends yet.");
		}

		[Fact]
		public void TheMainMenusFriendsButtonListsAnInvitationThatItsSenderWithdraws()
		{
			Game.Start();
			LogIn();
			Rival b = Rival.New();
			long me = CogPlayerController.Instance.Player.UserId;
			// The invitation is sent straight through the network controller rather than the
			// dialog. The test waits for the server record before opening the main menu's friends
			// button.
			CogNetwork.CogNetworkController.Instance.Send(new CogNetwork.AccountService.AddFriendRequest { friendKey = b.Name });
			Game.Until(() => Between(me, b.Id) != null, "the invitation");
			Player.Click("Buttons/Friends");
			Expect("List/FriendRow(Clone)/PlayerName", b.Name + " (Pending Approval)");
			Player.Click("List/FriendRow(Clone)/Button");
			Player.Click("SelectedFriend/InvitedFriendContent/CancelFriendRequestButton");
			Expect("FriendsContent/NoFriendsLabel", "You have no friends yet.");
			// The sender's cancel deletes the record its own invitation created.
			Assert.Null(Between(me, b.Id));
		}

		[Fact]
		public void AnUnknownNameGivesAnErrorAndAnEmptyNameSendsNothing()
		{
			OpenFriends();
			Player.Click("FriendsContent/InviteButton");
			// OK with an empty name sends nothing: no result dialog appears even after half a
			// second.
			Player.Click("AddFriendDialog(Clone)/DialogBox/OKButton");
			Game.Run(0.5f);
			Assert.Null(Player.Find("OkDialog(Clone)"));
			// The random suffix gives a name that no account uses.
			Player.Type("UsernameInput", "nobody" + Game.NewName());
			Player.Click("AddFriendDialog(Clone)/DialogBox/OKButton");
			Expect("OkDialog(Clone)/DialogBox/Title", "Invite Error");
			Assert.StartsWith("Unable to invite 'nobody", Text("OkDialog(Clone)/DialogBox/MessageLabel"));
			Player.Click("OkDialog(Clone)/DialogBox/OKButton");
			// Dismissing the error leaves the invite dialog open for another try.
			Game.Run(1);
			Assert.Null(Player.Find("OkDialog(Clone)"));
			Assert.NotNull(Player.Find("AddFriendDialog(Clone)/DialogBox/OKButton"));
		}
	}
}
