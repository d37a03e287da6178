/*
 * Each message is stamped with milliseconds since the Unix epoch in UTC when it is constructed,
 * and messages sort by that time, earliest first.
 */
using System;

public class CogChatMessage : IComparable<CogChatMessage>
{
	public enum MessageType
	{
		Normal = 1,
		Emote,
		Direct,
		System,
		Error
	}

	public long roomId = -1;
	public int type = (int)MessageType.Normal;
	public CogChatUser user;
	public long timestamp;
	public string message;

	public CogChatMessage()
	{
		timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
	}

	public virtual int CompareTo(CogChatMessage msg)
	{
		return timestamp.CompareTo(msg.timestamp);
	}
}
