// Part of the stand-in for the game's server: the lobby chat server (TCP, each message a 2-byte big-endian length then JSON).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace GameServerStandIn
{
	sealed class Chat
	{
		// error codes the client knows
		const int InvalidUser = 100, InvalidRoom = 101, NotInRoom = 103, InvalidMessage = 104, NoAuth = 105, UnknownCommand = 106, InvalidToken = 108, InvalidRoomName = 109;

		sealed class Client
		{
			public TcpClient Tcp;
			public Account User;
			public readonly Channel<byte[]> Outbox = Channel.CreateUnbounded<byte[]>();
		}

		readonly TcpListener _listener;
		readonly State _state;
		readonly Action<string> _log;
		readonly List<Client> _clients = new List<Client>();
		public readonly int Port;

		public Chat(State state, int port, Action<string> log)
		{
			_state = state;
			_log = log;
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
			Task.Run(Accept);
		}

		public void Stop()
		{
			_listener.Stop();
			lock (_state)
			{
				_clients.ForEach(c => c.Tcp.Close());
			}
		}

		async Task Accept()
		{
			while (true)
			{
				TcpClient tcp;
				try
				{
					tcp = await _listener.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					return;
				}
				Client client = new Client { Tcp = tcp };
				lock (_state)
				{
					_clients.Add(client);
				}
				_ = Task.Run(() => Write(client));
				_ = Task.Run(() => Read(client));
			}
		}

		async Task Write(Client client)
		{
			try
			{
				await foreach (byte[] message in client.Outbox.Reader.ReadAllAsync())
				{
					await client.Tcp.GetStream().WriteAsync(message, 0, message.Length);
				}
			}
			catch (Exception)
			{
				// the client went away
			}
		}

		async Task Read(Client client)
		{
			byte[] header = new byte[2];
			try
			{
				NetworkStream stream = client.Tcp.GetStream();
				while (true)
				{
					await stream.ReadExactlyAsync(header, 0, 2);
					byte[] body = new byte[header[0] << 8 | header[1]];
					await stream.ReadExactlyAsync(body, 0, body.Length);
					JsonObject message = null;
					try
					{
						message = JsonNode.Parse(body) as JsonObject;
					}
					catch (Exception)
					{
					}
					lock (_state)
					{
						Handle(client, message ?? new JsonObject());
					}
				}
			}
			catch (Exception)
			{
				// closed
			}
			lock (_state)
			{
				_clients.Remove(client);
				client.Outbox.Writer.TryComplete();
				client.Tcp.Close();
				if (client.User != null && !_clients.Any(c => c.User == client.User))
				{
					foreach (ChatRoom room in _state.ChatRooms.Where(r => r.Members.Contains(client.User.Id)).ToList()) Leave(room, client.User);
				}
			}
		}

		void Send(Client client, object message)
		{
			string json = Server.ToJson(message);
			byte[] body = Encoding.UTF8.GetBytes(json), framed = new byte[body.Length + 2];
			framed[0] = (byte)(body.Length >> 8);
			framed[1] = (byte)body.Length;
			body.CopyTo(framed, 2);
			client.Outbox.Writer.TryWrite(framed);
		}

		void SendTo(long userId, object message)
		{
			foreach (Client client in _clients.Where(c => c.User != null && c.User.Id == userId)) Send(client, message);
		}

		void Error(Client client, int code, string message)
		{
			Send(client, new { command = "ERRR", code, message });
		}

		object UserJson(Account a)
		{
			return new { id = a.Id, name = a.Name, ranking = _state.Rank(a) };
		}

		void Leave(ChatRoom room, Account user)
		{
			room.Members.Remove(user.Id);
			foreach (long member in room.Members) SendTo(member, new { command = "PTRM", roomId = room.Id, user = UserJson(user) });
			if (!room.Advertised && room.Members.Count == 0) _state.ChatRooms.Remove(room);
		}

		void Handle(Client client, JsonObject m)
		{
			string command = m["command"]?.ToString();
			Account me = client.User;
			_log?.Invoke("chat " + command + " " + (me != null ? me.Name : ""));
			if (command == "AUTH")
			{
				string token = m["token"]?.ToString();
				client.User = string.IsNullOrEmpty(token) ? null : _state.Accounts.FirstOrDefault(a => a.Tokens.Contains(token));
				if (client.User == null) Error(client, InvalidToken, "Unknown token");
				else Send(client, new { command = "OKAY" });
				return;
			}
			if (me == null)
			{
				Error(client, NoAuth, "Not authenticated");
				return;
			}
			ChatRoom room = _state.ChatRooms.FirstOrDefault(r => r.Id == Call.Long(m["roomId"]));
			switch (command)
			{
				case "PING":
					Send(client, new { command = "OKAY" });
					break;
				case "RLST":
					Send(client, new { command = "RLST", rooms = _state.ChatRooms.Where(r => r.Advertised).Select(r => new { id = r.Id, name = r.Name }).ToList() });
					break;
				case "JOIN":
					// joins a room by name, making an unadvertised one if none has it
					string name = (m["name"]?.ToString() ?? "").Trim();
					if (!Regex.IsMatch(name, "^[A-Za-z0-9 _-]{1,32}$"))
					{
						Error(client, InvalidRoomName, "Invalid room name");
						break;
					}
					room = _state.ChatRooms.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
					if (room == null) _state.ChatRooms.Add(room = new ChatRoom { Id = _state.NewId(), Name = name });
					if (!room.Members.Contains(me.Id))
					{
						foreach (long member in room.Members) SendTo(member, new { command = "JNRM", roomId = room.Id, user = UserJson(me) });
						room.Members.Add(me.Id);
					}
					Send(client, new { command = "RDTL", roomId = room.Id, name = room.Name, users = room.Members.Select(id => UserJson(_state.User(id))).ToList() });
					break;
				case "PART":
					if (room == null) Error(client, InvalidRoom, "No such room");
					else if (!room.Members.Contains(me.Id)) Error(client, NotInRoom, "Not in that room");
					else
					{
						Leave(room, me);
						Send(client, new { command = "OKAY" });
					}
					break;
				case "CHAT":
					string chat = m["chat"]?.ToString();
					if (room == null) Error(client, InvalidRoom, "No such room");
					else if (!room.Members.Contains(me.Id)) Error(client, NotInRoom, "Not in that room");
					else if (string.IsNullOrWhiteSpace(chat)) Error(client, InvalidMessage, "Empty message");
					else
					{
						room.Log.Add(me.Name + ": " + chat);
						object message = new { command = "CHAT", roomId = room.Id, chat, type = (int)(Call.Long(m["type"]) ?? 0), user = UserJson(me) };
						foreach (long member in room.Members.Where(id => id != me.Id)) SendTo(member, message);
					}
					break;
				case "DRCT":
					// a direct message to a signed-in user, by id or by name
					long? userId = Call.Long(m["userId"]);
					Account to = userId != null ? _state.User(userId.Value) : _state.FindUser(m["name"]?.ToString() ?? "");
					if (to == null || !_clients.Any(c => c.User == to)) Error(client, InvalidUser, "No such user");
					else if (string.IsNullOrWhiteSpace(m["chat"]?.ToString())) Error(client, InvalidMessage, "Empty message");
					else SendTo(to.Id, new { command = "DCHT", user = UserJson(me), chat = m["chat"].ToString() });
					break;
				default:
					Error(client, UnknownCommand, "Unknown command " + command);
					break;
			}
		}
	}
}
