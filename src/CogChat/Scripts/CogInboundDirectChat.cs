/// <summary>
/// Builds a Direct-typed CogChatMessage whose roomId stays -1, because it has no room, and
/// broadcasts it as "cogReceivedDirectMessage" under key "message".
/// </summary>
public class CogInboundDirectChat : CogChatServerMessage
{
	public CogChatUser user;
	public string chat;

	public CogInboundDirectChat() : base() { }

	public override void HandleMessage()
	{
		CogChatMessage message = new CogChatMessage();
		message.message = chat;
		message.user = user;
		message.type = (int)CogChatMessage.MessageType.Direct;
		CogNotificationController.Instance.SendNotification("cogReceivedDirectMessage", "message", message);
	}
}
