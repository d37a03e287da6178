using UnityEngine;

public class CogTargetUnitTile : CogTargeterTile 
{
    protected override bool DetermineHighlight()
    {
        bool hovered = false;
        // Check if one of the target's tiles is being hovered over.
        foreach (Vector2 tileLoc in target.GetOccupiedTiles())
        {
            foreach (CogInteractionTile tile in CogMapController.showingTiles)
            {
                if (tile.CurrentTile == tileLoc && CogUtil.MouseIsOver(tile))
                {
                    hovered = true;
                }
            }
        }
        
        return hovered;
    }
}
