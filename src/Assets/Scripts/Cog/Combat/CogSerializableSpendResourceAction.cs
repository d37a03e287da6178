/// <summary>
/// Records resources spent on a named item and replays the spend. Play reads SpentResources by
/// position, so the array needs at least three entries; Item appears only in ToString.
/// </summary>
public class CogSerializableSpendResourceAction : CogSerializableAction
{
    public CogSerializableSpendResourceAction()
    {
        this.ActionType = CogSerializableAction.CogActionType.SpendResource.ToString();
    }

    public CogSerializableSpendResourceAction(int[] spentResources, string item)
        : this()
    {
        this.SpentResources = spentResources;
        this.Item = item;

    }

    public string Item { get; set; }
    public int[] SpentResources { get; set; }


    public override bool IsPlayerInitiatedAction()
    {
        return true;
    }

    public override float ActionLength
    {
        get
        {
            return 0.1f;
        }
    }

    public override void Play()
    {
        // Indices are passed in reverse order: for {a, b, c} the call is SpendResources(c, b, a).
        CogGamePhaseController.Instance.SpendResources(this.SpentResources[2], this.SpentResources[1], this.SpentResources[0]);
    }

    public override string ToString()
    {
        return base.ToString() + "Playback Player spent Resources on " + this.Item;
    }
}
