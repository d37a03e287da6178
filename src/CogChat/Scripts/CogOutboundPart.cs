/// <summary>
/// Outgoing message carrying a room id, tagged with command PART.
/// </summary>
public class CogOutboundPart : CogChatServerMessage
{
	public long roomId;

	public CogOutboundPart() : base()
	{
		command = "PART";
	}
}
