/*
 * Records one unit interacting with a mine as a replayable action. The two-argument constructor
 * keeps only the instance IDs of the mine and the unit, and the public properties expose them for
 * serialization. Play later looks both objects up again by ID through CogCombatUtil and calls
 * Interact on the mine. The parameterless constructor sets the action type string, so an empty
 * instance can be built and then filled through the setters.
 */
using UnityEngine;

public class CogSerializableMineInteractAction : CogSerializableAction
{
    private int _mineInstanceID;
    private int _unitInstanceID;

    public CogSerializableMineInteractAction()
    {
        this.ActionType = CogSerializableAction.CogActionType.MineInteract.ToString();
    }

    public CogSerializableMineInteractAction(CogMineController mine, CogUnitController unit) : this()
    {
        this._mineInstanceID = mine.UnitInstanceId;
        this._unitInstanceID = unit.UnitInstanceId;
    }

    public int MineInstanceId
    {
        get { return this._mineInstanceID; }
        set { this._mineInstanceID = value; }
    }

    public int UnitInstanceID
    {
        get { return this._unitInstanceID; }
        set { this._unitInstanceID = value; }
    }

    public override bool IsPlayerInitiatedAction()
    {
        return true;
    }

    public override float ActionLength
    {
        get
        {
            // Fixed playback duration of 0.35 seconds, whatever the interaction does.
            return .35f;
        }
    }

    public override void Play()
    {
        CogUnitController unit = CogCombatUtil.GetUnitByUnitInstanceID(this._unitInstanceID);
        CogMineController mine = CogCombatUtil.GetMineByInstanceID(this._mineInstanceID);

        // Both lookups must succeed; if either ID no longer resolves, nothing is played and only
        // an error is logged.
        if (unit != null && mine != null)
        {
            mine.Interact(unit);
        }
        else
        {
            Debug.LogError("[ERROR] Could not interact with mine: " + mine + " mineID: " + this._mineInstanceID + "  unit:" + unit + " unitD:" + this._unitInstanceID);
        }
    }

    public override string ToString()
    {
        return base.ToString() + " MineInstanceID: " + this._mineInstanceID + " UnitInstanceID: " + this._unitInstanceID;
    }

}
