/*
 * Asset that stores one card level's cumulative experience, stat bonuses, and upgrade time in
 * minutes.
 */
using System;
using UnityEngine;

[Serializable]
public class CogCardLevelData : ScriptableObject
{
	public int cumulativeExpNeeded;
	public int cumulativeDmgBonus;
	public int cumulativeDefBonus;
	public int cumulativeHpBonus;
	public int cumulativeCritBonus;
	public float upgradeTimeMinutes;

	public CogCardLevelData()
	{
	}
}
