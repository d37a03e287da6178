/*
 * Takes the same path as the room detail: a CogChatRoom holding only its id, so its name stays
 * null, goes with the users to SelfJoinedRoom.
 */
using System.Collections.Generic;

public class CogInboundRoomUserList : CogChatServerMessage
{
	public long roomId;
	public List<CogChatUser> users;

	public CogInboundRoomUserList() : base() { }

	public override void HandleMessage()
	{
		CogChatRoom chatRoom = new CogChatRoom();
		chatRoom.id = roomId;

		Dictionary<string, object> data = new Dictionary<string, object>();
		data["room"] = chatRoom;
		data["users"] = users;

		CogLobbyChatNetworkController.Instance.SelfJoinedRoom(data);
	}
}
