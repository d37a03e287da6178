/*
 * Logs a passive ability's trigger to the battle log at most once per wait window, so a trigger
 * that runs several timed functions is logged once. The window is the longest wait among the
 * ability functions on the same game object plus 0.15 seconds.
 */
using UnityEngine;

public class CogPassiveAbility : CogAbility
{
	/// <summary>
	/// Set while a log message is inside its window; it is cleared by the scheduled
	/// ResetWaitingFlag.
	/// </summary>
	bool _waiting;
    float _maxWait;
    public bool ShowTriggerInCombatLog = true;

    public CogPassiveAbility()
		: base()
    {
        type = AbilityType.Passive;
    }

    protected override void Awake()
    {
        base.Awake();

        // Functions with waits of 0.5 and 1.2 seconds give a window of 1.35 seconds.
        _maxWait = this.GetMaxWait() + 0.150f;
    }
	
	public override void OnAbilityTriggered()
	{
		base.OnAbilityTriggered();
	}

    void ResetWaitingFlag()
    {
        _waiting = false;
    }

    float GetMaxWait()
    {
        float macSum = 0.0f;
        CogAbilityFunction[] allFunctions = base.gameObject.GetComponents<CogAbilityFunction>();

        foreach (CogAbilityFunction function in allFunctions)
        {
            // Starts at zero, so the result is never negative.
            if (function.wait > macSum) macSum = function.wait;
        }

        return macSum;
    }

    public override void AddMessageToCombatLog()
    {
        if (!_waiting && !AbilityData.Hidden && ShowTriggerInCombatLog)
        {
            _waiting = true;
            Invoke("ResetWaitingFlag", _maxWait);            
            // Hidden abilities, or those with ShowTriggerInCombatLog off, never log.
            CogBattleLogController.AddPassiveAbilityMessage(Unit, AbilityData);
        }
    }
}
