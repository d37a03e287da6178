/*
 * Carries the outcome of a knockback between combat steps: whether one happens, a count, the unit
 * struck and whether the unit actually moved. It also builds the attack dealt to a unit that is
 * knocked into.
 */
using UnityEngine;

public class CogKnockbackInfo
{
	private const int DamageToKnockbackUnits = 10;

	private bool doKnockback;

	private int _knockbackCount;

	private CogUnitController _unitKnockedInto;

	/// <summary>
	/// Starts true, so a knockback counts as having moved the unit until code sets this false.
	/// </summary>
	private bool _didKnockbackMoveUnit = true;

	public bool DoKnockback
	{
		get
		{
			return doKnockback;
		}
		set
		{
			doKnockback = value;
		}
	}

	public int KnockbackCount
	{
		get
		{
			return _knockbackCount;
		}
		set
		{
			_knockbackCount = value;
		}
	}

	public CogUnitController UnitKnockedInto
	{
		get
		{
			return _unitKnockedInto;
		}
		set
		{
			_unitKnockedInto = value;
		}
	}

	public bool KnockbackMoveUnit
	{
		get
		{
			return _didKnockbackMoveUnit;
		}
		set
		{
			_didKnockbackMoveUnit = value;
		}
	}

	public static CogAttackInfo CreateAttackInfoForKnockedIntoUnits(CogUnitController attacker, CogUnitController defender)
	{
		CogAttackInfo cogAttackInfo = new CogAttackInfo();
		cogAttackInfo.Attacker = attacker;
		cogAttackInfo.Defender = defender;
		// Collision damage is a flat 10 physical with IgnoreDefense set, independent of either
		// unit's stats.
		cogAttackInfo.Damage = DamageToKnockbackUnits;
		cogAttackInfo.DamageType = CogConstants.DamageType.Physical;
		cogAttackInfo.IgnoreDefense = true;
		return cogAttackInfo;
	}
}
