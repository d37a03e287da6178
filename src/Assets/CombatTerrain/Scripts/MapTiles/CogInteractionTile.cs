/*
 * Base behaviour for the clickable overlay tiles shown on the map. SetupTile places a tile,
 * registers it in the shared CogMapController.showingTiles list, picks its sprite and colours it.
 * Every frame, Update refreshes the colour, shows damage indicators on hover and turns a press and
 * release over the tile into TileSelected, which subclasses override. When a card drag starts, a
 * notification makes the tile register HandleCardDrop with the dragged object, and hover and click
 * handling pause until the drop. The static helpers attach tile components to existing map tile
 * objects or instantiate tile prefabs, and later strip or destroy them again.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogInteractionTile : CogMapTile
{
    /// <summary>
    /// Colour states read by UpdateColor; each plain state has a Selected counterpart that
    /// subclasses choose while hovered. NotVisible has the same value as None, so both fall into
    /// the transparent case.
    /// </summary>
    public enum tileColor
    {
        Range = 0,
        Move = 1,
        Friendly = 2,
        Unfriendly = 3,
        MoveSelected = 4,
        FriendlySelected = 5,
        UnfriendlySelected = 6,
        Neutral = 7,
        NeutralSelected = 8,
		None = 50, // SET ALPHA TO 0
        NotVisible = None,
    }

    #region Variables
    /// <summary>
    /// Selectable colours are drawn at alpha 0.2.
    /// </summary>
    protected static Color rangeColor = new Color(1,1,0, 0.2f);  // Yellow
    protected static Color selectableMoveColor = new Color(0.1764706f, 1, 0.44705883f, 0.2f);
    protected static Color selectableColorFriendly = new Color(0.3529412f, 0.6666667f, 1, 0.2f);
    protected static Color selectableColorUnfriendly = new Color(1, 0, 0, 0.2f);
    protected static Color selectableColorNeutral = new Color(0.6901961f, 0.70980394f, 0.70980394f, 0.2f);

    /// <summary>
    /// The move, friendly and unfriendly hover colours reuse the selectable RGB values at alpha 1.
    /// </summary>
    protected static Color selectedMoveColor = new Color(0.1764706f, 1, 0.44705883f, 1);
    protected static Color selectedColorFriendly = new Color(0.3529412f, 0.6666667f, 1, 1);
    protected static Color selectedColorUnfriendly = new Color(1, 0, 0, 1);
    protected static Color selectedColorNeutralUnit = new Color(0.83137256f, 0.83137256f, 0.8392157f, 0.2f);

    protected static Color colorNotVisible = new Color(0, 0, 0, 0);

    /// <summary>
    /// Changed only through SetActive; Update does nothing while it is false.
    /// </summary>
    private  bool _tileEnabled = false;

    /// <summary>
    /// Records whether the last left-button press began over this tile, so a release only counts as
    /// a click when both press and release happen over it.
    /// </summary>
    public  bool clickStartedOnThis = false;
    public  bool usePreferredTargetImages = false;
    
    public  CogAbilityTargeter targeter;
    public  CogUnitController   source;
    public  ICogTargetable      target;
    
    protected int distanceFromSource;
    /// <summary>
    /// The last colour state applied. UpdateColor skips all work while myColorName equals it, which
    /// keeps the per-frame call cheap.
    /// </summary>
    public tileColor previousColorName = tileColor.None;
    public tileColor myColorName;
    /// <summary>
    /// True between a drag start and the drop callback; while set, Update shows no hover indicators
    /// and takes no clicks.
    /// </summary>
    protected bool usingDelegate = false;

    private Color myColor = rangeColor;

    private CogMap.Node node = null;
    #endregion

    #region Getters and Setters

    public bool GetTileEnabled()
    {
        return _tileEnabled;
    }

    public int DistanceFromSource
    {
        get
        {
            return distanceFromSource;
        }
        set
        {
            distanceFromSource = value;
        }
    }
	
    #endregion
    
    protected override void Awake()
    {
        base.Awake();
        // Every interaction tile listens for drag starts so it can offer itself as a drop target.
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDragAndDropStart", OnDragAndDropStart);
    }

    /// <summary>
    /// Gets the node at this tile's position.
    /// </summary>
    /// <returns>The node.</returns>
    public virtual CogMap.Node GetNode()
    {
		// The node is looked up on the first call only and then kept, so a later change of
		// CurrentTile does not refresh it.
		if (node == null)
		{
        	node = CogMapController.Instance.GetSmallNode(currentTile);
		}
        return node;
    }

    public virtual void InitializeTile(Vector2 position)
    {
        CurrentTile = position;
        // Tilts the tile about the world x axis by the map's tangent angle at its adjusted
        // position.
        transform.rotation = Quaternion.AngleAxis(CogMapController.Instance.GetTangentAngleForEntry(GetAdjustedPosition()), Vector3.right);
    }

    public virtual void SetupTile(Vector2 position, CogAbilityTargeter newTargeter, CogUnitController newSource, ICogTargetable newTarget = null, int newDistance = 0)
    {
        // Placing comes before SetActive, and source and target are stored before UpdateColor,
        // because subclass colour logic reads showingTiles and these fields.
        InitializeTile(position);
        SetActive(true);
        targeter = newTargeter;
        source = newSource;
        target = newTarget;
        distanceFromSource = newDistance;
        // The sprite id is looked up on the tk2dBaseSprite component by the name MySpriteName
        // returns, so usePreferredTargetImages must already be set.
        sprite.spriteId = GetComponent<tk2dBaseSprite>().GetSpriteIdByName(MySpriteName());
        UpdateColor();
    }

    public virtual  void SetActive(bool active)
    {
        // Handle adding and removing these to the global list of interaction tiles.
        if (active)
        {
            // The Contains checks keep each tile in showingTiles at most once, so repeated calls
            // add nothing.
            if (!CogMapController.showingTiles.Contains(this))
            {
                CogMapController.showingTiles.Add(this);
            }

        }
        else
        {
            if (CogMapController.showingTiles.Contains(this))
            {
                CogMapController.showingTiles.Remove(this);
            }
        }

        _tileEnabled = active;
        if (gameObject != null)
        {
            // Always make sure they're turned on
            if (active)
            {
                gameObject.SetActive(active);
            }
            // Only Hide them if no other currently ENABLED objects are dependent on this GameObject.
            else
            {
                // Several interaction components can sit on one map tile GameObject, since
                // FetchTile adds them to existing tiles. This component has already left
                // showingTiles and cleared _tileEnabled above, so the scan finds only other
                // enabled components on the same object; while one exists, the object stays
                // active.
                bool dependentObjectFound = false;
                foreach (CogInteractionTile tile in CogMapController.showingTiles)
                {
                    if (tile != null && tile.gameObject != null)
                    {
                        if (tile.gameObject == gameObject && tile.GetTileEnabled())
                        {
                            dependentObjectFound = true;
                            break;
                        }
                    }
                }

                if (!dependentObjectFound)
                {
                    gameObject.SetActive(active);
                }
            }
        }
    }

	protected virtual string MySpriteName()
	{
		// The index is fixed at 8, so the name is always movement_node_8 or
		// preferred_target_effect_8.
		int subIndex = 8; // nothing around the tile
		string name;
        if (usePreferredTargetImages)
        {
            name = "preferred_target_effect_" + subIndex;
        }
        else
        {
            name = "movement_node_" + subIndex;
        }
        return name;
    }

    protected override void Update()
    {
        base.Update();
        if (!_tileEnabled) return;

        // The colour is refreshed every frame because hover state changes without any event; the
        // check in the base UpdateColor limits the actual colour write to real changes.
        UpdateColor();

        if (usingDelegate) return; // Can't mouse over and click on a tile that is being dragged

        // Hovering over a tile we can attack - show damage indicators
        if (MouseIsOver())
        {
            // The hovered square belongs either to the source unit or to a target that is a unit,
            // and that unit shows its damage indicator. Targets that are not units show nothing.
            if (source != null && source.GetOccupiedTiles().Contains(currentTile))
            {
                source.ShowDamageIndicatior(true, 0);
            }
            else if (target != null && target.GetOccupiedTiles() != null && target.GetOccupiedTiles().Contains(currentTile) && target is CogUnitController)
            {
                ((CogUnitController)target).ShowDamageIndicatior(true, 0);
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            clickStartedOnThis = MouseIsOver();
        }

        // A click fires on release only when the press started over this tile and the mouse is
        // still over it; moving off before releasing cancels it.
        if (clickStartedOnThis && Input.GetMouseButtonUp(0))
        {
            if (MouseIsOver())
            {
                DoTileClick();
            }
        }
    }

    public virtual bool MouseIsOver()
    {
        return CogUtil.MouseIsOver(this);
    }

    #region Drag and Drop
    /// <summary>
    /// Registers HandleCardDrop with the dragged object carried under the draggableObject key;
    /// without that key nothing is registered and the tile keeps normal click handling.
    /// </summary>
    private void OnDragAndDropStart(Dictionary<string, object> notificationData)
    {
        // Add ourselves as a delegate
        if (notificationData.ContainsKey("draggableObject"))
        {
            ((CogDraggableObject)notificationData["draggableObject"]).RegisterDropDelegate(HandleCardDrop);
            usingDelegate = true;
        }
    }

    protected virtual bool HandleCardDrop(Dictionary<string, object> dropData)
    {
        // Figure out if the tile was place here
        usingDelegate = false;
        // A drop only counts for the tile under the mouse; the return value says whether this tile
        // took it.
        if (!CogUtil.MouseIsOver(this))
        {
            return false;
        }
        Debug.Log("Tile was selected. Handle Drop! " + this + " with pos: " + CurrentTile);

        return DoCardDrop();
    }

    /// <summary>
    /// By default, drops and clicks both end in TileSelected, and subclasses can override either
    /// path separately.
    /// </summary>
    protected virtual bool DoCardDrop()
    {
        return TileSelected();
    }
    #endregion

    protected virtual bool DoTileClick()
    {
        return TileSelected();
    }
    
    protected virtual bool TileSelected()
    {
        // The base tile does nothing when selected and reports false.
        return false;
    }

    protected override Vector3 GetPositionFromMapForTile(Vector2 tile)
    {
        return CogMapController.Instance.GetPositionForEntry(tile, 1f);
    }

    /// <summary>
    ///  This function should be preffered over sprite.SetColor, because it will keep track of the previous color to prevent unnecessary updates.
    /// </summary>
    /// <param name="input"></param>
    public void SetColor(tileColor input)
    {
        // The state is applied at once, but a subclass whose UpdateColor recomputes myColorName
        // from hover state overwrites it during that same call.
        myColorName = input;
        UpdateColor();
    }

    /// <summary>
    /// Decides what color to make this interaction tile.
    /// </summary>
    protected override void UpdateColor()
    {
        if (myColorName == previousColorName)
        {
            return;
        }

        previousColorName = myColorName;

        // Maps the state to one of the static colours; a value with no case leaves myColor as it
        // was.
        switch (myColorName)
        {
            // Selectable
            case tileColor.Range:
            {
                myColor = rangeColor;
                break;
            }
            case tileColor.Move:
            {
                myColor = selectableMoveColor;
                break;
            }
            case tileColor.Friendly:
            {
                myColor = selectableColorFriendly;
                break;
            }
            case tileColor.Unfriendly:
            {
                myColor = selectableColorUnfriendly;
                break;
            }
            case tileColor.Neutral:
            {
                myColor = selectableColorNeutral;
                break;
            }  
            // Hover
            case tileColor.MoveSelected:
            {
                myColor = selectedMoveColor;
                break;
            }
            case tileColor.FriendlySelected:
            {
                myColor = selectedColorFriendly;
                break;
            }
            case tileColor.UnfriendlySelected:
            {
                myColor = selectedColorUnfriendly;
                break;
            }
            case tileColor.NeutralSelected:
            {
                myColor = selectedColorNeutralUnit;
                break;
            }
            // Transparent
            case tileColor.None:
            {
                myColor = colorNotVisible;
                break;
            }
        }
        // The chosen colour is passed to the common controller together with the sprite and the
        // scale behaviour's local position.
        CogCommonController.Instance.UpdateColorAtPosition(sprite, myColor, scaleBehavior.GetLocalPosition());
    }
	
    protected override void OnDestroy()
    {
        // Cleanup errors are logged rather than thrown, so base.OnDestroy still runs.
        try
        {
            CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDragAndDropStart", OnDragAndDropStart);
            if (CogMapController.showingTiles.Contains(this)) 
            {
                CogMapController.showingTiles.Remove(this); 
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error while destroying Interaction tile: " + e.Message);
        }
        base.OnDestroy();
	}

    /// <summary>
    /// Gets the interaction tile component that is attached to the specified tile GameOBject OR ADDS IT if non-existant.  
    /// Destroys all other behaviors and returns its value!
    /// </summary>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    /// <param name="pos">Position.</param>
    public static T FetchTile<T>(Vector2 pos) where T : CogInteractionTile
    {
        // GetTile takes the row (y) before the column (x), both cast to short.
        GameObject tile = CogMapController.Instance.GetTile((short)pos.y, (short)pos.x);
        // The object is activated before the old components are removed. Their SetActive(false)
        // may hide it again, which output.SetActive(true) undoes while registering the new
        // component.
        tile.SetActive(true);
        // Every existing interaction component, of any subclass, is removed, so the object ends up
        // carrying only the new T.
        DestroyInteraction<CogInteractionTile>(tile);
        T output = tile.AddComponent<T>();
        // New components take their sprite from the object's tk2dSprite.
        output.sprite = tile.GetComponent<tk2dSprite>();
        output.SetActive(true);
        return output;
    }

    public static void DestroyInteraction<T>(GameObject tile) where T : CogInteractionTile
    {
        // Each component is deactivated first, so it leaves showingTiles and the object is hidden
        // when nothing else enabled depends on it. It is then destroyed immediately, so a
        // following GetComponents no longer returns it.
        T[] others = tile.GetComponents<T>();
        foreach (T target in others)
        {
            if (target == null)
            {
                continue;
            }
            target.SetActive(false);
            DestroyImmediate(target);
        }
    }

    #region Static Management of Interaction Tiles
    /// <summary>
    /// Instantiates an instance of Tile, and adds it to tileList  
    /// DOES NOT set where the tile address or where to anchor it!
    /// </summary>
    /// <param name="prefabName">Prefab name.</param>
    /// <param name="tileList">Tile list.</param>
    /// <returns></returns>
    public static CogInteractionTile AddTile(string prefabName, ref List<CogInteractionTile> tileList)
    {
        // Loads the prefab from the UnitInteractionTiles resource folder and returns its
        // CogInteractionTile component. The caller still has to place it through SetupTile or
        // InitializeTile.
        GameObject tileObject = Instantiate(CogAssetController.LoadResource("UnitInteractionTiles/" + prefabName, string.Empty, true)) as GameObject;
        CogInteractionTile tile = tileObject.GetComponent<CogInteractionTile>();
        tileList.Add(tile);
        return tile;
    }

    /// <summary>
    /// Removes (but doesn't destroy) the given tile at the position in Tile, and removes it from tileList.
    /// </summary>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    /// <param name="tile">Tile.</param>
    /// <param name="tileList">Tile list.</param>
    public static void RemoveTile<T>(CogInteractionTile tile, ref List<CogInteractionTile> tileList) where T : CogInteractionTile
    {
        if (tile == null)
        {
            return;
        }

        tileList.Remove(tile);
        // Hero move tiles lose their whole GameObject; other tiles only have their T components
        // stripped, leaving the map tile object in place.
        if (tile is CogMoveTileHero)
        {
            DestroyImmediate(tile.gameObject);
        }
        else
        {
            DestroyInteraction<T>(tile.gameObject);
        }
    }

    /// <summary>
    /// Removes all tiles of type T, and removes them from tileList
    /// </summary>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    /// <param name="tileList">Tile list.</param>
    public static void RemoveAllTiles<T>(ref List<CogInteractionTile> tileList) where T : CogInteractionTile
    {
        // The loop runs over a copy because RemoveTile removes entries from tileList, and changing
        // a List during its own foreach throws.
        List<CogInteractionTile> tilesInList = new List<CogInteractionTile>();
        tilesInList.AddRange(tileList);

        foreach (CogInteractionTile tile in tilesInList)
        {
            RemoveTile<T>(tile, ref tileList);
        }
    }
    #endregion
}
