/*
 * Turns a heal ability's own settings into the shared amount settings of its distributing base
 * class, then heals unit targets. RefreshProperties copies the four heal fields into the base
 * fields, and Awake runs it once. DoEffect then reads amountPerUnit, which is worked out by the
 * base class.
 */
using System.Collections.Generic;

public class CogHealAbilityFunction : CogAbilityDistributeFunction
{
    public int healAmount;

    public CogAbility.AmountType healAmountType;

    public CogAbility.AmountDistributionType healAmountDistributionType;

    public float healAmountModifier = 1.0f;
	
	/// <summary>
	/// Copies the heal-specific values into the fields the base class reads. Awake calls it once,
	/// so later changes to the heal fields only take effect after it is called again.
	/// </summary>
	public void RefreshProperties()
    {
		amountModifier = healAmountModifier;
		amount = healAmount;
		amountType = healAmountType;
		amountDistributionType = healAmountDistributionType;
    }

	protected override void Awake()
	{
        RefreshProperties();
	}

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        if (!(target is CogUnitController))
        {
            return false;
        }
        CogUnitController unitController = (CogUnitController)target;

        // The amount comes from the base class's per-unit share. The base field unit is passed as
        // the source of the heal.
        unitController.Heal(unit, amountPerUnit);

        return true;
    }

    public override string[] GetTextureAtlasPaths() { return null; }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
     	return target is CogUnitController;
    }
}
