/// <summary>
/// Outgoing message with no payload, tagged with command RLST.
/// </summary>
public class CogOutboundRoomList: CogChatServerMessage
{
	public CogOutboundRoomList() : base()
	{
		command = "RLST";
	}
}
