/*
 * Copies a network attribute into local fields, treating its contextLong as a faction id and using
 * that faction's description text to build a display name and a store prefab path.
 */
using CogNetwork;
using CogNetwork.Shared;

public class CogAttribute
{
    public int amount;
    public string name;
    public EFactionId xpFaction;
    public string xpName;
    public string xpPrefabName;
    public bool fromPack;
    public CogAttribute(Attribute networkAttribute, bool pack = false)
    {
        amount = networkAttribute.amount;
        name = networkAttribute.name;
        xpFaction = (EFactionId)networkAttribute.contextLong;
        xpName = CogUtil.GetDescription(xpFaction) + " " + name;
        xpPrefabName = "Menus/Store/Fulfillments/ExpCardContent" + CogUtil.GetDescription(xpFaction);
        fromPack = pack;
    }
}
