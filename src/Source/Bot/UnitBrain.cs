using UnityEngine;

namespace CogAI 
{
	// Represents a group of Thoughts pertaining to a specific unit
	
	public abstract class UnitBrain : Brain
	{
		protected CogUnitController unit;
		public CogUnitController Unit { get{ return unit; } }
		public UnitBrain(CogUnitController unit, int timeout) : base(timeout)
		{
			this.unit = unit;
			this.thought = null;
		}
	}
}
