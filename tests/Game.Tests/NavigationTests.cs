/*
 * These tests cover the menu shell: moving between menus, modal stacking, the update-required
 * logout, network retries, the generic error dialog, and notifications arriving by long poll.
 * Shell holds their shared helpers. Text asserts that an object exists before reading its text,
 * Await waits for an object and then a short extra run, and Catch collects each payload of a named
 * notification. Post signs a second player in and acts outside the game with its token, and Id
 * reads a user's id under the state lock. Where a test changes the server's required version, the
 * environment's server URL or Player.Speed, it restores them in finally.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using CogNetwork;
using CogNetwork.MatchmakingService;
using CogNetwork.Shared;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	// What the shell tests share: the texts on screen, notifications caught, and a second player on its own connection.
	static class Shell
	{
		static readonly HttpClient Http = new HttpClient();

		public static string Text(string path)
		{
			GameObject g = Player.Find(path);
			// On failure the message includes the whole Player.Show dump, so a test's failure
			// shows what the screen held.
			Assert.True(g != null, "nothing shown at " + path + "\n" + Player.Show());
			return g.GetComponent<CogTextMesh>().text;
		}

		// waits until the object shows, then a frame more for its texts to start
		public static void Await(string path, float seconds = 10f)
		{
			Game.Until(() => Player.Find(path) != null, path, seconds);
			// The extra 0.05 seconds gives the new object's texts a frame to start before Text
			// reads them.
			Game.Run(0.05f);
		}

		public static List<Dictionary<string, object>> Catch(string notification)
		{
			List<Dictionary<string, object>> caught = new List<Dictionary<string, object>>();
			// The list is passed as the listener's first argument and also receives every payload,
			// so a test can poll its Count.
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(caught, notification, data => caught.Add(data));
			return caught;
		}

		public static JsonNode Post(string path, object message, string token = null)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Game.Server.Url + path);
			request.Content = new FormUrlEncodedContent(new Dictionary<string, string> { { "message", JsonSerializer.Serialize(message) } });
			if (token != null) request.Headers.TryAddWithoutValidation("Authorization", token);
			HttpResponseMessage response = Http.Send(request);
			// Unlike Rival's Post, the failure message gives the status but not the body.
			Assert.True(response.IsSuccessStatusCode, path + " answered " + response.StatusCode);
			return JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
		}

		// another player, signed in outside the game, with the starting deck of a faction; returns its token
		public static string OtherPlayer(string name, long factionId)
		{
			// Creates, signs in and chooses a faction in that order. The token from the second
			// call authorizes the third.
			Post("ams/create-user", new { name, password = Game.Password, email = name + "@example.com" });
			string token = (string)Post("ams/authenticate", new { name, password = Game.Password, clientVersion = "1.0.10" })["token"];
			Post("ds/choose-deck", new { factionId }, token);
			return token;
		}

		public static long Id(string name)
		{
			lock (Game.Server.State) return Game.Server.State.FindUser(name).Id;
		}
	}

	public class NavigationTests
	{
		// a request on a path the server does not have, and no handler of its name
		class NoSuchServiceRequest : CogMessage
		{
			/// <summary>
			/// The service path is set in the constructor, so every instance is sent to a path the
			/// server answers with 404.
			/// </summary>
			public NoSuchServiceRequest() { service = "ams/no-such-service"; }
		}

		[Fact]
		public void SideBarAndMenuButtonsSwitchMenusAndBackReturns()
		{
			Game.Start();
			Player.Click("SideBar/PositionNode/Buttons/Settings");
			Game.Run(0.1f);
			Assert.NotNull(Player.Find("SettingsMenu(Clone)"));
			// The settings menu replaces the main menu contents rather than stacking over them.
			Assert.Null(Player.Find("MainMenuContents(Clone)"));
			Player.Click("SettingsMenu(Clone)/Content/AccountManagementButton");
			Shell.Await("ProfileMenu(Clone)");
			Assert.Null(Player.Find("SettingsMenu(Clone)"));
			Assert.Equal("Not logged in", Shell.Text("ProfileMenu(Clone)/Content/LoginStatus"));
			Player.Click("ProfileMenu(Clone)/Content/LoginButton");
			Assert.NotNull(Player.Find("LoginDialog(Clone)"));
			Player.Click("LoginDialog(Clone)/DialogBox/CloseButton");
			Player.Click("ProfileMenu(Clone)/BackButton");
			Game.Run(0.1f);
			Assert.Equal("Not logged in", Shell.Text("MainMenuContents(Clone)/ProfileInfo/PlayerName/Name"));
			Assert.Null(Player.Find("ProfileMenu(Clone)"));
		}

		[Fact]
		public void ModalsStackAndTheOkAndLoadingDialogsShowTheirTexts()
		{
			Game.Start();
			CogWindowController.Instance.OpenWindow(CogWindowController.Modals.Login);
			CogWindowController.Instance.DisplayOKDialog("Careful", "Read this", "Got it");
			Game.Run(0.1f);
			// The OK dialog hides the login dialog under it, and closing it brings the login
			// dialog back.
			Assert.Null(Player.Find("LoginDialog(Clone)"));
			Assert.Equal("Careful", Shell.Text("OkDialog(Clone)/DialogBox/Title"));
			Assert.Equal("Read this", Shell.Text("OkDialog(Clone)/DialogBox/MessageLabel"));
			Assert.Equal("Got it", Shell.Text("OkDialog(Clone)/DialogBox/OKButton/Label"));
			Player.Click("OkDialog(Clone)/DialogBox/OKButton");
			Game.Run(0.1f);
			Assert.Null(Player.Find("OkDialog(Clone)"));
			Assert.NotNull(Player.Find("LoginDialog(Clone)"));

			GameObject loading = null;
			// The dialog is passed by ref so that CloseLoadingDialog below can close the same
			// object.
			CogWindowController.Instance.ShowLoadingDialog(ref loading, "Fetching");
			Game.Run(0.1f);
			Assert.Equal("Fetching", Shell.Text("LoadingDialog(Clone)/DialogBox/MessageLabel"));
			CogWindowController.Instance.CloseLoadingDialog(ref loading);
			Game.Run(0.1f);
			Assert.Null(Player.Find("LoadingDialog(Clone)"));
			Assert.NotNull(Player.Find("LoginDialog(Clone)"));
		}

		[Fact]
		public void UpdateRequiredLogsOutAndItsOkReloadsTheMenuLevel()
		{
			Game.Start();
			// Requiring a newer version than the client's 1.0.10 makes the server refuse the next
			// request that carries a client version.
			lock (Game.Server.State) Game.Server.State.RequiredClientVersion = "2.0";
			try
			{
				Game.SignUpAndLogIn();
				CogNetworkController.Instance.Send(new EnterMatchmakerRequest { deckId = 1, gameTypeId = 1, clientVersion = "1.0.10" });
				Shell.Await("UpdateRequiredDialog(Clone)");
			}
			finally
			{
				// Restored in finally, so later tests are not refused even if the dialog never
				// shows.
				lock (Game.Server.State) Game.Server.State.RequiredClientVersion = "1.0.10";
			}
			Assert.False(CogSession.IsLoggedIn());
			Player.Click("UpdateRequiredDialog(Clone)/DialogBox/OKButton");
			Game.Run(0.1f);
			Assert.Equal("Loading menu...", Shell.Text("LoadingGameDialog(Clone)/DialogBox/MessageLabel"));
			Game.Until(() => Player.Find("LoadingGameDialog(Clone)") == null && Player.Find("MainMenuContents(Clone)") != null, "the menu level again");
			Game.Run(0.1f);
			Assert.Equal("Menu", Application.loadedLevelName);
			// After the menu level reloads, exactly one object tagged Persistence exists.
			Assert.Single(GameObject.FindGameObjectsWithTag("Persistence"));
			Assert.Equal("Not logged in", Shell.Text("MainMenuContents(Clone)/ProfileInfo/PlayerName/Name"));
		}

		[Fact]
		public void ARequestIsTriedThreeTimesThenReportsNoConnection()
		{
			Game.Start();
			AuthenticateRequest request = new AuthenticateRequest { name = "nobody", password = "x", clientVersion = "1.0.10" };
			string server = Environment.GetEnvironmentVariable("COG_SERVER_URL");
			// Port 1 on the local host has nothing listening, so every attempt fails.
			Environment.SetEnvironmentVariable("COG_SERVER_URL", "http://127.0.0.1:1/");
			// Speeds play up by 5 so that the retries fit inside the 30-second wait.
			Player.Speed = 5;
			try
			{
				CogNetworkController.Instance.Send(request);
				Shell.Await("OkDialog(Clone)", 30);
			}
			finally
			{
				Environment.SetEnvironmentVariable("COG_SERVER_URL", server);
				Player.Speed = 1;
			}
			// The request itself counts its tries, 3 before the dialog shows.
			Assert.Equal(3, request.GetAttempt());
			Assert.Equal("Unable to Log In", Shell.Text("OkDialog(Clone)/DialogBox/Title"));
			Assert.StartsWith("Unable to make network connection!", Shell.Text("OkDialog(Clone)/DialogBox/MessageLabel"));
		}

		[Fact]
		public void ARequestWithoutItsHandlerGetsTheGenericErrorDialog()
		{
			Game.Start();
			Game.SignUpAndLogIn();
			CogNetworkController.Instance.Send(new NoSuchServiceRequest());
			Shell.Await("OkDialog(Clone)");
			Assert.Equal("Unhandled Error", Shell.Text("OkDialog(Clone)/DialogBox/Title"));
			// The error dialog carries the HTTP status the server sent.
			Assert.Equal("HTTP Status: 404", Shell.Text("OkDialog(Clone)/DialogBox/MessageLabel"));
		}

		[Fact]
		public void ServerNotificationsArriveByLongPollAsGameEvents()
		{
			Game.Start();
			string me = Game.SignUpAndLogIn();
			List<Dictionary<string, object>> challenges = Shell.Catch("cogNotificationChallengesReceived");
			string friend = Game.NewName("f");
			string token = Shell.OtherPlayer(friend, 2);
			// Half a second gives the client's long poll time to be waiting before the challenge
			// is sent.
			Game.Run(0.5f);
			Shell.Post("mms/submit-challenge", new { deckId = 2, isTimed = false, userIdFriend = Shell.Id(me), clientVersion = "1.0.10" }, token);
			Game.Until(() => challenges.Count > 0, "the challenge notification");
			// The payload holds the challenges as a typed list. Exactly one challenge is received,
			// and it comes from the friend.
			var received = (List<CogNetwork.MatchmakingService.ChallengeReceivedNotification>)challenges[0]["challenges"];
			Assert.Equal(Shell.Id(friend), Assert.Single(received).opponentId);
		}
	}
}
