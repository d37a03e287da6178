using UnityEngine;
using System.Collections.Generic;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;

/// <summary>
/// Visualizes and manages player input for the tile map for the core map game.
/// 
/// Self-Encapsulates CogGrid
/// </summary>
public class CogMapController : CogGridController
{

    /////////////////////////
    // CONSTANTS
    /////////////////////////
    private const        float   pinchZoomRate         = 3f;
    private const        float   buttonZoomRate        = 3f;
    private const        float   zoomMoveRate          = .01f;

    /////////////////////////
    // PRIVATE MEMBERS
    /////////////////////////

    // singleton instance
    private static CogMapController instance;

    // visualized map data
    private CogMapData _mapData;

    public bool ShrinesInitiated = false;

    /////////////////////////
    // PUBLIC MEMBERS
    /////////////////////////


    public GameObject rowPrefab; //The prefab for this game's individual row eye candy

    bool mouseDown = false;

    public float currentZoom = 0; //between 0 (zoomed out) and 1 (zoomed in)
    private float pinchDistance = 0;
    //Whether the map is zoomed in all the way (1) or zoomed out all the way (0)
    private float targetZoom = 0;

    private int movementStoppingItems = 0;

    public GameObject spawnPointPrefab;
    public GameObject minePrefab;

    Dictionary<int, GameObject> tiles;

    public List<Vector3> tileOffsets = new List<Vector3>();
    public List<float> tileScales = new List<float>();

    /////////////////////////
    // PROTECTED MEMBERS
    /////////////////////////

    protected Vector2 scrollModifierClick_zoomedIn = new Vector2(-.002f, -.0015f); //How hard scrolling is when clicking and dragging, zoomed in

    protected Vector2 scrollModifierClick_zoomedOut  = new Vector2(-.01f, -.006f); //How hard scrolling is when clicking and dragging, zoomed out
    protected float scrollModifierWheel = .2f;     //How hard scrolling is when using the mouse scroll wheel
    protected Vector2 scrollBoundsX = new Vector2(-1, 1); //What the bounds of our scrolling is on X
    protected Vector2 scrollBoundsY = new Vector2(0, 1); //What the bounds of our scrolling is on Y

    public Vector2 touchBoundsX = new Vector2(0, 1); //What the bounds of our screen taps is on X
    public Vector2 touchBoundsY = new Vector2(0, 1); //What the bounds of our screen taps is on Y

    //The number of rows/columns where a player can put their stuff, so not including edges
    public int playableRows = 13;
    public int playableColumns = 15;

    //The amound of X/Y position we moded by this tick, used by map Background
    public Vector2 movementAmount = Vector2.zero;
    private Vector2 lastPoint = Vector2.zero;

    private Vector2 mapCurrentPosition = Vector2.zero;
    
    /// <summary>
    /// Where the player is currently zooming from. used to calculate whether they're pinching out or zooming in
    /// </summary>
    private Vector2 zoomPoint = Vector2.zero;

    public List<CogSpawnTile> spawnPoints = new List<CogSpawnTile>();
    public List<CogMineController> mines  = new List<CogMineController>();
    public List<CogShrineController> shrines = new List<CogShrineController>();

    // held/managed reference to all instantiated CogTrapTiles
    public List<CogTrapTile> traps = new List<CogTrapTile>();

    // held/managed reference to all resource points on the board
    public List<CogResourceTile> resourceTiles = new List<CogResourceTile>();

    public float constantLight = .5f; //Don't allow tiles to go darker than this
    public float darknessWidth = 1f; //How fast the tile gets darker as you get further from the center
    public float darkestLocation = .8f; //Where the tile gets darkest. 0 = center, 1 = off edge.

    


    private bool _allowBackgroundClicks = true;


    //***************************************************************
    // PROTECTED INTERFACE
    //***************************************************************
    //For tracking which tiles are showing
    public static List<CogInteractionTile> showingTiles = new List<CogInteractionTile>();
    public static List<CogInteractionTile> showingHeroTiles = new List<CogInteractionTile>();

    //***************************************************************
    // PUBLIC INTERFACE
    // 
    // Map Generation Methods
    //***************************************************************
    //Singleton getter
    public static CogMapController Instance
    {
        get
        {
            return instance;
        }
    }

    //Map Data Getter
    public CogMapData MapData
    {
        get
        {
            return _mapData;
        }
        set
        {
            _mapData = value;
        }
    }

    public void AddedMovementStopper()
    {
        movementStoppingItems++;
    }

    public void RemovedMovementStopper()
    {
        movementStoppingItems--;
    }

    protected override void Awake()
    {
        // singleton assignment
        base.Awake();

        instance = this;

        // lightness / darkness experiments
        if(!CogCommonController.colorMapRows){
            constantLight = 1;
        }

        //register us with CogNotificationController for event handling
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDisableAbilityCancellation", DisableBackgroundClicks);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogEnableAbilityCancellation", EnableBackgroundClicks);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogZoom3dCameraButtonPressed", OnZoomPressed);
    }

    protected override void Start()
    {
        base.Start();
        InitializeTiles();
    }

    protected override void InitializeTiles()
    {

        tiles = new Dictionary<int, GameObject>();

        //Initialize the set of tiles that will be the background
        for(short row = 0; row < rows; row++)
        {
            for(short col = 0; col < columns; col++)
            { 

                GameObject cogTileGameObject = (GameObject)Instantiate(CogAssetController.LoadResource("UnitInteractionTiles/GenericTile", string.Empty, true));
                CogInteractionTile cogTile = cogTileGameObject.GetComponent<CogInteractionTile>();

                Vector2 coordinates = new Vector2(col, row);

                cogTile.myColorName = CogInteractionTile.tileColor.Friendly;
                cogTile.InitializeTile(coordinates);
                RegisterMapTile(cogTile);
                cogTile.SetActive(false);
                tiles.Add(CogMap.Node.GetIndexForNode(row, col), cogTile.gameObject);
            }
        }
    }

    public CogMineController CreateMineAtLocation(Vector2 location, int mineInstanceId)
    {
        if(mineInstanceId == -1)
        {
            Debug.LogError("[ERROR] SerializedMine does not have id: " + location);
        }

        GameObject mineGameObject = (GameObject)Instantiate(minePrefab, location, Quaternion.identity);

        CogMineController mineController = mineGameObject.GetComponent<CogMineController>();
        mineController.InitializeWithData(ScriptableObject.CreateInstance<CogUnitData>(), true);
        mineController.UnitData.DisplayName = "Mine";
        mineController.UnitInstanceId = mineInstanceId;
        mineController.SetTile(location);
        mineController.transform.parent = transform.FindChild("Units");
        CogUtil.ChangeDisplayLayer(mineController.CogTransform, CogConstants.DisplayLayers.MAP_OBJECTS);
        mines.Add(mineController);
        return mineController;
    }

    private void RegisterMapTile(CogMapTile tile)
    {
        tile.scaleBehavior.SetParent(transform.FindChild("Tiles"));
    }

    public void SetupMinesForPlayer(CogCombatPlayerController player, int goldMines, int emeraldMines, int amethystMines)
    {
        bool playerIsPlayerOne = player == CogCombatController.Instance.playerOne;

        List<CogConstants.ResourceType> typesToBuild = new List<CogConstants.ResourceType>();
        for (int i = 0; i < goldMines + emeraldMines + amethystMines; i++)
        {
            if(i < goldMines)
            {
                typesToBuild.Add(CogConstants.ResourceType.Gold);
            }
            if (i < emeraldMines)
            {
                typesToBuild.Add(CogConstants.ResourceType.Emerald);
            }
            if (i < amethystMines)
            {
                typesToBuild.Add(CogConstants.ResourceType.Amethyst);
            }
        }

        Debug.Log("Player " + (playerIsPlayerOne ? "1" : "2") + " is getting " + typesToBuild.Count + " mines (" + goldMines + "/" + emeraldMines + "/" + amethystMines + ")");

        foreach(CogMineController mc in mines)
        {
            if (typesToBuild.Count > 0)
            {
                foreach (CogMapData.LocationData ld in MapData.MineLocations)
                {
                    if (mc.GetTile() == ld.location)
                    {
                        if ((playerIsPlayerOne && ld.initialOwner == CogMapData.InitialOwner.Player1) || (!playerIsPlayerOne && ld.initialOwner == CogMapData.InitialOwner.Player2))
                        {
                            mc.BuildMine(player, typesToBuild[0], true); //no need to wait for damage if its the start of the game
                            typesToBuild.RemoveAt(0);
                            break;
                        }
                    }
                }
            }
            else
            {
                break;
            }
        }

        if(typesToBuild.Count > 0)
        {
            Debug.LogWarning("Not enough mines to build mines required by player!");
        }
    }

    public void InitiateSpawnPoints()
    {
        int instanceId = 0;

        if(spawnPointPrefab == null)
        {
            return;
        }

        //remove old spawn points that no longer exist in this game
        foreach (CogSpawnTile st in new List<CogSpawnTile>(spawnPoints))
        {
            bool exists = false;
            foreach (CogMapData.LocationData ld in MapData.SpawnPoints)
            {
                if (st.CurrentTile == ld.location)
                {
                    exists = true;
                }
            }

            if (!exists)
            {
                if (st.player != null) //so we can just destroy
                {
                    st.player.RemoveSpawnPoint(st);
                }
                spawnPoints.Remove(st);
                Destroy(st.gameObject);
            }
        }

        foreach(CogMapData.LocationData ld in MapData.SpawnPoints)
        {
            bool alreadyExisted = false;
            foreach (CogSpawnTile st in spawnPoints)
            {
                if (st.CurrentTile == ld.location)
                {
                    alreadyExisted = true;
                    if(st.SpawnPointInstanceId != instanceId)
                    {
                        Debug.LogWarning("spawn point instance id not what is being expected (was " + st.SpawnPointInstanceId + ", expecting " + instanceId + ")");
                        st.SpawnPointInstanceId = instanceId;
                    }
                    instanceId++;
                } 
            }


            if (!alreadyExisted)
            {
                CogCombatPlayerController cp = null;
                if(ld.initialOwner == CogMapData.InitialOwner.Player1)
                {
                    cp = CogCombatController.Instance.playerOne;
                }
                else if(ld.initialOwner == CogMapData.InitialOwner.Player2)
                {
                    cp = CogCombatController.Instance.playerTwo;
                }

                InitializeSpawnTile(cp, ld.location, cp == null, ref instanceId);
            }
        }
    }

    private void InitializeSpawnTile(CogCombatPlayerController player, Vector2 tile, bool capturable, ref int instanceId)
    {
        GameObject spawnTileGameObject = (GameObject)Instantiate(spawnPointPrefab);
        CogSpawnTile spawnTile = spawnTileGameObject.GetComponent<CogSpawnTile>();
        spawnTile.player = player;
        spawnTile.CurrentTile = tile;
        spawnTile.capturable = capturable;
        spawnTile.SetSpawnPointSprite();
        spawnTile.SpawnPointInstanceId = instanceId++;
        if (player != null)
        {
            player.AddSpawnPoint(spawnTile);
        }
        RegisterMapTile(spawnTile);
        CogUtil.ChangeDisplayLayer(spawnTile.CogTransform, CogConstants.DisplayLayers.MAP_TILES);
        spawnPoints.Add(spawnTile);
    }

    public void InitiateShrines()
    {
        bool botGame = false;
        if (CogGameManager.Instance.ScenarioToLoad == null || CogGameManager.Instance.BotGame)
        {
            botGame = true;
        }

        foreach (Vector2 spawnPoint in MapData.ShrineLocationsP1)
        {
            long shrineId;
            if (botGame)
            { 
                shrineId = ((CogHeroData)CogCombatController.Instance.playerOne.hero.UnitData).ShrineId;
            }
            else
            {
                shrineId = CogGameManager.Instance.ScenarioToLoad.player1.ShrineId;
            }
            CogUnitData unitData = CogDataManager.GetUnitData(shrineId);
            if (unitData != null)
            {
                CogCombatController.Instance.SpawnShrine(CogCombatController.Instance.playerOne, unitData, spawnPoint, CogConstants.SpawnType.Deployment);
            }
        }

        foreach (Vector2 spawnPoint in MapData.ShrineLocationsP2)
        {
            long shrineId;
            if (botGame)
            {
                shrineId = ((CogHeroData)CogCombatController.Instance.playerTwo.hero.UnitData).ShrineId;
            }
            else
            {
                shrineId = CogGameManager.Instance.ScenarioToLoad.player2.ShrineId;
            }
            CogUnitData unitData = CogDataManager.GetUnitData(shrineId);
            if (unitData != null)
            {
                CogCombatController.Instance.SpawnShrine(CogCombatController.Instance.playerTwo, unitData, spawnPoint, CogConstants.SpawnType.Deployment);
            }
        }

        ShrinesInitiated = true;
    }

    //***************************************************************
    // Update - per-frame update logic
    //***************************************************************
    protected override void Update()
    {
        base.Update();

        //we're going to re-assign these values on touch devices
        movementAmount = Vector2.zero;

        //Update the device scale value
        if (Screen.height != CogCommonController.assignedDeviceResolution.y || Screen.width != CogCommonController.assignedDeviceResolution.x)
        {
            CogCommonController.assignedDeviceResolution = new Vector2(Screen.width, Screen.height);

            //The greater of the "requested" sizes when originally built for iPhone 4. Probably often will be size dependent. Will probably not work as written for < iPhone 4.
            CogCommonController.deviceScale = Mathf.Max(Screen.height / 1536.0f, Screen.width / 2400.0f);
        }
        if (Input.touchCount == 2)
        {
            if (zoomPoint == Vector2.zero)
            {
                zoomPoint = (Input.GetTouch(0).position + Input.GetTouch(1).position) * .5f;
            }
            float currentPinchDistance = (Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude;
            float zoomChange = 0;
            if (pinchDistance != 0)
            {
                float previousZoom = currentZoom;
                float zoomDelta = (currentPinchDistance - pinchDistance) / CogCommonController.assignedDeviceResolution.x;
                currentZoom += pinchZoomRate * zoomDelta;
                currentZoom = Mathf.Clamp01(currentZoom);
                zoomChange = currentZoom - previousZoom;
                targetZoom = currentZoom;
            }
            pinchDistance = currentPinchDistance;

            if (zoomChange > 0)
            {
                movementAmount.x = zoomMoveRate * zoomChange * (zoomPoint.x - .5f * Screen.width);
                movementAmount.y = zoomMoveRate * zoomChange * (zoomPoint.y - .5f * Screen.height);
                UpdateMove();
            }
            mouseDown = false;
        }
        else
        {
            zoomPoint = Vector2.zero;
            pinchDistance = 0;
            if (currentZoom != targetZoom)
            {
                float zoomChange = 0.1f * (targetZoom - currentZoom);
                currentZoom += zoomChange;
            }

            if (Input.GetMouseButtonDown(0) && MouseIsOverEmptyNode())
            {
                mouseDown = true;
            }

            if (Input.GetMouseButtonUp(0))
            {
                mouseDown = false;
                if (MouseIsOverEmptyNode())
                {
                    CogNotificationController.Instance.SendNotification("cogEmptyNodeTouched");
                }

                if (MouseIsOverAnyNode())
                {
                    CogNotificationController.Instance.SendNotification("cogAnyNodeTouched");
                }
            }

            if (movementStoppingItems > 0)
            {
                // don't allow movement if a unit is selected or a command is targeted
                return;
            }

            //If we're mouse-scrolling on the background...
            if (mouseDown)
            {
                if (lastPoint == Vector2.zero)
                {
                    lastPoint = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                }
                else
                {
                    Vector2 currentPoint = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                    if (lastPoint != currentPoint)
                    {
                        float xMod = ((1 - currentZoom) * (scrollModifierClick_zoomedOut.x)) + (currentZoom * (scrollModifierClick_zoomedIn.x));
                        float yMod = ((1 - currentZoom) * (scrollModifierClick_zoomedOut.y)) + (currentZoom * (scrollModifierClick_zoomedIn.y));
                        Vector2 mods = new Vector2(xMod, yMod);
                        movementAmount.x = mods.x * (currentPoint.x - lastPoint.x);
                        movementAmount.y = mods.y * (currentPoint.y - lastPoint.y);
                        lastPoint = currentPoint;
                    }
                }
            }
            else
            {
                lastPoint = Vector2.zero;
            }

            movementAmount.y += scrollModifierWheel * Input.GetAxis("Mouse ScrollWheel");
            UpdateMove();
        }


    }

    protected void UpdateMove()
    {
        movementAmount.x = Mathf.Max(movementAmount.x, scrollBoundsX.x - mapCurrentPosition.x);
        movementAmount.x = Mathf.Min(movementAmount.x, scrollBoundsX.y - mapCurrentPosition.x);

        movementAmount.y = Mathf.Max(movementAmount.y, scrollBoundsY.x - mapCurrentPosition.y);
        movementAmount.y = Mathf.Min(movementAmount.y, scrollBoundsY.y - mapCurrentPosition.y);

        //If after all of the limiting, there's still movement, map the controller just wants the new values.
        if (movementAmount.magnitude != 0)
        {
            mapCurrentPosition.x += movementAmount.x;
            mapCurrentPosition.y += movementAmount.y;
        }
    }

    public bool MouseIsOverEmptyNode()
    {
        return MouseIsOverBackground(false);
    }

    public bool MouseIsOverAnyNode()
    {
        return MouseIsOverBackground(true);
    }

    protected bool MouseIsOverBackground(bool ignoreOccupied)
    {
        if (!Physics.Raycast(tk2dCamera.inst.mainCamera.ScreenPointToRay(Input.mousePosition), tk2dCamera.inst.mainCamera.farClipPlane) && MouseIsOverBackgroundNode(ignoreOccupied))
        {
            if (_allowBackgroundClicks)
            {
                return true;
            }
        }
        return false;
    }

    protected bool MouseIsOverBackgroundNode(bool ignoreOccupied)
    {
        CogMap.Node hoverNode = GetHoverNode();

        bool isContainedTile = false;
        if (hoverNode != null)
        {
            if (ignoreOccupied)
            {
                return true;
            }
            foreach (CogInteractionTile set in showingTiles)
            {
                if (set.GetNode() == hoverNode)
                {
                    isContainedTile = true;
                }
            }
            if (!isContainedTile)
            {
                return true;
            }
        }

        return false;
    }

    //***************************************************************
    // ShakeRows
    //***************************************************************

    public void ShakeRows(float duration)
    {
      
    }

    public GameObject GetTile(CogMap.Node node)
    {
        return tiles[node.GetIndex()];
    }

    public GameObject GetTile(short r, short c)
    {
        return tiles[CogMap.Node.GetIndexForNode(r, c)];
    }

    /// <summary>
    /// Retrieves the angle that a tile at the given position should be rotated at to be facing directly towards the board's center
    /// </summary>
    public float GetTangentAngleForEntry(Vector2 entry)
    {
        return mapspace.GetWorldspaceNodeAngle(entry);
    }

    /// <summary>
    /// Get the position for a tile on the board
    /// </summary>
    public Vector3 GetPositionForEntry(Vector2 entry, float depth = 0)
    {
        return mapspace.GridspaceToMapspace(entry);
    }

    public Vector3 GetHeroPositionForEntry(Vector2 entry, float depth)
    {
        return GetPositionForEntry(entry + .5f * Vector2.one, depth);
    }

    public Vector3 GetPositionForUnit(CogUnitController unit)
    {
        if (unit is CogHeroController)
        {
            return GetHeroPositionForEntry(unit.GetTile(), 10);
        }
        else
        {
            return GetPositionForEntry(unit.GetTile(), 10);
        }
    }

    /// <summary>
    /// Retrieves a scale modifier that can be used to modify the size of an object, based on its draw layer
    /// </summary>
    public Vector3 GetScaleForLayer(int layer, float baseScale)
    {
        return (layer == 9 ? CogCommonController.deviceScale : 1) * baseScale * Vector3.one;
    }

    /// <summary>
    /// Returns a color modifier for a tile at the given position; currently always full brightness
    /// </summary>
    public float GetColorAtPosition(float yPos)
    {
        return 1f;
    }

    /// <summary>
    /// Returns positions on the tile grid that are children of the big-hero tile positioned at the given location
    /// </summary>
    public static List<Vector2> GetHeroPositionsForPosition(Vector2 anchor)
    {
        List<Vector2> childPositions = new List<Vector2>();
        foreach (Vector2 childOffset in BIGNODE_CHILDREN)
        {
            childPositions.Add(anchor + childOffset);
        }

        return childPositions;
    }

    private void DisableBackgroundClicks(Dictionary<string, object> notificationData)
    {
        _allowBackgroundClicks = false;
    }

    private void EnableBackgroundClicks(Dictionary<string, object> notificationData)
    {
        _allowBackgroundClicks = true;
    }

    private void OnZoomPressed(Dictionary<string, object> notificationData)
    {
        float zoom = currentZoom == targetZoom ? currentZoom : targetZoom;
        targetZoom = zoom < .5f ? .5f : (zoom < 1 ? 1 : 0);
    }

    public bool IsTileImportant(Vector2 location)
    {
        foreach(CogTrapTile ctt in traps)
        {
            if(ctt.currentTile == location)
            {
                return true;
            }
        }
        foreach (CogSpawnTile cst in spawnPoints)
        {
            if (cst.currentTile == location)
            {
                return true;
            }
        }
        foreach (CogResourceTile cst in resourceTiles)
        {
            if (cst.currentTile == location)
            {
                return true;
            }
        }
        return false;
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();

        // NOTE: destroy things that are dependent on the instance first

        try
        {
            CogInteractionTile.RemoveAllTiles<CogInteractionTile>(ref showingTiles);
            CogInteractionTile.RemoveAllTiles<CogInteractionTile>(ref showingHeroTiles);
            showingTiles.Clear();
            showingHeroTiles.Clear();

            CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogDisableAbilityCancellation", DisableBackgroundClicks);
            CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogEnableAbilityCancellation", EnableBackgroundClicks);
            CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogZoom3dCameraButtonPressed", OnZoomPressed);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error destroying map controller: " + e.Message);
        }

        instance = null;
    }
}
