public class CogChatServerMessage
{
	// AUTH, CHAT, DRCT, JOIN, PART, PING, RLST
	public string command;

	public virtual void HandleMessage() { }
}
