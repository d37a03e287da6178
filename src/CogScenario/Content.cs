/*
 * Holds an id, an ordered list of name strings and a current index. Set fills the names from plain
 * strings or from data assets. GetId finds a name's position, and Name reads the entry at Index.
 */
using System;
using System.Collections.Generic;

namespace CogScenario
{
	public class Content
	{
		private string id = string.Empty;

		private int index;

		private List<string> names;

		public Content()
		{
			this.id = string.Empty;
			this.index = 0;
			this.names = new List<string>();
		}

		public void Clear()
		{
			this.names.Clear();
		}

		public void Add(CogScenario.Content other)
		{
			this.names.AddRange(other.names);
		}

		public void Set(string[] newNames)
		{
			this.names.Clear();
			this.names.AddRange(newNames);
		}

		/// <summary>
		/// Example: item data yields "Faction/type description/CardID", while any other data keeps
		/// the empty prefix and yields "/CardID".
		/// </summary>
		public void Set(CogData[] assets)
		{
			this.names.Clear();
			for (int i = 0; i < assets.Length; i++)
			{
				CogData cogData = assets[i];
				string text = string.Empty;
				if (cogData is CogItemData)
				{
					CogItemData cogItemData = (CogItemData)cogData;
					text = cogItemData.Faction.ToString() + "/" + CogUtil.GetDescription(cogItemData.CardType);
				}
				this.names.Add(text + "/" + cogData.CardID);
			}
		}

		public string Name
		{
			get
			{
				// Index is not range-checked, so an empty list or an out-of-range Index throws
				// ArgumentOutOfRangeException.
				return this.names[this.index];
			}
		}

		public List<string> Names
		{
			get
			{
				return this.names;
			}
			set
			{
				// The given list is stored as it is, so a later Clear or Set also changes the
				// caller's list; the getter likewise returns the live list.
				this.names = value;
			}
		}

		public string Id
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
			}
		}

		public int Index
		{
			get
			{
				return this.index;
			}
			set
			{
				this.index = value;
			}
		}

		public int GetId(string name)
		{
			for (int i = 0; i < this.names.Count; i++)
			{
				if (this.names[i] == name)
				{
					return i;
				}
			}
			// The first match wins when names repeat. A missing name also returns 0, the same as a
			// match at the first entry.
			return 0;
		}
	}
}
