/// <summary>
/// Outgoing message carrying a name, tagged with command JOIN.
/// </summary>
public class CogOutboundJoin : CogChatServerMessage
{
	public string name;

	public CogOutboundJoin() : base()
	{
		command = "JOIN";
	}
}
