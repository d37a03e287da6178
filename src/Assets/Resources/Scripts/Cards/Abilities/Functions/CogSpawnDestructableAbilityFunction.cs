/*
 * Spawns a unit with no owning player on the target's tile, and reports the unit's content id so
 * it can be loaded ahead of time.
 */
using System.Collections.Generic;

public class CogSpawnDestructableAbilityFunction : CogAbilityFunction
{
    public string unitID;
    public int unitDBId;

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        // The card has instance id -1 and level 1. It is built in the InPlay state.
        CogCardInstance instance = new CogCardInstance(unitDBId, -1, CogCardInstance.CardState.InPlay, 0, 1);
        CogCombatController.Instance.SpawnUnit(null, null, instance, -1, target.GetTile(), CogConstants.SpawnType.Deployment, false);

        return true;
    }

    public override string[] GetTextureAtlasPaths() { return null; }

    public override CogNetwork.CoreDataService.KeyAndRevision[] GetCardIds()
    {
        // A zero id means no card is configured, so no load request is made.
        if (unitDBId == 0)
            return null;

        CogNetwork.CoreDataService.KeyAndRevision[] requiredCardArray = new CogNetwork.CoreDataService.KeyAndRevision[1];
        requiredCardArray[0] = new CogNetwork.CoreDataService.KeyAndRevision();
        // Only contentId is set; the revision keeps its default value.
        requiredCardArray[0].contentId = unitDBId;
        return requiredCardArray;
    }

    protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData)
    {
        return true;
    }
}
