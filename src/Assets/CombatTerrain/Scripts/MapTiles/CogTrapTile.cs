/*
 * Trap placed on a map square by a unit. SetupTrap positions it, hides its sprite until
 * showImageDelay passes, plays build effects, hands the source unit to each CogAbilityFunction on
 * the object and subscribes to turn starts. When a unit enters the square, each function filters
 * that unit and applies itself to whatever passes; TrapAffectsUnit runs only the filters. With a
 * non-negative duration the trap ages once per turn. On expiry it stops triggering, plays destroy
 * effects and is destroyed after teardownDelay.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogTrapTile : CogMapTile
{
	public  string[] buildEffectsPaths;
    public string[] destroyEffectsPaths;

    public  float teardownDelay;
    /// <summary>
    /// A negative value keeps the trap indefinitely. Otherwise the trap expires at the duration-th
    /// turn start; for example, with 2 it expires at the second one.
    /// </summary>
    public int duration = -1;
	public float showImageDelay = 1;
	
    [HideInInspector]
    public  string TrapPath;

    private CogUnitController sourceUnit;
    [HideInInspector]
    public int Age;

    private bool _destroying;
    private List<CogAbilityFunction> abilityFunctions = new List<CogAbilityFunction>();

	public void SetupTrap(Vector2 tile, CogUnitController source, string trapPath, bool playBuildEffects = true)
	{
		TrapPath = trapPath;
        CurrentTile = tile;
        transform.rotation = Quaternion.AngleAxis(CogMapController.Instance.GetTangentAngleForEntry(GetAdjustedPosition()), Vector3.right);
        sourceUnit = source;
		
		// Opacity changes only the sprite's alpha and is skipped when there is no tk2dBaseSprite.
		SetImageOpacity(0);
		Invoke("ShowImage", showImageDelay);
		
        if (playBuildEffects)
            PlayBuildEffects();
		
        // Only the functions present at setup are used, and each receives the source unit.
        foreach (CogAbilityFunction function in gameObject.GetComponents<CogAbilityFunction>())
        {
            function.Unit = sourceUnit;
            abilityFunctions.Add(function);
        }
		
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNewTurnStarted", OnTurnStarted);
	}
	
	void ShowImage()
	{
		SetImageOpacity(1);
	}
	
	void SetImageOpacity(float opacity)
	{
		if (gameObject.GetComponent<tk2dBaseSprite>() != null)
		{
			tk2dBaseSprite sprite = gameObject.GetComponent<tk2dBaseSprite>();
			sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, opacity);
		}
	}
	
    public void AddMessageToCombatLog(CogUnitController unit)
    {
        if (unit != null)
        {
            CogBattleLogController.AddTrapMessage(unit, this);
        }
        else
        {
            Debug.LogError("[ERROR] Null target unit for trap: " + unit + " , " + this + " " + gameObject);
        }
    }

    public override bool OnUnitEntersTile(CogUnitController unit)
    {
        // Once expiry has started, entering units are ignored and false is returned.
        if (_destroying) return false;

        foreach (CogAbilityFunction function in abilityFunctions)
        {
            // Each function gets a fresh one-element list, so one function's filtering never
            // changes what the next receives.
            List<ICogTargetable> targets = new List<ICogTargetable>();
            targets.Add(unit);
            List<ICogTargetable> affectedTargets = function.RunFiltersOnTargets(targets);
            function.doFunctionOnAffectedUnits(affectedTargets, null);
        }

        return true;
    }

    public bool TrapAffectsUnit(CogUnitController unit)
    {
        foreach (CogAbilityFunction function in abilityFunctions)
        {
            List<ICogTargetable> targets = new List<ICogTargetable>();
            targets.Add(unit);
            List<ICogTargetable> affectedTargets = function.RunFiltersOnTargets(targets);
            if (affectedTargets.Contains(unit)) return true;
        }

        return false;
    }
    
    public void PlayBuildEffects()
    {
        foreach (string buildEffect in buildEffectsPaths)
        {
			CogCombatUtil.BuildEffectOnTarget(buildEffect, this, false);
        }
    }

    public void PlayDestroyEffects()
    {
        foreach (string destroyEffect in destroyEffectsPaths)
        {
            CogCombatUtil.BuildEffectOnTarget(destroyEffect, this, true);
        }
    }

    void OnTurnStarted(Dictionary<string, object> notificationData)
    {
        if (duration < 0)
        {
            return;
        }

        Age++;

        if (Age >= duration)
        {
            _destroying = true;
            PlayDestroyEffects();
            // CleanUp destroys the object teardownDelay seconds after the destroy effects start.
            Invoke("CleanUp", teardownDelay);
        }
    }

    void CleanUp()
    {
        CogUtil.DestroyWithNotification(gameObject, true);
    }

    protected override void OnDestroy()
    {
        // The listener is removed outside the try. The trap then leaves the map controller's traps
        // list, if the controller and the list exist.
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNewTurnStarted", OnTurnStarted);
        try
        {
            if (CogMapController.Instance != null && CogMapController.Instance.traps != null)
            {
                CogMapController.Instance.traps.Remove(this); 
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error while destroying trap tile: " + e.Message);
        }
        base.OnDestroy();
	}
}
