/// <summary>
/// Converts an inbound room chat into a CogChatMessage stamped with the local receive time, then
/// broadcasts it as "cogReceivedChatMessage" under key "message".
/// </summary>
public class CogInboundChat : CogChatServerMessage
{
	public long roomId;
	public string chat;
	public int type;
	public CogChatUser user;

	public CogInboundChat() : base() { }

	public override void HandleMessage()
	{
		CogChatMessage message = new CogChatMessage();
		message.roomId = roomId;
		message.message = chat;
		message.type = type;
		message.user = user;

		CogNotificationController.Instance.SendNotification("cogReceivedChatMessage", "message", message);
	}
}
