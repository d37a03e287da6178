/*
 * Holds the data for one attack between two units: base damage and a multiplier, damage type, hit
 * delay, knockback, and flags for critical hits, retaliation, ignoring defense and presentation.
 * The copy constructor builds a new instance from an existing one by assigning its values through
 * the properties. Defaults give a multiplier of 1.0 and leave both playing the animation and
 * sending the damage notification on.
 */
using UnityEngine;
using System.Xml.Serialization;

public class CogAttackInfo
{
  /// <summary>
  /// This is true if the Attack is not an actual attack, but a skill that acts as an attack type.
  /// </summary>
  [HideInInspector]
  public bool IsNonAction = false;

  private CogUnitController _attacker;
  private CogUnitController _defender;
  private bool _ignoreDefense = false;
  private bool _isCrit;
  private bool _isRetaliation;
  
  private int _damage;

  private CogConstants.DamageType _damageType;
  private float _hitDelay;
  private bool _howlingWinds;
  /// <summary>
  /// Starts at 1.0, so GetFullDamage returns Damage unchanged until something scales it.
  /// </summary>
  private float _damageMultiplier = 1.0f;

  /// <summary>
  /// Stored as set by callers; nothing in this class derives it from Damage or the multiplier.
  /// </summary>
  private int _appliedDamage;

  /// <summary>
  /// Created here, so KnockbackInfo is not null on a new instance unless it is set to null later.
  /// </summary>
  private CogKnockbackInfo _knockbackInfo = new CogKnockbackInfo();
  private bool _playAnimation = true;
  private bool _sendDamageNotification = true;
  public CogConstants.DamageHitEffect DamageHitEffect;
  public string KnockbackEffect;

  public CogKnockbackInfo KnockbackInfo
  {
    get { return _knockbackInfo; }
    set { _knockbackInfo = value; }
  }

  public CogAttackInfo()
  {
    
  }

  /// <summary>
  /// The values are copied through the public properties, so any setter logic runs for each one.
  /// </summary>
  public CogAttackInfo(CogAttackInfo attackInfo)
  {
    // Copy over all internal variables
    IsNonAction = attackInfo.IsNonAction;
    DamageHitEffect = attackInfo.DamageHitEffect;
    Attacker = attackInfo.Attacker;
    Defender = attackInfo.Defender;
    Damage = attackInfo.Damage;
    KnockbackInfo = attackInfo.KnockbackInfo;
    
    DamageMultiplier = attackInfo.DamageMultiplier;
    AppliedDamage = attackInfo.AppliedDamage;
    DamageType = attackInfo.DamageType;
    HitDelay = attackInfo.HitDelay;
    HowlingWinds = attackInfo.HowlingWinds;
    IgnoreDefense= attackInfo.IgnoreDefense;
    IsCrit = attackInfo.IsCrit;
    PlayAnimation = attackInfo.PlayAnimation;
    IsRetaliation = attackInfo.IsRetaliation;
    SendDamageNotifiation = attackInfo.SendDamageNotifiation;
  }

  public CogUnitController Attacker
  {
    get { return _attacker; }
    set { _attacker = value; }
  }

  public CogUnitController Defender
  {
    get { return _defender; }
    set { _defender = value; }
  }

  public bool IgnoreDefense
  {
    get { return _ignoreDefense; }
    set { _ignoreDefense = value; }
  }

  public bool IsCrit
  {
    get { return _isCrit; }
    set { _isCrit = value; }
  }

  public bool IsRetaliation
  {
    get { return _isRetaliation; }
    set { _isRetaliation = value; }
  }

  /// <summary>
  /// The cast truncates toward zero, so 15 × 1.5 = 22.5 gives 22, and -22.5 gives -22.
  /// </summary>
  public int GetFullDamage()
  {
    return (int)(_damage * DamageMultiplier);
  }
  
  public int Damage
  {
    get { return _damage; }
    set { _damage = value;  }
  }
  
  public float DamageMultiplier
  {
    get { return _damageMultiplier; }
    set { _damageMultiplier = value; }
  }

  public bool PlayAnimation
  {
    get { return _playAnimation; }
    set { _playAnimation = value; }
  }
  
  public CogConstants.DamageType DamageType
  {
  	get { return _damageType; }
  	set { _damageType = value; }
  }
  
  public float HitDelay
  {
    get { return _hitDelay; }
    set { _hitDelay = value; }
  }
  
  public bool HowlingWinds
  {
    get { return _howlingWinds; }
    set { _howlingWinds = value; }
  }

  public bool SendDamageNotifiation
  {
    get { return _sendDamageNotification; }
    set { _sendDamageNotification = value; }
  }

  public int AppliedDamage
  {
    get { return _appliedDamage; }
    set { _appliedDamage = value; }
  }
}
