/*
 * Movement tile for a single square, also used as a background square under a hero movement tile.
 * Its colour follows its own hover or, for a background square, the highlight list that
 * CogMoveTileHero fills. It uses either the move or the unfriendly palette.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogMoveTileUnit : CogInteractionTile
{
    public bool heroBackground = false;
    public bool useUnfriendlyColors = false;

	/// <summary>
	/// Hovered hero tiles whose footprint includes this square; CogMoveTileHero maintains this
	/// list.
	/// </summary>
	public List<CogMoveTileHero> highlightedHeroTiles = new List<CogMoveTileHero>();
	
    protected override bool TileSelected()
    {
		CogMovementInfo info = new CogMovementInfo();
		info.Destination = currentTile;
        // Listeners of cogBeforeUnitMove can clear CanMove on the shared info to block the move.
        // Background squares send the notification but never move the unit.
        CogNotificationController.Instance.SendNotification("cogBeforeUnitMove", "movementInfo", info);
		
        if (source != null && !heroBackground && info.CanMove)
        {
            source.MoveToTile(currentTile, distanceFromSource);
            return true;
        }

        return false;
    }

	protected override void UpdateColor()
	{
        if (heroBackground)
        {
			UpdateAlphaForHero();
        }
        else
        {
            UpdateAlphaForUnit();
        }        
        base.UpdateColor();
	}

    protected void UpdateAlphaForUnit()
    {
        if (!useUnfriendlyColors)
        {
            if (MouseIsOver())
			{
				myColorName = tileColor.MoveSelected;
			}
			else
			{
				myColorName = tileColor.Move;
			}
		}
		else
		{
			if (MouseIsOver())
			{
				myColorName = tileColor.UnfriendlySelected;
			}
			else
			{
				myColorName = tileColor.Unfriendly;
			}
		}
    }

    protected void UpdateAlphaForHero()
    {
        if (!useUnfriendlyColors)
        {
			// Lit while at least one hovered hero tile covers this square.
			if (highlightedHeroTiles.Count > 0)
			{
				myColorName = tileColor.MoveSelected;
			}
			else
			{
				myColorName = tileColor.Move;
			}
		}
		else
		{
			if (highlightedHeroTiles.Count > 0)
			{
				myColorName = tileColor.UnfriendlySelected;
			}
			else
			{
				myColorName = tileColor.Unfriendly;
			}
		}
    }

    public override bool MouseIsOver()
    {
        // While hero movement tiles are shown, they handle the hover highlight
        if (CogMapController.showingHeroTiles.Count > 0)
        {
            return false;
        }
		return base.MouseIsOver();
    }
}
