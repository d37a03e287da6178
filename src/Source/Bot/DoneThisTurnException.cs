/*
 * Thrown to end a unit's decisions for the current turn.
 */
using System;

namespace CogAI 
{
	public class DoneThisTurnException : Exception {
		public DoneThisTurnException() : base() {}
	}
}
