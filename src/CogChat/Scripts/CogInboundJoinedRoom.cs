/*
 * Packs the room id and the joining user into a dictionary under "roomId" and "user", then
 * broadcasts it as "cogUserJoinedRoom".
 */
using System.Collections.Generic;

public class CogInboundJoinedRoom : CogChatServerMessage
{
	public long roomId;
	public CogChatUser user;

	public CogInboundJoinedRoom() : base() { }

	public override void HandleMessage()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["roomId"] = roomId;
		data["user"] = user;
		CogNotificationController.Instance.SendNotification("cogUserJoinedRoom", data);
	}
}
