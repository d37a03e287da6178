/*
 * Marks an attackable target's tiles in the unfriendly colours. When the tile is picked, it asks
 * the combat controller to attack that target with the source unit.
 */
using UnityEngine;

public class CogAttackTile : CogInteractionTile
{
    #region Functions
    protected override bool TileSelected()
    {
        CogCombatController.Instance.Attack(source, target);
        return true;
    }

    protected override void UpdateColor()
    {
        bool hover = false;
        // The tile lights up when the mouse is over any shown tile on any square the target
        // occupies, so a multi-square target highlights as one piece.
        foreach (Vector2 tile in target.GetOccupiedTiles())
        {
            foreach (CogInteractionTile attackTile in CogMapController.showingTiles)
            {
                if (attackTile.CurrentTile == tile && attackTile.MouseIsOver())
                {
                    hover = true;
                }
            }
        }

        if (hover)
        {
           myColorName = tileColor.UnfriendlySelected;
        }
        else
        {
            myColorName = tileColor.Unfriendly;
        }
        base.UpdateColor();
    }

    #endregion
}
