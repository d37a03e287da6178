/// <summary>
/// Room identified by an id, with a display name.
/// </summary>
public class CogChatRoom
{
	public long id;
	public string name;
}
