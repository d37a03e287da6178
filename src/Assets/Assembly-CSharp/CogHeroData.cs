/*
 * Soldier data that adds a shrine identifier for hero units.
 */
using System;

[Serializable]
public class CogHeroData : CogSoldierData
{
	public int ShrineId;

	public CogHeroData()
	{
	}
}
