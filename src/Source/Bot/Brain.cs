/*
 * Base for the bot's per-turn decision loop: a subclass supplies thoughts, and GetNextDeed keeps
 * asking the current thought for deeds until that thought completes, then pulls the next one.
 * NextTurn must be called between turns to reset attempts, logs and the done flag, and to count
 * down the timeout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CogAI 
{
	// Holds a bunch of thoughts and then returns them one at a time,
	// referring to itself to understand if those thoughts are complete
	
	public abstract class Brain
	{
		public static readonly int MAX_ATTEMPTS_PER_TURN = 10;
		private int maxTimeout;
		private int curTimeout;
		/// <summary>
		/// A turn also counts as done once MakeAttempt has been used MAX_ATTEMPTS_PER_TURN times.
		/// </summary>
		private bool _doneThisTurn; public bool DoneThisTurn { get{ return _doneThisTurn || (attempt >= MAX_ATTEMPTS_PER_TURN) ; } set{_doneThisTurn=value;} }
		public bool Complete { get { return IsTimeout() || IsComplete(); } }
		protected int attempt;
		protected Thought thought;
		private List<Thought> _thoughtsThisTurn;
		private List<string> debugNotesThisTurn;
		
		
		public abstract Thought GetNextThought();
		public abstract bool IsComplete();
		
		/// <summary>
		/// A timeout of zero or less disables expiry; a timeout of 3 makes IsTimeout true after
		/// three NextTurn calls.
		/// </summary>
		public Brain(int timeout)
		{
			maxTimeout = timeout;
			curTimeout = timeout;
			_doneThisTurn = false;
			attempt = 0;
			_thoughtsThisTurn = new List<Thought>();
			debugNotesThisTurn = new List<string>();
		}
		
		protected void AddNote(string message)
		{ debugNotesThisTurn.Add(message); }
		public void NextTurn()
		{
			if(maxTimeout > 0)
				curTimeout--;
			attempt = 0;
			_thoughtsThisTurn.Clear();
			debugNotesThisTurn.Clear();
			DoneThisTurn = false;
		}
		public virtual Deed GetNextDeed()
		{
			// The current thought is kept across calls until it reports that it is complete; only
			// non-null thoughts are logged.
			if( (thought == null) || ( thought.IsComplete() ) )
			{
				thought = GetNextThought();
				if(thought != null)
					_thoughtsThisTurn.Add(thought);
			}
			
			if(thought == null) return null;
			
			Deed deed = thought.GetNextDeed();
			// Each deed is recorded only once per thought.
			if(deed != null)
			if(!thought.deedsThisTurn.Contains(deed))
				thought.deedsThisTurn.Add(deed);

			return deed;
		}
		
		public virtual bool IsTimeout()
		{
			if(maxTimeout <= 0) return false;
			return (curTimeout <= 0);
		}
		
		public bool MakeAttempt()
		{
			if(attempt >= MAX_ATTEMPTS_PER_TURN) return false;
			attempt++;
			return true;
		}
		
		public int GetAttempts()
		{ return attempt; }
		public void SetAttempts(int _attempts)
		{ attempt = _attempts; }
		
		public override string ToString()
		{ //fancy
			string final = (this.GetType().Name)+"{x"+(attempt)+"}...("+debugNotesThisTurn.Count+")";
			foreach(string note in debugNotesThisTurn)
				final += "\n  >> "+note;
			foreach(Thought thought in _thoughtsThisTurn)
				final += "\n   > "+thought;
			
			return final;
		}
	}
	
}
