/*
 * Copies a network item's id, optional notify type and quantity, and records whether the item came
 * from a pack.
 */
using CogNetwork.Shared;

public class CogItem
{
    public long id;
    public int? notifyType;
    public int quantity;
    public bool fromPack;
    public CogItem(Item networkItem, bool pack = false)
    {
        id = networkItem.id;
        notifyType = networkItem.notifyType;
        quantity = networkItem.quantity;
        fromPack = pack;
    }
}
