/*
 * Chat message record; CompareTo orders messages by ascending date, and gameTurn stays -1 unless
 * set.
 */
using System;
using UnityEngine;



public class CogSerializableChatMessage : CogSerializableObject, IComparable<CogSerializableChatMessage>
{	
	
	public string message;
	
	public long userId;
	
	public long date;
	
	public int gameTurn = -1;
	
	public int CompareTo(CogSerializableChatMessage msg)
	{
		return date.CompareTo(msg.date);
	}
	
	
}
