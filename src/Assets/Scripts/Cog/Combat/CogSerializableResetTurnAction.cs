/// <summary>
/// Replays a turn reset: Play runs the base action and then puts the combat controller into retry
/// mode, with a fixed two-second playback length.
/// </summary>
public class CogSerializableResetTurnAction : CogSerializableAction
{
    public CogSerializableResetTurnAction()
    {
        this.ActionType = CogSerializableAction.CogActionType.ResetTurn.ToString();
    }

    public override bool IsPlayerInitiatedAction()
    {
        return true;
    }

    public override float ActionLength
    {
        get
        {
            return 2.0f;
        }
    }

    public override void Play()
    {
        base.Play();
        CogCombatController.Instance.StartRetryMode();
    }

}
