/*
 * Builds a CogChatRoom from the id and name and passes it with the user list, under "room" and
 * "users", directly to the lobby chat controller's SelfJoinedRoom rather than as a notification.
 */
using System.Collections.Generic;

public class CogInboundRoomDetail : CogChatServerMessage
{
	public long roomId;
	public string name;
	public List<CogChatUser> users;

	public CogInboundRoomDetail() : base() { }

	public override void HandleMessage()
	{
		CogChatRoom room = new CogChatRoom();
		room.id = roomId;
		room.name = name;

		Dictionary<string, object> data = new Dictionary<string, object>();
		data["room"] = room;
		data["users"] = users;

		CogLobbyChatNetworkController.Instance.SelfJoinedRoom(data);
	}
}
