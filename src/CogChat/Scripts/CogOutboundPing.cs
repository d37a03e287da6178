/// <summary>
/// Outgoing message with no payload, tagged with command PING.
/// </summary>
public class CogOutboundPing : CogChatServerMessage
{
	public CogOutboundPing() : base()
	{
		command = "PING";
	}
}
