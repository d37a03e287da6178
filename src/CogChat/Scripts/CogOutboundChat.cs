/// <summary>
/// Outgoing chat with room id, text and type; command CHAT.
/// </summary>
public class CogOutboundChat : CogChatServerMessage
{
	public long roomId;
	public string chat;
	public int type;

	public CogOutboundChat() : base()
	{
		command = "CHAT";
	}
}
