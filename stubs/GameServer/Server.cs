// Part of the stand-in for the game's server: the HTTP plumbing, the routes and the API the tests use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GameServerStandIn
{
	// marks a service method with its path; open = no token needed
	[AttributeUsage(AttributeTargets.Method)]
	sealed class PathAttribute : Attribute
	{
		public readonly string Path;
		public readonly bool Open;
		public PathAttribute(string path, bool open = false) { Path = path; Open = open; }
	}

	public sealed class Reply
	{
		public int Status;
		public object Body;
	}

	// one request: its JSON message, the signed-in account (or null) and the long-poll flag
	public sealed class Call
	{
		public JsonNode Json;
		public Account User;
		public bool Poll;

		public JsonNode this[string key] { get { return Json is JsonObject o && o.TryGetPropertyValue(key, out JsonNode n) ? n : null; } }
		public long L(string key) { return Long(this[key]) ?? 0; }
		public long? NL(string key) { return Long(this[key]); }
		public string S(string key) { return this[key] is JsonValue v && v.TryGetValue(out string s) ? s : null; }
		public bool B(string key) { return this[key] is JsonValue v && v.TryGetValue(out bool b) && b; }
		public List<long> Ls(string key) { return this[key] is JsonArray a ? a.Select(Long).Where(x => x != null).Select(x => x.Value).ToList() : new List<long>(); }
		public List<string> Ss(string key) { return this[key] is JsonArray a ? a.Where(x => x != null).Select(x => x.ToString()).ToList() : new List<string>(); }

		public static long? Long(JsonNode n)
		{
			if (!(n is JsonValue v)) return null;
			if (v.TryGetValue(out long l)) return l;
			if (v.TryGetValue(out double d)) return (long)d;
			if (v.TryGetValue(out string s) && long.TryParse(s, out l)) return l;
			return null;
		}
	}

	public sealed partial class Server
	{
		static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static readonly object Empty = new { };
		public static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(25);

		readonly HttpListener _http = new HttpListener();
		readonly Dictionary<string, (Func<Call, Reply> Run, bool Open)> _routes = new Dictionary<string, (Func<Call, Reply>, bool)>();
		readonly CancellationTokenSource _stop = new CancellationTokenSource();
		Chat _chat;

		public State State { get; private set; }
		public string Url { get; private set; }
		public int HttpPort { get; private set; }
		public int ChatPort { get { return _chat.Port; } }
		public Action<string> Log;

		#region Public API
		// Starts both servers on 127.0.0.1 (port 0 = a free port); log gets one line per request.
		public static Server Start(int httpPort = 0, int chatPort = 0, Action<string> log = null)
		{
			Server server = new Server { State = new State(new Content(Content.FindFolder())), Log = log };
			foreach (MethodInfo m in typeof(Server).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
			{
				PathAttribute path = m.GetCustomAttribute<PathAttribute>();
				if (path != null) server._routes[path.Path] = ((Func<Call, Reply>)m.CreateDelegate(typeof(Func<Call, Reply>), server), path.Open);
			}
			server.HttpPort = httpPort != 0 ? httpPort : FreePort();
			server.Url = "http://127.0.0.1:" + server.HttpPort + "/";
			server._http.Prefixes.Add(server.Url);
			server._http.Start();
			server._chat = new Chat(server.State, chatPort, log);
			Task.Run(server.Listen);
			return server;
		}

		public void Stop()
		{
			_stop.Cancel();
			_http.Close();
			_chat.Stop();
		}

		// The one test-only change: adds amount (may be negative) to a user's balance of a currency (1 crystals, 2 coins).
		public void Grant(string userName, long currencyId, int amount)
		{
			lock (State)
			{
				Account a = State.FindUser(userName);
				if (a == null) throw new ArgumentException("No such user: " + userName);
				State.Credit(a, currencyId, amount);
			}
		}
		#endregion

		#region Plumbing
		static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		async Task Listen()
		{
			while (!_stop.IsCancellationRequested)
			{
				HttpListenerContext context;
				try
				{
					context = await _http.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Handle(context));
			}
		}

		async Task Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath.Trim('/');
			if (path.StartsWith("cdn/"))
			{
				await Cdn(context, path.Substring(4));
				return;
			}
			Call call = new Call { Poll = context.Request.QueryString["poll"] == "1" };
			int status;
			string json;
			try
			{
				string body;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					body = await reader.ReadToEndAsync();
				}
				call.Json = ParseMessage(body);
				string token = context.Request.Headers["Authorization"];
				lock (State)
				{
					call.User = string.IsNullOrEmpty(token) ? null : State.Accounts.FirstOrDefault(a => a.Tokens.Contains(token));
				}
				(status, json) = Run(path, call);
				DateTime until = DateTime.UtcNow + PollTimeout;
				// long poll: wait until the user has notifications or the time is up
				while (json == null)
				{
					TimeSpan left = until - DateTime.UtcNow;
					if (left <= TimeSpan.Zero || _stop.IsCancellationRequested)
					{
						(status, json) = (200, "{\"notifications\":[]}");
						break;
					}
					try
					{
						await call.User.Signal.WaitAsync(left, _stop.Token);
					}
					catch (OperationCanceledException)
					{
					}
					(status, json) = Run(path, call);
				}
			}
			catch (Exception e)
			{
				(status, json) = Answer(Fail(500, e.Message));
			}
			Log?.Invoke("POST /" + path + " " + (call.User != null ? call.User.Name + " " : "") + status);
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(json);
				context.Response.StatusCode = status;
				context.Response.ContentType = "application/json";
				context.Response.ContentLength64 = bytes.Length;
				await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				// the client went away
			}
		}

		// runs a route under the state's lock; json null = wait (long poll)
		(int, string) Run(string path, Call call)
		{
			if (!_routes.TryGetValue(path, out var route)) return Answer(Fail(404, "Unknown service " + path));
			if (!route.Open && call.User == null) return Answer(Fail(401, "Not signed in"));
			lock (State)
			{
				Reply reply = route.Run(call);
				return reply == null ? (200, null) : Answer(reply);
			}
		}

		static (int, string) Answer(Reply reply)
		{
			return (reply.Status, ToJson(reply.Body));
		}

		static JsonNode ParseMessage(string body)
		{
			foreach (string pair in body.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && WebUtility.UrlDecode(pair.Substring(0, eq)) == "message")
				{
					return JsonNode.Parse(WebUtility.UrlDecode(pair.Substring(eq + 1))) ?? new JsonObject();
				}
			}
			return new JsonObject();
		}

		public static string ToJson(object value)
		{
			return JsonSerializer.Serialize(value, value == null ? typeof(object) : value.GetType(), JsonOptions);
		}

		static Reply Ok(object body)
		{
			return new Reply { Status = 200, Body = body };
		}

		// an error answer: {"code":"-N","message":"..."} as the handlers decode it
		static Reply Fail(int status, string message, string code = null)
		{
			Dictionary<string, string> body = new Dictionary<string, string> { { "message", message } };
			if (code != null) body["code"] = code;
			return new Reply { Status = status, Body = body };
		}

		// code -5 when the request names a client version older than the required one (the game services' unless named);
		// 426, not 400, which the matchmaking handlers read as "already in the queue" without looking at the code
		Reply OldClient(Call c, string required = null)
		{
			string version = c.S("clientVersion");
			if (!string.IsNullOrEmpty(version) && Version.TryParse(version, out Version have) && Version.TryParse(required ?? State.RequiredClientVersion, out Version need) && have < need)
			{
				return Fail(426, "A new version of the game is required", "-5");
			}
			return null;
		}
		#endregion
	}
}
