/// <summary>
/// Outgoing direct chat with optional user id, name and text; command DRCT.
/// </summary>
public class CogOutboundDirectChat : CogChatServerMessage
{
	public long? userId = null;
	public string name;
	public string chat;

	public CogOutboundDirectChat() : base()
	{
		command = "DRCT";
	}
}
