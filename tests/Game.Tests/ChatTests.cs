/*
 * Tests the lobby chat and the in-game chat, reading the chat window's child objects back as text
 * lines and acting through a second player. ChatPeer is that player: a fresh rival account that
 * authenticates over TCP with its newest token and frames each JSON message behind a two-byte
 * big-endian length. RegroupingChatLink sits between the game and the chat server by pointing
 * COG_CHAT_PORT at its own listener. The tests create it before Start so that the game's chat
 * connection goes through it. Reset and Dispose point the variable back at the real chat port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Game.Tests.MatchesTests;

namespace Game.Tests
{
	// Another player on the lobby chat: a plain TCP client speaking the chat protocol (2-byte length, JSON).
	public sealed class ChatPeer : IDisposable
	{
		public readonly Rival Rival = Rival.New();
		/// <summary>
		/// The ten-second ReceiveTimeout makes a read that gets no message fail instead of hanging
		/// the test.
		/// </summary>
		readonly TcpClient _tcp = new TcpClient("127.0.0.1", Game.Server.ChatPort) { ReceiveTimeout = 10000 };

		public ChatPeer()
		{
			// Authenticates with the rival's most recent token and waits for OKAY, so the peer can
			// send as soon as it is constructed.
			Send(new { command = "AUTH", token = Server(s => s.FindUser(Rival.Name).Tokens.Last()) });
			Receive("OKAY");
		}

		public void Send(object message)
		{
			byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(message));
			// The frame is the body length as high byte then low byte, followed by the UTF-8 JSON;
			// for example, a 300-byte body starts with 0x01, 0x2C.
			_tcp.GetStream().Write(new[] { (byte)(body.Length >> 8), (byte)body.Length }.Concat(body).ToArray());
		}

		/// <summary>The next message with that command, skipping others.</summary>
		public JsonNode Receive(string command)
		{
			byte[] header = new byte[2];
			while (true)
			{
				// ReadExactly fills the header and then the whole body, so a message split across
				// TCP reads is still read whole; frames with other commands are dropped, so a wait
				// for CHAT skips earlier replies such as JOIN's.
				_tcp.GetStream().ReadExactly(header, 0, 2);
				byte[] body = new byte[header[0] << 8 | header[1]];
				_tcp.GetStream().ReadExactly(body, 0, body.Length);
				JsonNode m = JsonNode.Parse(body);
				if ((string)m["command"] == command) return m;
			}
		}

		public void Dispose() { _tcp.Close(); }
	}

	// Between the game and the chat server, which the game is pointed at while the link stands: what the server sends in a
	// short while is passed on at once, cut in two mid-message.
	public sealed class RegroupingChatLink : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system choose a free port, which is read back from LocalEndpoint and
		/// published as COG_CHAT_PORT.
		/// </summary>
		readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
		readonly TcpClient _server = new TcpClient();
		TcpClient _game;

		public RegroupingChatLink()
		{
			_listener.Start();
			int chatPort = Game.Server.ChatPort;
			Environment.SetEnvironmentVariable("COG_CHAT_PORT", ((IPEndPoint)_listener.LocalEndpoint).Port.ToString());
			// Accepting and forwarding run on a background task, so the constructor returns before
			// the game connects.
			Task.Run(async () =>
			{
				_game = await _listener.AcceptTcpClientAsync();
				await _server.ConnectAsync("127.0.0.1", chatPort);
				NetworkStream from = _server.GetStream(), to = _game.GetStream();
				// what the game sends is polled for, so that no read waits on the game's socket when Reset drops it
				_ = Task.Run(async () =>
				{
					byte[] sent = new byte[4096];
					while (true)
					{
						// Bytes read from the game's stream are written to the server's stream;
						// when nothing is available the task sleeps 10 ms and checks again.
						if (_game.Available > 0) from.Write(sent, 0, to.Read(sent, 0, sent.Length));
						else await Task.Delay(10);
					}
				});
				byte[] buffer = new byte[65536];
				// Server to game: after each read, the link waits 300 ms and drains whatever else
				// has arrived, so close messages form one chunk. It sends the first half, pauses
				// 100 ms and sends the rest; for example, 41 bytes go as 20 then 21. The loop ends
				// when the server side closes.
				for (int n; (n = await from.ReadAsync(buffer, 0, buffer.Length)) > 0;)
				{
					await Task.Delay(300);
					while (from.DataAvailable) n += await from.ReadAsync(buffer, n, buffer.Length - n);
					await to.WriteAsync(buffer, 0, n / 2);
					await Task.Delay(100);
					await to.WriteAsync(buffer, n / 2, n - n / 2);
				}
			});
		}

		/// <summary>Drops the link as a lost connection does: a reset to the game, the chat server's side closed; the game's
		/// next connection goes straight to the chat server.</summary>
		public void Reset()
		{
			// Close(0) closes the socket with a zero linger time, which sends a reset instead of
			// an orderly close; the port variable points back so the next connection bypasses the
			// link.
			_game.Client.Close(0);
			_server.Close();
			Environment.SetEnvironmentVariable("COG_CHAT_PORT", Game.Server.ChatPort.ToString());
		}

		public void Dispose()
		{
			_listener.Stop();
			// The null check covers a game that never connected.
			_game?.Close();
			_server.Close();
			Environment.SetEnvironmentVariable("COG_CHAT_PORT", Game.Server.ChatPort.ToString());
		}
	}

	/// <summary>The lobby chat over TCP and the in-game chat.</summary>
	public class ChatTests
	{
		const string Input = "LobbyChat/PositionNode/ChatWindowContent/CommentEntry/CommentEntryWindow";

		// the lines of the chat window: "<kind> <name:> <text>", kind being the message view (Self, Direct, Error, System or none)
		static List<string> Lines()
		{
			// Each line is built from the message's object name with "LobbyChatMessage" and
			// "(Clone)" removed, then the name label if present, then the comment's words joined
			// by spaces. For example, "LobbyChatMessageSelf(Clone)" with name "p1:" and words
			// "hi", "there" gives "Self p1: hi there"; a message without a kind starts with the
			// name after Trim.
			return Player.Find("ChatWindowContent/ChatMessages").transform.Cast<Transform>().Select(m =>
			{
				Transform name = m.FindChild("NameLabel");
				string text = string.Join(" ", m.FindChild("Comment").Cast<Transform>().Select(w => w.GetComponent<CogTextMesh>().text.Trim()));
				return (m.name.Replace("LobbyChatMessage", "").Replace("(Clone)", "") + " " + (name != null ? name.GetComponent<CogTextMesh>().text + " " : "") + text).Trim();
			}).ToList();
		}

		static void Shown(string line)
		{
			Game.Until(() => Lines().Contains(line), "the chat line \"" + line + "\"");
		}

		static List<string> Users()
		{
			return Player.Find("ChatPlayers/ChatPlayerButtons").transform.Cast<Transform>().Select(b => b.FindChild("PlayerName").GetComponent<CogTextMesh>().text).ToList();
		}

		static void Say(string text)
		{
			Player.Type(Input, text);
			Player.Click("CommentEntry/SendButton/SendButton");
		}

		static string Room(string name)
		{
			// The matching button is renamed so a path can reach it; null when no button has that
			// label, which lets callers poll until the room appears.
			Transform button = Player.Find("ChatRooms/ChatRoomButtons").transform.Cast<Transform>().FirstOrDefault(b => b.FindChild("Label").GetComponent<CogTextMesh>().text == name);
			if (button == null) return null;
			button.name = "Room_" + name;
			return "ChatRoomButtons/Room_" + name;
		}

		static string Start()
		{
			Game.Start();
			// Each lobby test starts logged in, with the game's automatic join to Lobby on screen.
			string me = FriendsTests.LogIn();
			Shown("System You joined Lobby.");
			return me;
		}

		[Fact]
		public void TheLobbyChatJoinsTheLobbyTalksAndWhispersWithOthersAndListsTheUsers()
		{
			string me = Start();
			Assert.NotNull(Room("Lobby"));
			Assert.NotNull(Room("Strategy"));
			Game.Until(() => Users().SequenceEqual(new[] { me }), "the player in the user list");

			using ChatPeer b = new ChatPeer();
			b.Send(new { command = "JOIN", name = "Lobby" });
			Game.Until(() => Users().Contains(b.Rival.Name), "the other player in the user list");
			// Room 1 is the lobby the peer just joined; the player's line must reach the peer with
			// the player's name.
			b.Send(new { command = "CHAT", roomId = 1, chat = "hello there", type = 1 });
			Shown(b.Rival.Name + ": hello there");

			Say("hi " + b.Rival.Name);
			Shown("Self " + me + ": hi " + b.Rival.Name);
			JsonNode chat = b.Receive("CHAT");
			Assert.Equal("hi " + b.Rival.Name, (string)chat["chat"]);
			Assert.Equal(me, (string)chat["user"]["name"]);

			// a direct message: the player's name in the user list starts the command
			Player.Click(Player.Find("ChatPlayerButtons").transform.Cast<Transform>().Select((t, i) => t.name = "User" + i).Select(n => "ChatPlayerButtons/" + n).Last() + "/Button");
			Assert.Equal("/d " + b.Rival.Name + " ", Player.Find(Input).GetComponent<CogInputBox>().text);
			Say("/d " + b.Rival.Name + " psst");
			Assert.Equal("psst", (string)b.Receive("DCHT")["chat"]);
			Shown("Direct " + me + ": psst");
			b.Send(new { command = "DRCT", name = me, chat = "yes?" });
			Shown("Direct " + b.Rival.Name + ": yes?");

			// another room joined by name, then the lobby again by its button; the direct messages follow the player
			Say("/j Tavern");
			Shown("System You joined Tavern.");
			Game.Until(() => Room("Tavern") != null, "the Tavern button");
			Game.Until(() => Users().SequenceEqual(new[] { me }), "the Tavern's users");
			// Joining Tavern clears the lobby's lines but keeps the direct messages, and Tavern
			// lists only the player.
			Assert.DoesNotContain(b.Rival.Name + ": hello there", Lines());
			Assert.Contains("Direct " + b.Rival.Name + ": yes?", Lines());

			Player.Click(Room("Lobby"));
			Game.Until(() => Users().Contains(b.Rival.Name), "the lobby's users");
			// PART for room 1 must take the peer off the lobby's user list.
			b.Send(new { command = "PART", roomId = 1 });
			Game.Until(() => !Users().Contains(b.Rival.Name), "the other player to leave the list");
		}

		[Fact]
		public void MessagesThatArriveTogetherOrInPiecesAreAllShown()
		{
			using RegroupingChatLink link = new RegroupingChatLink();
			string me = Start();
			Game.Until(() => Users().SequenceEqual(new[] { me }), "the player in the user list");
			using ChatPeer b = new ChatPeer();
			b.Send(new { command = "JOIN", name = "Lobby" });
			// Two messages sent back to back reach the link close together, so they are forwarded
			// as one chunk cut in half.
			b.Send(new { command = "CHAT", roomId = 1, chat = "one", type = 1 });
			b.Send(new { command = "CHAT", roomId = 1, chat = "two", type = 1 });
			Shown(b.Rival.Name + ": one");
			Shown(b.Rival.Name + ": two");
			Assert.Contains(b.Rival.Name, Users());
		}

		[Fact]
		public void AfterTheConnectionIsLostTheNextLoginJoinsTheChatAgain()
		{
			using RegroupingChatLink link = new RegroupingChatLink();
			string me = Start();
			// After the reset the peer joins alone; the new login must open a direct connection,
			// and "/j Lobby" must show the peer again and deliver its next line.
			link.Reset();
			using ChatPeer b = new ChatPeer();
			b.Send(new { command = "JOIN", name = "Lobby" });
			Game.Run(0.5f);
			Game.LogIn(me);
			Say("/j Lobby");
			Game.Until(() => Users().Contains(b.Rival.Name), "the lobby's users after the new login");
			b.Send(new { command = "CHAT", roomId = 1, chat = "welcome back", type = 1 });
			Shown(b.Rival.Name + ": welcome back");
		}

		[Fact]
		public void EmptyMessagesAreNotSentAndMistakesShowErrors()
		{
			Start();
			int lines = Lines().Count;
			// A message of only spaces must add no line within 0.3 s.
			Say("   ");
			Game.Run(0.3f);
			Assert.Equal(lines, Lines().Count);
			Say("/dance");
			Shown("Error Unknown command.");
			// The random suffix from NewName makes sure no such user exists.
			Say("/d nobody" + Game.NewName() + " hello");
			Shown("Error No such user.");
			Say("/j bad#name");
			Shown("Error Invalid room name.");
			Say("/p");
			// "/p" leaves the room, which empties the user list and the lines; a message after
			// that must give "You are not in a room."
			Game.Until(() => Users().Count == 0 && !Lines().Contains("System You joined Lobby."), "the lobby left");
			Say("anyone?");
			Shown("Error You are not in a room.");
		}

		// the in-game chat rows: "<name> <text>"
		static List<string> GameLines()
		{
			// Each in-game chat row becomes its name label followed by the comment's words joined
			// by spaces.
			return Player.Find("ChatGui/ChatList").transform.Cast<Transform>().Select(r => r.FindChild("ChatEntry/NameLabel").GetComponent<CogTextMesh>().text + " "
				+ string.Join(" ", r.FindChild("ChatEntry/Comment").Cast<Transform>().Select(w => w.GetComponent<CogTextMesh>().text.Trim()))).ToList();
		}

		[Fact]
		public void InGameChatShowsTheTranscriptSendsAndReceives()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival me = Rival.Of(name), a = Rival.New(2);
			long gameId = RankedGame(me, 1, a, 2);
			// The opponent's line is sent before the game is opened, so it must arrive as the
			// transcript and light the new-chat icon.
			a.Send("gs/submit-chat", new { gameId, message = "good luck" });
			OpenCurrentGames(name, 1);
			Player.Click("GameListing(Clone)/CurrentContent/PlayButton");
			Game.Until(() => Application.loadedLevelName == "Briarwood", "the Briarwood map", 20);
			Game.Until(() => Active("Deck/Chat/NotificationIcon"), "the new chat icon", 20);
			Player.Click("Deck/Chat/ChatButton");
			Game.Until(() => GameLines().SequenceEqual(new[] { a.Name + " good luck" }), "the transcript");

			// The first click on Send, with the box still empty, must add no row; the wait below
			// expects exactly two rows.
			Player.Click("ChatGui/TextEntryBox/SendButton");
			Player.Type("ChatGui/TextEntryBox/TextBox", "you too");
			Player.Click("ChatGui/TextEntryBox/SendButton");
			Game.Until(() => GameLines().SequenceEqual(new[] { a.Name + " good luck", name + " you too" }), "the sent line");
			// The server's stored chat for the game must hold both lines in order.
			Assert.Equal(new[] { "good luck", "you too" }, Server(s => s.Games.Single(g => g.Id == gameId).Chat.Select(c => c.message).ToList()));

			a.Send("gs/submit-chat", new { gameId, message = "thanks" });
			Game.Until(() => GameLines().LastOrDefault() == a.Name + " thanks", "the opponent's line");
		}
	}
}
