/*
 * Keeps one TCP connection to a chat server open while a player is logged in, and mirrors the
 * rooms, room members and messages that pass through it. Login and logout notifications open and
 * close the socket. Reads finish on an asynchronous callback, which splits the byte stream into
 * length-prefixed UTF-8 frames, decodes each into a typed server message and queues it. Update
 * empties that queue, so message handlers and the notifications they raise run from Update.
 * Outgoing messages use the same two-byte length prefix, and most send methods do nothing until
 * the server's first OKAY after the authenticate message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class CogLobbyChatNetworkController : CogMonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so the most recently awoken instance replaces any earlier one.
	/// </summary>
	private static CogLobbyChatNetworkController _instance; 
	
	public static CogLobbyChatNetworkController Instance { get { return _instance; } }
	
	/// <summary>
	/// Seconds of outbound silence before a ping. Every send through
	/// SendData(CogChatServerMessage), pings included, restarts this timer, so an idle
	/// authenticated connection sends a ping every 30 seconds.
	/// </summary>
	private const float PING_DURATION = 30f;
	/// <summary>
	/// Caps each joined room's list and the direct-message list. AddMessageToRoom adds first and
	/// then trims, so the 201st message removes the entry at index 0.
	/// </summary>
	public const int MAX_MESSAGES_PER_ROOM = 200;

	/// <summary>
	/// The maximum amount of data in the read buffer.
	/// </summary>
	private const int READ_BUFFER_SIZE = 32768;

	/// <summary>
	/// The port number for the remote device.
	/// </summary>
	private static int PORT_NUM { get { return int.Parse(Environment.GetEnvironmentVariable("COG_CHAT_PORT") ?? "5000"); } }
	
	private const string HOST_NAME_DEV = "dev.chatserver.example";
	/// <summary>
	/// Read from the environment on every access, so OpenConnection uses whatever COG_CHAT_HOST
	/// holds at that moment, or the default name when it is unset.
	/// </summary>
	private static string HOST_NAME_PROD { get { return Environment.GetEnvironmentVariable("COG_CHAT_HOST") ?? "prod.chatserver.example"; } }
	private const string HOST_NAME_TEST = "test.chatserver.example";
	
	/// <summary>
	/// The buffer to read incoming data into
	/// </summary>
	private byte[] _readBuffer = new byte[READ_BUFFER_SIZE];

	/// <summary>
	/// Received bytes that do not yet form a complete length-prefixed message
	/// </summary>
	private List<byte> _receivedBytes = new List<byte>();
	
	public CogChatUser MyUser{ get { return _myUser; } }
	
	/// <summary>
	/// Returns a shallow copy: callers may add or remove keys freely, but the message lists inside
	/// are the controller's own objects. Before the first successful connection it returns an empty
	/// dictionary.
	/// </summary>
	public Dictionary<long, List<CogChatMessage>> JoinedRooms 
	{
		get 
		{
			Dictionary<long, List<CogChatMessage>> rooms = new Dictionary<long, List<CogChatMessage>>();
			if(_joinedRooms != null) rooms = new Dictionary<long, List<CogChatMessage>>(_joinedRooms); 
			return rooms;
		} 
	}
	
	/// <summary>
	/// Same shallow copy as JoinedRooms; the user lists are shared with the controller.
	/// </summary>
	public Dictionary<long, List<CogChatUser>> RoomUsers 
	{
		get 
		{ 
			Dictionary<long, List<CogChatUser>> roomUsers = new Dictionary<long, List<CogChatUser>>();
			if(_roomUsers != null) roomUsers = new Dictionary<long, List<CogChatUser>>(_roomUsers); 
			return roomUsers;
		} 
	}
	
	/// <summary>
	/// A new list each call, holding the same room objects; empty before any connection.
	/// </summary>
	public List<CogChatRoom> AdvertisedRooms 
	{
		get 
		{ 
			List<CogChatRoom> advertisedRooms = new List<CogChatRoom>();
			if(_advertisedRooms != null) advertisedRooms = new List<CogChatRoom>(_advertisedRooms); 
			return advertisedRooms;
		} 
	}
	
	public List<CogChatRoom> UnadvertisedRooms 
	{
		get 
		{ 
			List<CogChatRoom> unadvertisedRooms = new List<CogChatRoom>();
			if(_unadvertisedRooms != null) unadvertisedRooms = new List<CogChatRoom>(_unadvertisedRooms); 
			return unadvertisedRooms;
		} 
	}

	public List<CogChatMessage> DirectMessages
	{
		get 
		{ 
			List<CogChatMessage> directMessages = new List<CogChatMessage>();
			if(_directMessages != null) directMessages = new List<CogChatMessage>(_directMessages);
			return directMessages; 
		}
	}
	
	/// <summary>
	/// A non-null _client is how OpenConnection and CloseConnection tell whether a connection
	/// exists.
	/// </summary>
	private TcpClient _client;
	private NetworkStream _networkStream;
	/// <summary>
	/// Set at the first OKAY handled after connecting and cleared by CloseConnection.
	/// </summary>
	private bool _authenticated = false;
	
	
	private CogChatUser _myUser;
	/// <summary>
	/// These collections stay null until OpenConnection succeeds, and each new connection replaces
	/// them with empty ones. Handlers such as SelfJoinedRoom and AddMessageToRoom index them
	/// without null checks.
	/// </summary>
	private Dictionary<long, List<CogChatMessage>> _joinedRooms;
	private Dictionary<long, List<CogChatUser>> _roomUsers;
	private List<CogChatRoom> _advertisedRooms;
	private List<CogChatRoom> _unadvertisedRooms;
	private List<CogChatMessage> _directMessages;

	/// <summary>
	/// Holds the text of the most recently decoded frame, written from the read callback.
	/// </summary>
	[HideInInspector]
	public string strMessage = string.Empty;

	/// <summary>
	/// Filled by ProcessCommands from the read callback and drained front to back by Update.
	/// </summary>
	private List<CogChatServerMessage> _pendingMessages = new List<CogChatServerMessage>();
	
	protected override void Awake()
	{
		base.Awake();
		_instance = this;
		GameObject.DontDestroyOnLoad(this);
	}
	
	/// <summary>
	/// Both room chat and direct chat notifications go to OnReceivedChatMessage; AddMessageToRoom
	/// then routes by message type. ExitChat removes all of these listeners.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		//listen for these to do stuffs
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedIn",OnUserLoggedIn);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedOut",OnUserLoggedOut);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogRoomListRetrieved", OnRoomListRetrieved);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserJoinedRoom", OnUserJoinedRoom);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserPartedRoom", OnUserPartedRoom);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogReceivedChatMessage", OnReceivedChatMessage);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogReceivedDirectMessage", OnReceivedChatMessage);
	}
	
	/// <summary>
	/// Handles every queued message in a single frame, oldest first. OKAY has no handler of its own
	/// and is used here only to complete authentication; every other message runs its own
	/// HandleMessage.
	/// </summary>
	protected override void Update()
	{
		//Do not update while the app is exiting.
		if (_pendingMessages.Count > 0 && _quitting == false)
		{
			while (_pendingMessages.Count > 0)
			{
				//Process Messages sequentially.
				if (_pendingMessages[0].command == "OKAY")
				{
					HandleOkayMessage();
				}
				else
				{
					_pendingMessages[0].HandleMessage();
				}

				// Removal comes after handling, so the message stays at index 0 while it is
				// processed.
				_pendingMessages.RemoveAt(0);
			}
		}

	}
	
	// Response to a successful login
	private void OnUserLoggedIn(Dictionary<string,object> notificationData)
	{
		OpenConnection();
	}

	private void OnUserLoggedOut(Dictionary<string, object> notificationData)
	{
		CloseConnection();
	}
	
	// Response to the public room list loading
	private void OnRoomListRetrieved(Dictionary<string,object> notificationData)
	{
		// Replaces the advertised list as a whole, so rooms missing from the new list drop out.
		// Unadvertised rooms are left untouched.
		_advertisedRooms = new List<CogChatRoom>();
		foreach(CogChatRoom room in (List<CogChatRoom>)notificationData["rooms"])
		{
			_advertisedRooms.Add(room);
		}
	}
	
	/// <summary>
	/// A room already in _joinedRooms is ignored and raises no notification. A room absent from the
	/// advertised list is tracked as unadvertised so that SelfPartedRoom can find it later. The
	/// incoming dictionary is annotated with advertised and newRoom=true and then re-sent as
	/// cogJoinedChatRoom.
	/// </summary>
	public void SelfJoinedRoom(Dictionary<string, object> notificationData)
	{
		CogChatRoom room = (CogChatRoom)notificationData["room"];
		List<CogChatUser> users = (List<CogChatUser>)notificationData["users"];
		if(_joinedRooms.ContainsKey(room.id)) return;
		
		bool advertised = false;
		foreach(var advertisedRoom in _advertisedRooms)
		{
			if(advertisedRoom.id == room.id)
			{
				advertised = true;
				break;
			}
		}
		if(!advertised)
		{
			_unadvertisedRooms.Add(room);
		}
		_roomUsers.Add(room.id, users);
		_joinedRooms.Add(room.id, new List<CogChatMessage>());
		notificationData["advertised"] = advertised;
		notificationData["newRoom"] = true;
		CogNotificationController.Instance.SendNotification("cogJoinedChatRoom",notificationData);
	}

	private void OnUserJoinedRoom(Dictionary<string,object> notificationData)
	{
		// A join for a room this client has no user list for is ignored.
		long roomId = (long)notificationData["roomId"];
		CogChatUser user = (CogChatUser)notificationData["user"];
		if(_roomUsers.ContainsKey(roomId))
			_roomUsers[roomId].Add(user);
	}
	
	/// <summary>
	/// Searches the advertised rooms first, then the unadvertised ones. If neither holds the id,
	/// nothing changes and no notification is sent.
	/// </summary>
	private void SelfPartedRoom(long roomId)
	{
		CogChatRoom room = null;
		bool advertised = false;
		//Find and remove the room.
		foreach(var advertisedRoom in _advertisedRooms)
		{
			if(advertisedRoom.id == roomId)
			{
				advertised = true;
				room = advertisedRoom;
				break;
			}
		}
		if(room == null)
		{
			foreach(var unAdvertisedRoom in _unadvertisedRooms)
			{
				if(unAdvertisedRoom.id == roomId)
				{
					room = unAdvertisedRoom;
					advertised = false;
					break;
				}
			}
		}
		//If we found the room, update the lobby chat room, send notifications etc.
		if(room != null)
		{
			// Advertised rooms stay in the advertised list after parting; only unadvertised rooms
			// are dropped.
			if(!advertised)
			{
				_unadvertisedRooms.Remove(room);
			}
			if(_joinedRooms.ContainsKey(room.id))
			{
				_joinedRooms.Remove(room.id);
			}
			if(_roomUsers.ContainsKey(room.id))
			{
				_roomUsers.Remove(room.id);
			}
			
			Dictionary<string, object> notificationData = new Dictionary<string, object>();
			notificationData["room"] = room;
			notificationData["advertised"] = advertised;
			CogNotificationController.Instance.SendNotification("cogPartedChatRoom", notificationData);
		}
	}
	
	/// <summary>
	/// Users are matched by id, not by reference. If several entries share the id, only the last
	/// match is removed.
	/// </summary>
	private void OnUserPartedRoom(Dictionary<string,object> notificationData)
	{
		long roomId = (long)notificationData["roomId"];
		CogChatUser user = (CogChatUser)notificationData["user"];
		if(_roomUsers.ContainsKey(roomId))
		{
			CogChatUser removeUser = null;
			foreach(var roomUser in _roomUsers[roomId])
			{
				if(roomUser.id == user.id)
				{
					removeUser = roomUser;
				}
			}
			if(removeUser != null)
			{
				_roomUsers[roomId].Remove(removeUser);
			}
		}
	}
	
	private void OnReceivedChatMessage(Dictionary<string,object> notificationData)
	{
		CogChatMessage message = (CogChatMessage)notificationData["message"];
		AddMessageToRoom(message);
	}
	
	/// <summary>
	/// DIRECT messages always go to the direct list, whatever their roomId. Other messages are kept
	/// only when their room is joined and are silently dropped otherwise.
	/// </summary>
	public void AddMessageToRoom(CogChatMessage message)
	{
		if(message.type != (int)ChatMessageType.DIRECT && _joinedRooms.ContainsKey(message.roomId))
		{
			_joinedRooms[message.roomId].Add(message);
			if(_joinedRooms[message.roomId].Count > MAX_MESSAGES_PER_ROOM)
			{
				_joinedRooms[message.roomId].RemoveAt(0);
			} 	
		}
		else if(message.type == (int)ChatMessageType.DIRECT)
		{
			_directMessages.Add(message);
			if(_directMessages.Count > MAX_MESSAGES_PER_ROOM)
			{
				_directMessages.RemoveAt(0);
			}
		}
	}
	
	/// <summary>
	/// Open a connection with the chat service.
	/// </summary>
	/// <returns>The connection.</returns>
	private void OpenConnection()
	{ 
		// Returns at once if already connected, so a repeated login notification does not open a
		// second socket.
		if(_client != null) return;
		
		string hostName = null;
		
		//Set hostName.
		hostName = HOST_NAME_PROD;

		try
		{
			//Open TCP connection.
			_client = new TcpClient(hostName, PORT_NUM);
			
			_networkStream = _client.GetStream();
			// Drops any partial frame left over from an earlier connection.
			_receivedBytes.Clear();
			// Starts the read loop; DoRead issues the next BeginRead after handling each chunk.
			_networkStream.BeginRead(_readBuffer,0,READ_BUFFER_SIZE,DoRead,null);
			
			Debug.Log("[chat] Connected to the chat server! ");
			
			SendAuthenticateMessage();
			
			// Fresh state for this connection; rooms and messages from any earlier connection are
			// discarded.
			_roomUsers = new Dictionary<long, List<CogChatUser>>();
			_joinedRooms = new Dictionary<long, List<CogChatMessage>>();
			_advertisedRooms = new List<CogChatRoom>();
			_unadvertisedRooms = new List<CogChatRoom>();
			_directMessages = new List<CogChatMessage>();
			_myUser = new CogChatUser();
			// The local identity, used as the sender of messages echoed locally by the send
			// methods.
			_myUser.id = CogPlayerController.Instance.Player.UserId;
			_myUser.name = CogPlayerController.Instance.Player.Username;
		}
		catch(Exception ex)
		{
			// If the TcpClient constructor threw, _client is still null, so a later login
			// notification tries again.
			Debug.LogError("Unable to connect to chat server at " + hostName + ":" + PORT_NUM);
			Debug.LogError(ex.ToString());
		}
	}
	
	// Close tcp connection on invoke
	private void CloseConnection(){
		
		// Does nothing when no client exists, so calling it twice is harmless.
		if(_client != null)
		{
			_networkStream.Close();
			_networkStream = null;
			
			_client.Close();
			_client = null;
			
			_authenticated = false;
			
			// With no argument this cancels every pending Invoke on this component, including the
			// scheduled ping.
			CancelInvoke();
		}
	}
	
	// Read data from the tcp connection
	private void DoRead(IAsyncResult ar)
	{ 
		// The connection may have been closed, or the app may be exiting.
		if (_client == null || _networkStream == null || _quitting) return;

		try
		{
			//Handle the read request and send another if necessary
			int nBytesRead = _networkStream.EndRead(ar);
			// A read of zero bytes means the server closed the connection.
			if (nBytesRead < 1)
			{
				CloseConnection();
				return;
			}
			for (int i = 0; i < nBytesRead; i++)
			{
				_receivedBytes.Add(_readBuffer[i]);
			}

			// Each frame is a big-endian 16-bit length followed by that many UTF-8 bytes. For the
			// header 0x01 0x2C the length is (1 << 8) | 44 = 300, so the loop waits until 302
			// bytes are buffered. A single read can complete several frames, or none.
			while (_receivedBytes.Count >= 2)
			{
				int length = (_receivedBytes[0] << 8) | _receivedBytes[1];
				if (_receivedBytes.Count < length + 2) break;
				strMessage = System.Text.Encoding.UTF8.GetString(_receivedBytes.GetRange(2, length).ToArray());
				_receivedBytes.RemoveRange(0, length + 2);

				ProcessCommands(strMessage);
			}

			// Re-armed only after a chunk is fully processed; any exception instead logs the error
			// and closes the connection.
			_networkStream.BeginRead(_readBuffer,0,READ_BUFFER_SIZE,DoRead,null);
			
		}
		catch(Exception ex)
		{
			Debug.LogError(ex.ToString());
			CloseConnection();
		}
	}
	
	// Decode Data into Messages
	private void ProcessCommands(string strMessage)
	{
		Debug.Log("[chat] Received message from chat server: " + strMessage);
		// The first decode only reads the command; known commands are then decoded again into
		// their specific message type.
		CogChatServerMessage message = CogUtil.Decode<CogChatServerMessage>(strMessage);
		if(message == null)
		{
			return;
		}
		// OKAY and unknown commands keep the base decode and are still queued for Update.
		switch(message.command)
		{
		case "OKAY":
			break;
		case "CHAT":
			message = CogUtil.Decode<CogInboundChat>(strMessage);
			break;
		case "DCHT":
			message = CogUtil.Decode<CogInboundDirectChat>(strMessage);
			break;
		case "ERRR":
			message = CogUtil.Decode<CogInboundError>(strMessage);
			break;
		case "JNRM":
			message = CogUtil.Decode<CogInboundJoinedRoom>(strMessage);
			break;
		case "PTRM":
			message = CogUtil.Decode<CogInboundPartedRoom>(strMessage);
			break;
		case "RLST":
			message = CogUtil.Decode<CogInboundRoomList>(strMessage);
			break;
		case "RULT":
			message = CogUtil.Decode<CogInboundRoomUserList>(strMessage);
			break;
		case "RDTL":
			message =CogUtil.Decode<CogInboundRoomDetail>(strMessage);
			break;
		}
		_pendingMessages.Add(message);
	}
	
	/// <summary>
	/// Send a message other that "PING"
	/// </summary>
	/// <param name="msg">The message</param>
	private void SendData(CogChatServerMessage msg)
	{
		// Every message sent through this overload pushes the next ping back to PING_DURATION
		// seconds from now.
		CancelInvoke("SendPingMessage");
		Invoke("SendPingMessage", PING_DURATION);
		SendData(CogUtil.Encode(msg));
	}
	
	// Send a message over the tcp connection
	private void SendData(string data)
	{
		//only send when there is a stream open.
		if(_networkStream == null) return;
		
		//pack the data
		short dataLength = (short)Encoding.UTF8.GetByteCount(data);
		// The byte count, not the character count, is sent. For "hello" it is 5; on a
		// little-endian machine the bytes come out 0x05 0x00 and are reversed to 0x00 0x05.
		byte[] dataLengthBytes = BitConverter.GetBytes(dataLength);
		
		//convert to big endian if necessary
		if(BitConverter.IsLittleEndian)
		{
			Array.Reverse(dataLengthBytes);
		}
		
		byte[] messageBytes = Encoding.UTF8.GetBytes(data);
		
		// The writer is not disposed, because disposing a BinaryWriter would also close the
		// network stream.
		BinaryWriter writer = new BinaryWriter(_networkStream);
		try
		{
			//Send Data
			writer.Write(dataLengthBytes[0]);
			writer.Write(dataLengthBytes[1]);
			writer.Write(messageBytes);
			writer.Flush();
		}
		catch(Exception ex)
		{
			// Write failures are only logged; the connection is left open.
			Debug.LogException(ex);
		}	
	}
	
	/// <summary>
	/// No _authenticated check here, since the OKAY reply to this message is what sets that flag.
	/// </summary>
	public void SendAuthenticateMessage()
	{
		CogOutboundAuthenticate msg = new CogOutboundAuthenticate();
		msg.token = CogNetwork.CogSession.Instance.Token;
		SendData(msg);
	}
	
	public void SendPingMessage()
	{	
		// Once unauthenticated, no ping is sent and SendData is not reached, so the repeating ping
		// chain stops.
		if(!_authenticated)
			return;
		
		CogOutboundPing msg = new CogOutboundPing();
		SendData(msg);
	}

	public void SendChatMessage(long roomId, string message, int type = (int)ChatMessageType.CHAT)
	{
		if (!_authenticated)
			return;

		//Send message to server
		CogOutboundChat msg = new CogOutboundChat();
		msg.chat = message;
		msg.roomId = roomId;
		msg.type = type;
		SendData(msg);
		
		//"Receive" the message to update the chat display in the lobby
		CogChatMessage chatMessage = new CogChatMessage();
		chatMessage.roomId = roomId;
		chatMessage.message = message;
		chatMessage.type = type;
		chatMessage.user = _myUser;
		// The local echo goes through OnReceivedChatMessage and AddMessageToRoom, so the sender's
		// line is stored without waiting for the server.
		CogNotificationController.Instance.SendNotification("cogReceivedChatMessage", "message", chatMessage);

	}

	public void SendDirectChatMessage(long? userId, string name, string message)
	{
		if (!_authenticated)
			return;

		//Send message to server
		CogOutboundDirectChat msg = new CogOutboundDirectChat();
		msg.userId = userId;
		msg.name = name;
		msg.chat = message;
		SendData(msg);
		
		//"Receive" the message to update the chat display in the lobby
		CogChatMessage chatMessage = new CogChatMessage();
		// A direct message has no room; AddMessageToRoom files it by its DIRECT type.
		chatMessage.roomId = -1;
		chatMessage.message = message;
		chatMessage.type = (int)ChatMessageType.DIRECT;
		chatMessage.user = _myUser;
		CogNotificationController.Instance.SendNotification("cogReceivedChatMessage", "message", chatMessage);

	}
	
	public void SendJoinMessage(string name)
	{
		if (!_authenticated)
			return;
		
		bool alreadyJoined = false;
		CogChatRoom matchingRoom = null;
		
		List<CogChatRoom> allRooms = new List<CogChatRoom>();
		allRooms.AddRange(_unadvertisedRooms);
		allRooms.AddRange(_advertisedRooms);
		foreach(var room in allRooms)
		{
			// Names are compared case-insensitively, and only rooms already joined count as a
			// match.
			if(room.name.ToLower() == name.ToLower() && _joinedRooms.ContainsKey(room.id) )
			{
				alreadyJoined = true;
				matchingRoom = room;
				break;
			}
		}
		
		if(alreadyJoined)
		{
			Dictionary<string,object> notificationData = new Dictionary<string, object>();
			notificationData["room"] = matchingRoom;
			notificationData["users"] = _roomUsers[matchingRoom.id];
			notificationData["newRoom"] = false;
			// An already-joined room is re-announced from local state with newRoom=false, and
			// nothing is sent to the server.
			CogNotificationController.Instance.SendNotification("cogJoinedChatRoom", notificationData);
		}
		else
		{
			CogOutboundJoin msg = new CogOutboundJoin();
			msg.name = name;
			SendData(msg);
		}
	}
	
	public void SendPartMessage(long roomId)
	{
		if (!_authenticated)
			return;

		CogOutboundPart msg = new CogOutboundPart();
		msg.roomId = roomId;
		SendData(msg);
		// Local state is updated right away, without waiting for any reply from the server.
		SelfPartedRoom(roomId);

	}
	
	public void SendRoomListMessage()
	{
		if (!_authenticated)
			return;

		CogOutboundRoomList msg = new CogOutboundRoomList();
		SendData(msg);
	}

	private void HandleOkayMessage()
	{
		//We can assume the very first okay message is for the 
		//authenticate message.
		if(!_authenticated)
		{
			_authenticated = true;
			SendRoomListMessage();
		}
	}
	
	private void HandleErrorMessage(Dictionary<string,object> notificationData)
	{
		Debug.LogError("[dbg] Handle Error!");
	}

	protected void ExitChat()
	{
		try
		{
			// Runs on both quit and destroy; the second call finds _client already null, so
			// CloseConnection does nothing.
			CogNotificationController.Instance.RemoveAll(this);
			CloseConnection();
		}
		catch(Exception ex)
		{
			Debug.LogError("Error while exiting lobby chat network controller: " + ex.Message);
		}
	}

	protected override void OnApplicationQuit()
	{
		ExitChat();
		base.OnApplicationQuit();
	}

	protected override void OnDestroy() 
	{
		ExitChat();
		base.OnDestroy();
	}

}
