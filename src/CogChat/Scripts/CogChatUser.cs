/*
 * Users sort by ranking ascending; users with equal rankings then sort by name.
 */
using System;

public class CogChatUser : IComparable<CogChatUser>
{
	public long id;
	public string name;
	public int ranking;

	public virtual int CompareTo(CogChatUser user)
	{
		if (ranking != user.ranking)
		{
			return ranking.CompareTo(user.ranking);
		}
		return name.CompareTo(user.name);
	}
}
