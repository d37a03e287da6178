/*
 * Records a unit's move to a tile as a replayable action, storing the unit's instance ID, the
 * destination and a distance. In Play the unit is found by ID, its move data is rebuilt from its
 * current tile and Move attribute, and then MoveToTile runs. The duration MoveToTile returns, plus
 * 0.1, replaces the action length, so ActionLength reports the 1.0 default until Play has run.
 */
using UnityEngine;

public class CogSerializableMoveAction : CogSerializableAction
{
    private int _unitInstanceID;
    private Vector2 _location;
    private int _distance;

    /// <summary>
    /// Unlike the fixed lengths of the other actions, this is mutable: Play overwrites it with the
    /// measured move duration.
    /// </summary>
    private float _actionLength = 1.0f;

    public CogSerializableMoveAction()
    {
        this.ActionType = CogSerializableAction.CogActionType.Move.ToString();
    }

    public CogSerializableMoveAction(CogUnitController unit, Vector2 newLocation, int distance) :this()
    {
        this._unitInstanceID = unit.UnitInstanceId;
        this._location = newLocation;
        this._distance = distance;
    }

    public int UnitInstanceID
    {
        get { return this._unitInstanceID; }
        set { this._unitInstanceID = value; }
    }

    public Vector2 Location
    {
        get { return this._location; }
        set { this._location = value; }
    }

    public int Distance
    {
        get { return this._distance; }
        set { this._distance = value; }
    }

    public override bool IsPlayerInitiatedAction()
    {
        return true;
    }

    public override float ActionLength
    {
        get
        {
            return _actionLength;
        }
    }

    public override void Play()
    {
        base.Play();

        CogUnitController unit = CogCombatUtil.GetUnitByUnitInstanceID(this._unitInstanceID);

        if (unit != null)
        {
            //generate the aStarIsh stuff so we can get distance
            unit.MoveBehavior.aStarIsh(unit.GetTile(), unit.GetAttribute(CogConstants.UnitAttribute.Move));
            // Example: if MoveToTile returns 0.8, ActionLength becomes 0.9. Distance is not
            // checked here but passed straight to MoveToTile.
            _actionLength = unit.MoveToTile(this._location, this._distance) + .1f;
        }
        else
        {
            Debug.LogError("Could not move unit " + this._unitInstanceID + " to " + _location.x + "," + _location.y + ". Invalid move.");
        }

    }

    public override string ToString()
    {
        // Distance is left out of this text.
        return base.ToString() + " UnitInstanceID" + this._unitInstanceID + " Location: " + this._location;
    }

}
