/*
 * Records a change of game phase as its integer value. Play sets the current phase and runs that
 * phase's side effects. Draw reseeds the combat random generator from the game ID and turn number.
 * PlayMine sends two notifications in a fixed order. Assault may reset the mine count and action
 * points before announcing itself, and HeroResources sends its own notification. Any other phase
 * only sets the value.
 */
using System.Linq;

public class CogSerializableSwitchPhaseAction : CogSerializableAction
{
    /// <summary>
    /// Stored as an int, not the enum; Play casts it back, and values outside the enum reach the
    /// default case.
    /// </summary>
    private int _phase;

    public CogSerializableSwitchPhaseAction()
    {
        ActionType = CogSerializableAction.CogActionType.SwitchPhase.ToString();
    }

    public CogSerializableSwitchPhaseAction(CogGamePhaseController.Phase phase) : this()
    {
        _phase = (int) phase;
    }

    public int Phase
    {
        get { return this._phase; }
        set { this._phase = value; }
    }

    public override float ActionLength
    {
        get
        {
            return .5f;
        }
    }

    public override void Play()
    {
        CogGamePhaseController.Instance.currentPhase = (CogGamePhaseController.Phase)_phase;

        switch ((CogGamePhaseController.Phase)_phase)
        {
            case CogGamePhaseController.Phase.Draw:

                // The seed depends only on the game ID and the turn, so the same game and turn
                // give the same seed.
                CogCombatController.Instance.SeedRandom(CogGameManager.Instance.GameId, CogGamePhaseController.Instance.Turn);
                break;

            case CogGamePhaseController.Phase.PlayMine:
                //have to run the before send first because the mine reads from the deck
                CogNotificationController.Instance.SendNotification("cogBeforeMinePhaseStarted");
                CogNotificationController.Instance.SendNotification("cogMinePhaseStarted");

                break;

            case CogGamePhaseController.Phase.Assault:
                // The counters are reset only when the serialization controller reports serialized
                // activity; otherwise the existing counts stay.
                if (CogCombatSerializationController.Instance.HasSerializedActivity)
                {
                    CogGamePhaseController.Instance.MinesUsedThisTurn = 0;
                    // Action points are reset to a fixed 10.
                    CogGamePhaseController.Instance.actionPoints = 10;
                }
                CogNotificationController.Instance.SendNotification("cogAssaultStarted");
                break;

            case CogGamePhaseController.Phase.HeroResources:
                CogNotificationController.Instance.SendNotification("cogHeroResourcesPhaseStarted");
                break;
            default:
                break;

        }
    }

    public override string ToString()
    {
        return base.ToString() + " Phase: " + this._phase;
    }
}
