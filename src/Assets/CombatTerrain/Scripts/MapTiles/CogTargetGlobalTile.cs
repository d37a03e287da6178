using UnityEngine;

public class CogTargetGlobalTile : CogTargeterTile 
{
    protected override bool DetermineHighlight()
    {
        bool hovered = false;

        // Check if another global tile is being hovered over.
        foreach (CogInteractionTile tile in CogMapController.showingTiles)
        {
            if (tile is CogTargetGlobalTile && tile.MouseIsOver())
            {
                hovered = true;
            }
        }

        // Check if a node is being hovered
        CogMap.Node hoverNode = CogMapController.Instance.GetHoverNode();
        if (hoverNode != null)
        {
            hovered = true;
        }

        // Check if one of the other global nodes is being hovered over.
        foreach (CogInteractionTile tile in CogMapController.showingTiles)
        {
            if (tile is CogTargetGlobalTile && tile.MouseIsOver())
            {
                hovered = true;
            }
        }

        return hovered;
    }

    protected override void UpdateColor()
    {
/// @NOTE: NO SUPPORT FOR CHANGING COLORS IF A CHILD INHERITS FROM THIS.
        updateColor = false;
        base.UpdateColor();
    }
}
