/*
 * Packs the room id and the departing user into a dictionary under "roomId" and "user", then
 * broadcasts it as "cogUserPartedRoom".
 */
using System.Collections.Generic;

public class CogInboundPartedRoom : CogChatServerMessage
{
	public long roomId;
	public CogChatUser user;

	public CogInboundPartedRoom() : base() { }

	public override void HandleMessage()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["roomId"] = roomId;
		data["user"] = user;
		CogNotificationController.Instance.SendNotification("cogUserPartedRoom", data);
	}
}
