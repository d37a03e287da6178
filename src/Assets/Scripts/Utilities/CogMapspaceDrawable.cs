using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

/// <summary>
/// Converts from Gridspace to Mapspace and back.
/// Gridspace is on a plane that you can visualize as the "internal" 2d surface of a plate.
/// The map spins on the X axis, so a column has the same world X position on any row.
/// Mapspace is in screen space, and does not need to be projected before being passed to a camera
/// </summary>
public class CogMapspaceDrawable : CogMonoBehaviour
{
    public CogMapController controller;
    public float pitchOffset;
    public float pitch = 90;

    private Vector3 BL;    //The bottom-left corner, where the bottom left end of the map will be
    private Vector3 TR;     //The top-right corner, where the far back right end of the map will be
    private Vector3 delta;
    List<float> rows;
    // Use this for initialization
    protected override void Awake()
    {
        base.Awake();
        InitializeParams();
    }


    //***************************************************************************************
    // Initialize Params
    // uses pitch and the size of the map to figure out what values to use when coverting
    // from gridspace (equal sized spheres) to mapspace (equal sized squares)
    //***************************************************************************************
    private void InitializeParams()
    {
        BL = GridspaceToMapspace(new Vector2(-.5f, -.5f));
        TR = GridspaceToMapspace(new Vector2(controller.columns - .5f, controller.rows - .5f));

        delta = TR - BL;

        rows = new List<float>();
        for (int i = 0; i < controller.rows + 1; i++)
        {
            Vector3 point = GridspaceToMapspace(new Vector2(-.5f, i - .5f));
            rows.Add(point.z);
        }
    }


    public Vector3 GridspaceToMapspace(Vector2 gridspace)
    {
        float elementSideLength = base.transform.lossyScale.y * 2 / controller.columns;
        float angle = (GetGridspaceAngle(gridspace) + (Mathf.PI / 2));
        Vector3 worldpos = new Vector3(0.5f * Mathf.Sin(angle), 0f, .5f * Mathf.Cos(-angle));
        worldpos = base.transform.TransformPoint(worldpos);
        worldpos.x = ((gridspace.x - controller.columns/2) * elementSideLength) + (elementSideLength / 2) + base.transform.position.x;
        
        if((gridspace.x % 2) == 0)
        {
            worldpos.z -= 0.2f;
        }

        return worldpos;
    }

    public Vector2 MapspaceToGridspace(Vector3 mapspace)
    {
        //The height of a Map element
        float yieldY = 1;
        //The width of an element column on the Map
        float yieldUnit = (delta.x) / (controller.columns);
        //Get this point relative to the bottom left corner of the map
        Vector3 localMapspace = mapspace - BL;

        float gridRow = GetGridspaceRowPercentFromMapspace(mapspace.z); //Find out where the position will be in relationship to the scaling in the Y axis

        localMapspace.z = gridRow * controller.rows; //Get it so the range is 0 -> rows
        
        //Now just scale it down, based on the unit we found in the beginning
        return new Vector2(localMapspace.x / yieldUnit - .5f, localMapspace.z / yieldY - .5f);
    }

    private float GetGridspaceRowPercentFromMapspace(float height)
    {
        for(int i = 0; i <= controller.rows; i ++)
        {
            if(height <= rows[i])
            {
                if (i > 0)
                {
                    float distanceFromPreviousRow = height - rows[i - 1];
                    float distanceBetweenRows = rows[i] - rows[i - 1];
                    return ((i - 1) + (distanceFromPreviousRow / distanceBetweenRows)) / controller.rows;
                }
                else
                    return 0;
            }
        }
        return controller.rows;
    }

    private float GetMapDegreesPerRow()
    {
        return (pitch) / controller.rows;
    }

    public float GetWorldspaceNodeAngle(Vector2 gridspace)
    {
        //First off, get the tile before, and after this one
        Vector2 previousGridspace = gridspace + new Vector2(0, -.01f);
        Vector2 nextGridspace = gridspace + new Vector2(0, .01f);

        //Then get their mapspace
        Vector3 previousMapspace = GridspaceToMapspace(previousGridspace);
        Vector3 nextMapspace = GridspaceToMapspace(nextGridspace);

        //Make a line along the Z / Y axis that represents how the tile is moving, on a 2d plane
        Vector2 back = new Vector2(previousMapspace.z, previousMapspace.y);
        Vector2 forward = new Vector2(nextMapspace.z, nextMapspace.y);

        Vector2 direction = forward - back;

        //and get the angle between that direction and our up vector.
        float angle = Vector2.Angle(Vector2.up, direction);

        return angle;
    }

    public float GetGridspaceAngle(Vector2 entry)
    {
        return (Mathf.Deg2Rad * ((GetMapDegreesPerRow() * (-entry.y + .5f)) - pitchOffset));
    }

    private void OnDrawGizmosSelected()
    {
        //It breaks if we don't do this on each onDrawGizmos call
        InitializeParams();
        
        DrawGridspaceNodes();
    }


    private void DrawGridspaceNodes()
    {
        //First Draw a few radii to show where the rows should be
        Gizmos.color = new Color(1, 1, 0, .7f);
        for (float i = 0; i < 360; i += 10)
        {
            float modifiedAngle = (i * Mathf.Deg2Rad);
            Vector3 worldpos = new Vector3(0.5f * Mathf.Cos(modifiedAngle), 0f, .5f * Mathf.Sin(modifiedAngle));
            worldpos = base.transform.TransformPoint(worldpos);
            Gizmos.DrawSphere(worldpos, 13.3f);
        }

        float rows = controller.rows;
        float cols = controller.columns;
        Gizmos.color = new Color(1, 1, 1, .7f);
        for (float row = 0; row < rows; row++)
        {
            for (float col = 0; col < cols; col++)
            {
                DrawNodeGizmo(row, col);
            }
        }
    }

    private void DrawWorldspaceNodes()
    {
        //First Draw a few radii to show where the rows should be
        Color c = new Color(1, 0, 1, 2.7f);
        for (float i = 0; i < 360; i += 10)
        {
            float modifiedAngle = (i * Mathf.Deg2Rad);
            Vector3 worldpos = new Vector3(0.5f * Mathf.Cos(modifiedAngle), 0f, .5f * Mathf.Sin(modifiedAngle));
            worldpos = base.transform.TransformPoint(worldpos);
            Gizmos.DrawSphere(worldpos, 13.3f);
        }

        float rows = controller.rows;
        float cols = controller.columns;
        Gizmos.color = new Color(1, 1, 1, .7f);
        for (float row = 0; row < rows; row++)
        {
            for (float col = 0; col < cols; col++)
            {
                DrawWorldNodeGizmo(row, col, c);
            }
        }
    }

    private void DrawNodeGizmo(float r, float c)
    {
        DrawNodeGizmo(r, c, new Color(0, 1, 1, .7f), r == 0 && c == 0);
    }

    private void DrawNodeGizmo(float r, float c, Color col, bool significant = false)
    {
        Gizmos.color = col;
        Vector3 BL = GridspaceToMapspace(new Vector2(c - .5f, r - .5f));
        Vector3 BR = GridspaceToMapspace(new Vector2(c + .5f, r - .5f));
        Vector3 TL = GridspaceToMapspace(new Vector2(c - .5f, r + .5f));
        Vector3 TR = GridspaceToMapspace(new Vector2(c + .5f, r + .5f));


        Gizmos.DrawLine(BL, BR);
        Gizmos.DrawLine(BR, TR);
        Gizmos.DrawLine(TR, TL);
        Gizmos.DrawLine(TL, BL);
        if (significant)
        {
            Gizmos.DrawLine(BL, TR);
            Gizmos.DrawLine(TL, BR);
        }
    }

    private void DrawWorldNodeGizmo(float r, float c, Color col, bool significant = false)
    {
        Gizmos.color = col;
        Vector3 BL = GridspaceToMapspace(MapspaceToGridspace(GridspaceToMapspace(new Vector2(c - .5f, r - .5f))));
        Vector3 BR = GridspaceToMapspace(MapspaceToGridspace(GridspaceToMapspace(new Vector2(c + .5f, r - .5f))));
        Vector3 TL = GridspaceToMapspace(MapspaceToGridspace(GridspaceToMapspace(new Vector2(c - .5f, r + .5f))));
        Vector3 TR = GridspaceToMapspace(MapspaceToGridspace(GridspaceToMapspace(new Vector2(c + .5f, r + .5f))));

        Gizmos.DrawLine(BL, BR);
        Gizmos.DrawLine(BR, TR);
        Gizmos.DrawLine(TR, TL);
        Gizmos.DrawLine(TL, BL);
        if (significant)
        {
            Gizmos.DrawLine(BL, TR);
            Gizmos.DrawLine(TL, BR);
        }
    }
}
