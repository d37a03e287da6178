/// <summary>
/// Holds a flat snapshot of one ability's state that can be serialized. The second constructor
/// copies it field by field from a CogAbility; the empty one leaves every field at its default so
/// it can be filled through the setters. The source unit is kept only as its instance ID, with -1
/// meaning there is no source. IdKey joins the card ID and revision into one string.
/// </summary>
public class CogSerializableAbility : CogSerializableObject
{
    private string _abilityID;
    private int _revision;
    private int _cooldown;
    private int _age;
    private int _abilitySourceInstanceID;
    private bool _maintained;
    private bool _pauseCooldownOnFire;
    private bool _cooldownPaused;

    /// <summary>
    /// Every field stays at its default here: a null ID, zero for the counts and false for the
    /// flags.
    /// </summary>
    public CogSerializableAbility ()
    {
    }

    public CogSerializableAbility (CogAbility ability)
    {   
        _abilityID = ability.AbilityData.CardID;
        _revision = ability.AbilityData.Revision;
        _cooldown = ability.CurrentCooldown;
        // Storing the ID rather than the unit keeps the snapshot free of object references; -1
        // marks an ability that has no source unit.
        _abilitySourceInstanceID = ability.AbilitySource != null ? ability.AbilitySource.UnitInstanceId : -1;
        _age = ability.Age;
        _maintained = ability.Maintained;
        _cooldownPaused = ability.CooldownPaused;
        _pauseCooldownOnFire = ability.PauseCooldownOnFire;
    }

    public string AbilityID {
        get { return _abilityID; }
        set { _abilityID = value; }
    }

    public int Revision {
        get { return _revision; }
        set { _revision = value; }
    }
    
    public int Cooldown {
        get { return _cooldown; }
        set { _cooldown = value; }
    }
    
    public int Age {
        get { return _age; }
        set { _age = value; }
    }

    public int AbilitySourceInstanceID {
        get { return _abilitySourceInstanceID; }
        set { _abilitySourceInstanceID = value; }
    }
    
    public bool Maintained {
        get { return _maintained; }
        set { _maintained = value; }
    }

    public bool PauseCooldownOnFire {
        get { return _pauseCooldownOnFire; }
        set { _pauseCooldownOnFire = value; }
    }

    public bool CooldownPaused {
        get { return _cooldownPaused; }
        set { _cooldownPaused = value; }
    }

    // IdKey is used to look up the ability card
    public string IdKey {
		// For card ID "X" and revision 3 this gives "X:r3". A null ID gives ":r3".
		get { return _abilityID + ":r" + _revision; }
	}
}
