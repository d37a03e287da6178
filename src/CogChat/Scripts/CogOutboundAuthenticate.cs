/// <summary>
/// Outgoing message carrying a token, tagged with command AUTH.
/// </summary>
public class CogOutboundAuthenticate : CogChatServerMessage
{
	public string token;

	public CogOutboundAuthenticate() : base()
	{
		command = "AUTH";
	}
}
