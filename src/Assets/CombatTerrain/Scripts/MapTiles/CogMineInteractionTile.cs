/*
 * Interaction tile for a mine target. Picking it passes the source unit to the mine's
 * OnMinePressed, and destroying it hides the mine's icons. It replaces Start with an empty
 * override and never changes its own colour.
 */
using UnityEngine;

public class CogMineInteractionTile : CogInteractionTile
{
	private  CogMineController _mine;
	
	public CogMineController mine
	{
		get
		{
			return _mine;
		}
	}
	
    protected override void Start()
    {
        
    }
    
    public override void SetupTile(Vector2 position, CogAbilityTargeter newTargeter, CogUnitController newSource, ICogTargetable newTarget, int newDistance)
    {
        base.SetupTile(position, newTargeter, newSource, newTarget, newDistance);
		
        // When the target is not a mine, _mine stays null and TileSelected returns false.
        if (newTarget is CogMineController)
        {
	        _mine = (CogMineController)newTarget;
        }
        else
		{
		    Debug.LogError("[ERROR] TARGET IS NOT A MINE: " + newTarget + " source: " + newSource);
		}
    }

    protected override bool TileSelected()
    {
        if (_mine != null && source != null)
        {
            _mine.OnMinePressed(source);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Left empty, so neither hover nor SetColor changes this tile's colour.
    /// </summary>
    protected override void UpdateColor()
	{
		
	}

    protected override void OnDestroy()
    {
        try
        {
            if (mine != null)
            {
                mine.HideIcons();
            }
        }
        catch
        (System.Exception e)
        {
            Debug.LogError("Error when destroying Mine Interaction Tile: " + e.Message);
        }
        base.OnDestroy();
    }
}
