/*
 * Interaction tile that hands drops and clicks to its targeter. A "cogBeforeTargetSelected"
 * notification first gives listeners the chance to block the action, and the tile picks friendly
 * or unfriendly colours with a highlight variant.
 */
using UnityEngine;

public class CogTargeterTile : CogInteractionTile
{
	public bool useFriendly = false;
	public bool updateColor = true;
	
	protected override bool DoCardDrop()
	{
		// A false return means the drop was refused, either because a listener cleared CanTarget
		// or because no targeter is set.
		CogTargetInfo tInfo = DispatchTargetInfo();
		if(!tInfo.CanTarget)
		{
			return false;
		}
		
		if(targeter == null)
		{
			return false;
		}
        
        Debug.Log("Handle Card Drop : " + targeter + " " + this);
		
		return targeter.DoCardDrop(this);
	}

	protected override bool DoTileClick()
	{
		CogTargetInfo tInfo = DispatchTargetInfo();
		if(!tInfo.CanTarget)
		{
			return false;
		}
		
		if(targeter == null)
		{
			return false;
		}
		
		return targeter.DoTileClick(this);
	}
	
	private CogTargetInfo DispatchTargetInfo()
	{
		// A fresh info object carries this tile's target and cell. Listeners read and change it
		// before CanTarget is checked.
		CogTargetInfo tInfo = new CogTargetInfo();
		tInfo.Target = target;
		tInfo.Location = currentTile;
		CogNotificationController.Instance.SendNotification("cogBeforeTargetSelected", "targetInfo", tInfo);
		
		return tInfo;
	}
	
	protected override void UpdateColor()
	{
		// With updateColor off, the current colour name is kept, but the base update still runs.
		if(updateColor)
		{
			bool doHighlight = DetermineHighlight();
            // A drag-and-drop-only targeter never highlights unless this tile is using a delegate.
            if(targeter != null && targeter.dragAndDropOnly && !usingDelegate)
            {
                doHighlight = false;
            }
			if(useFriendly)
			{
				if(doHighlight)
				{
					myColorName = tileColor.FriendlySelected;
				}
				else
				{
					myColorName = tileColor.Friendly;
				}
			}
			else
			{
				if(doHighlight)
				{
					myColorName = tileColor.UnfriendlySelected;
				}
				else
				{
					myColorName = tileColor.Unfriendly;
				}
			}
		}
		
		base.UpdateColor();
	}
	
	/// <summary>
	/// The default highlight is mouse hover, and subclasses can override it.
	/// </summary>
	protected virtual bool DetermineHighlight()
	{
		return CogUtil.MouseIsOver(this);
	}
}
