/*
 * Movement tile for a hero that covers several map squares. Setup registers it in
 * CogMapController.showingHeroTiles and makes sure a background CogMoveTileUnit exists on each
 * square of the hero's footprint, creating missing ones through FetchTile. Each frame it adds
 * itself to, or removes itself from, the highlight lists of those squares, depending on whether
 * the map's hover node is its own cached big node. Picking it moves the source; destroying it
 * removes the background tiles it created.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogMoveTileHero : CogMoveTileUnit
{
	private CogMap.Node node = null;
	
    public List<CogInteractionTile> backgroundTiles = new List<CogInteractionTile>();

	private Color _unfriendlyColor = new Color(1,1,0, 1);
	private Color _defaultColor = new Color(0.1764706f, 1, 0.44705883f, 1);
    protected override string MySpriteName()
    {
		int subIndex = 8; // nothing around the tile
        return "movement_node_hero_" + subIndex;
    }

    public override CogMap.Node GetNode()
    {
		if (node == null)
		{
        	// Big nodes are looked up at the tile coordinate offset by 0.5 on both axes.
        	node = CogMapController.Instance.GetBigNode(new Vector2(currentTile.x + 0.5f, currentTile.y + 0.5f));
		}
        return node;
    }

    public override void SetupTile(Vector2 position, CogAbilityTargeter newTargeter, CogUnitController newSource, ICogTargetable newTarget, int newDistance)
    {
        base.SetupTile(position, newTargeter, newSource, newTarget, newDistance);
		CogMapController.showingHeroTiles.Add(this);
        List<Vector2> baseTiles = CogMapController.GetHeroPositionsForPosition(position);

        foreach (Vector2 target in baseTiles)
        {
            bool found = false;

            foreach (CogInteractionTile tile in CogMapController.showingTiles)
            {
                // A background tile already on this square is reactivated and reused rather than
                // fetched again; reused tiles are not added to backgroundTiles.
                if (tile != null && tile.CurrentTile == target && tile is CogMoveTileUnit && ((CogMoveTileUnit)(tile)).heroBackground)
                {
                    found = true;
                    tile.SetActive(true);
                }
            }

            if (!found)
            {
                CogMoveTileUnit newTile = CogInteractionTile.FetchTile<CogMoveTileUnit>(target);
                backgroundTiles.Add(newTile);
                // The background tile is set up before heroBackground is set, so its first colour
                // pass still uses the unit rules; from the next frame it follows the hero
                // highlight list.
                newTile.SetupTile(target, null, source, null, newDistance);
                newTile.heroBackground = true;
                newTile.useUnfriendlyColors = false;
            }
        }
    }
    
    protected override bool TileSelected()
    {
        if (source != null)
        {
            source.MoveToTile(currentTile, distanceFromSource);
            return true;
        }
        return false;
    }
	
	protected override Vector3 GetPositionFromMapForTile(Vector2 tile)
    {
        return CogMapController.Instance.GetHeroPositionForEntry(tile, 1f);
    }

    public override bool MouseIsOver()
    {
        // Returns false until GetNode has cached the node, since only that call fills it.
        if (node == null)
        {
            return false;
        }

        return (CogMapController.Instance.GetHoverNode() == node);
    }

	protected override void UpdateColor()
	{
        // The footprint tiles are updated first. This tile is then coloured directly, bypassing
        // the colour states: opaque yellow when unfriendly, opaque green otherwise.
        UpdateSubTiles();
        if (useUnfriendlyColors)
        {
			CogCommonController.Instance.UpdateColorAtPosition(sprite, _unfriendlyColor, scaleBehavior.GetLocalPosition());
		}
        else
		{
			CogCommonController.Instance.UpdateColorAtPosition(sprite, _defaultColor, scaleBehavior.GetLocalPosition());
		}
	}
	
	private void UpdateSubTiles()
	{
		List<Vector2> needToLight = CogMapController.GetHeroPositionsForPosition(currentTile);
		bool mouseOver = MouseIsOver();
		
		foreach (Vector2 find in needToLight)
		{
			foreach (CogInteractionTile tile in CogMapController.showingTiles)
			{
				if (tile is CogMoveTileUnit && tile.CurrentTile == find)
				{
					CogMoveTileUnit moveTile = (CogMoveTileUnit)tile;
					if (mouseOver)
					{
                        // The Contains checks keep one entry per hero tile, so a square shared by
                        // several hero tiles stays lit while any of them is hovered.
                        if (!moveTile.highlightedHeroTiles.Contains(this))
                        {
                            moveTile.highlightedHeroTiles.Add(this);
                        }
					}
					else
					{
                        if (moveTile.highlightedHeroTiles.Contains(this))
                        {
                            moveTile.highlightedHeroTiles.Remove(this);
                        }
					}
				}
			}
		}
	}
	
    protected override void OnDestroy()
    {
        // base.OnDestroy runs first and takes this tile out of showingTiles; then the hero list
        // and the background tiles are cleared.
        base.OnDestroy();
        try
        {
            CogMapController.showingHeroTiles.Remove(this);
            RemoveAllTiles<CogInteractionTile>(ref backgroundTiles);
        }
        catch
        (System.Exception e)
        {
            Debug.LogError("Error while destroying Movement tile for hero: " + e.Message);
        }
    }
}
