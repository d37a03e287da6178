/*
 * Records a unit using one of its abilities. The ability is identified by the unit's instance ID
 * and the ability's CardID string, together with primary and secondary target tiles. The
 * constructor copies these values out of live objects. Play finds the unit by ID again and passes
 * the stored ability ID and targets to the UseAbility overload that takes a unit. If the unit
 * cannot be found, Play logs and returns without using anything.
 */
using UnityEngine;

public class CogSerializableUseUnitAbilityAction : CogSerializableAction
{
    private int _unitInstanceID;
    private string _abilityID;
    private Vector2 _targetLocation;
    private Vector2 _secondaryTargetLocation;

    public CogSerializableUseUnitAbilityAction()
    {
        this.ActionType = CogSerializableAction.CogActionType.UseUnitAbility.ToString();
    }

    public CogSerializableUseUnitAbilityAction(CogUnitController unit, CogAbilityData abilityData, Vector2 targetLocation, Vector2 secondaryTargetLocation)
        : this()
    {
        this._unitInstanceID = unit.UnitInstanceId;
        // Only the CardID string of the ability data is kept, not the CogAbilityData object.
        this._abilityID = abilityData.CardID;
        this._targetLocation = targetLocation;
        this._secondaryTargetLocation = secondaryTargetLocation;
    }

    public int UnitInstanceID
    {
        get { return this._unitInstanceID; }
        set { this._unitInstanceID = value; }
    }

    public string AbilityID
    {
        get { return this._abilityID; }
        set { this._abilityID = value; }
    }

    public Vector2 TargetLocation
    {
        get { return this._targetLocation; }
        set { this._targetLocation = value; }
    }

    public Vector2 SecondaryTargetLocation
    {
        get { return this._secondaryTargetLocation; }
        set { this._secondaryTargetLocation = value; }
    }

    public override bool IsPlayerInitiatedAction()
    {
        return true;
    }

    public override float ActionLength
    {
        get
        {
            // Fixed playback length of 0.5 seconds, the same as for card use.
            return 0.5f;
        }
    }

    public override void Play()
    {
        base.Play();

        //get the unit
        CogUnitController unit = CogCombatUtil.GetUnitByUnitInstanceID(this.UnitInstanceID);

        if (unit == null)
        {
            // Logged through Debug.Log with an [ERROR] prefix, not through Debug.LogError as in
            // the mine interaction.
            Debug.Log("[ERROR] Unit " + this.UnitInstanceID + " not found");
            return;
        }

        CogCombatController.Instance.UseAbility(unit, this.AbilityID, this.TargetLocation, this.SecondaryTargetLocation);
    }

    public override string ToString()
    {
        // The secondary target is left out of this text.
        return base.ToString() + " Ability: " + this._abilityID + " UnitInstanceID: " + this._unitInstanceID + " TargetLocation: " + this._targetLocation;
    }

}
