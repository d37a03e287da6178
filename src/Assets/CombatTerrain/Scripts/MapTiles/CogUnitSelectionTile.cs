/*
 * Selection tile for a unit. Picking it asks cogBeforeUnitSelected listeners for permission and
 * starts tracking the press. Update then selects the source unit once the mouse moves too far, too
 * much time passes or the button is released. The colour uses the friendly or the neutral palette
 * and lights up while any square the unit occupies is hovered.
 */
using UnityEngine;

public class CogUnitSelectionTile : CogInteractionTile
{
    private float timePassed = 0;
	private bool selectStarted;
	private bool selectFinished;
    public float timeLimit = 1f;
    public int moveLimit = 40;
	private Vector2 mouseStart = Vector2.zero;
    public  bool useFriendly = true;

	protected override void Start()
    {
	}
	
	protected override void Update()
    {
        try
        {
            base.Update();
            // Selection happens at most once. Before a press, or after selecting, the update stops
            // here.
            if (!selectStarted || selectFinished) return;

            Vector2 mouseEnd = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            // The distance limit is scaled for the device: 40 pixels at deviceScale 1, or 80 at 2.
            bool movedTooFar = (Vector2.Distance(mouseStart, mouseEnd) > moveLimit * CogCommonController.deviceScale);
            
            timePassed += Time.deltaTime;
            bool tooMuchTime = timePassed > timeLimit;
            
            // A click reaches TileSelected from base.Update on the release frame, and
            // GetMouseButtonUp is still true below in that frame, so a plain click selects at
            // once.
            if (movedTooFar || tooMuchTime || Input.GetMouseButtonUp(0))
            {
                selectFinished = true;
				source.Select(true);
            }
        }
        catch
        (System.Exception e)
        {
            Debug.LogError("Error occurred in UnitSelectionTile update: " + e.Message);
        }
	}
	
    protected override bool TileSelected()
    {
        CogUnitSelectionInfo info = new CogUnitSelectionInfo();
        info.Unit = source;
        CogNotificationController.Instance.SendNotification("cogBeforeUnitSelected", "selectionInfo", info);
        
        if (!info.CanSelect) return false; // Selected is not allowed

        mouseStart = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        selectStarted = true;
        return true;
    }

    protected override void UpdateColor()
    {
        bool hover = false;
        foreach (Vector2 tile in source.GetOccupiedTiles())
        {
            foreach (CogInteractionTile selectTile in CogMapController.showingTiles)
            {
                if (selectTile.CurrentTile == tile && selectTile.MouseIsOver())
                {
                    hover = true;
                }
            }
        }

        if (useFriendly)
        {
            if (hover)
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
            if (hover)
            {
                myColorName = tileColor.NeutralSelected;
            }
            else
            {
                myColorName = tileColor.Neutral;
            }
        }
        base.UpdateColor();
    }
}
