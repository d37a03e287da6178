/*
 * Converts a network inventory entry into a local stack: its unleveled count and item id, plus one
 * CogInventoryItem per leveled item, each given the stack's item id.
 */
using System.Collections.Generic;
using CogNetwork.InventoryService;

public class CogInventoryStack
{
    public long? unleveledAmount;
    public List<CogInventoryItem> leveledItems;
    public long itemId;

    public CogInventoryStack(ItemInventory inventory)
    {
        unleveledAmount = inventory.unleveledAmount;
        itemId = inventory.itemId;
        leveledItems = new List<CogInventoryItem>();
        foreach(InventoryItem networkItem in inventory.leveledItems) {
            CogInventoryItem item = new CogInventoryItem(itemId, networkItem);
            leveledItems.Add(item);
        }

    }
}
