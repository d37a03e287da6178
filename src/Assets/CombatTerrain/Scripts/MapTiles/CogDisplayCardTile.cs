/*
 * Shows a unit's card when the tile is picked. With a source set, it instantiates the HeroCard GUI
 * prefab and initializes it with that unit. The tile itself sits over the unit and is coloured
 * unfriendly, turning to the selected shade only while the mouse is over it.
 */
using UnityEngine;

public class CogDisplayCardTile : CogInteractionTile 
{
    public CogSpawnTile spawnTile;

    #region Functions
    protected override bool TileSelected()
    {
        // With no source there is nothing to display, so the selection is reported as not handled.
        if (source != null)
        {
            GameObject cardObject = Instantiate(CogAssetController.LoadResource("Gui/HeroCard", string.Empty, true)) as GameObject;
            CogUnitCardGUIController card = cardObject.GetComponent<CogUnitCardGUIController>();
            card.Initialize(source, false);
            return true;
        }
        return false;
    }

    protected override Vector3 GetPositionFromMapForTile(Vector2 tile)
    {
        // This GUI should go over the unit instead of where the tile is so that cards aren't hidden under CogDisplayCardTiles
        return CogMapController.Instance.GetPositionForUnit(source);
    }

    protected override void UpdateColor()
    {
        bool hover = MouseIsOver();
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
