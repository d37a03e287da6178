/*
 * Broadcasts the received room list as "cogRoomListRetrieved" under key "rooms".
 */
using System.Collections.Generic;

public class CogInboundRoomList : CogChatServerMessage
{
	public List<CogChatRoom> rooms;

	public CogInboundRoomList() : base() { }

	public override void HandleMessage()
	{
		CogNotificationController.Instance.SendNotification("cogRoomListRetrieved", "rooms", rooms);
	}
}
