/*
 * Draws a pooled line between two points with a LineRenderer, optionally bent along an arc about
 * the origin. Create hands out an inactive pooled instance or a new one. Start clones the material
 * per instance and builds the geometry, OnEnable rebuilds it when an instance is reused, and
 * OnDisable resets every setting. With autoRefresh, Update pushes material values each frame and
 * rebuilds the points only after an endpoint moves.
 */
using System.Collections.Generic;
using UnityEngine;

public class LineGizmo : GizmoBase
{
    /// <summary>
    /// Slots become null when ClearGizmos destroys an instance; Create fills those before
    /// appending.
    /// </summary>
    private static List<LineGizmo> pool;

    public LineRenderer lineRenderer;
    private Material lineMaterial;
    public bool autoRefresh;

    public int textureIndex;
    public Color color = Color.white;
    public float multiplier = 1f;
    public float alphaMultiplier = 1f;
    public float width = 0.5f;
    public bool spherical = true;
    public bool tiling = true;
    public Vector3 startPoint;
    public Vector3 endPoint;
    private Vector3 startPointApp;
    private Vector3 endPointApp;

    public static LineGizmo Create(int texId, Vector3 startPos, Vector3 endPos)
    {
        if (pool == null)
        {
            pool = new List<LineGizmo>(20);
        }

        for (int i = 0; i < pool.Count; i++)
        {
            // A reused line gets only its texture and endpoints here, since OnDisable already
            // reset the rest; it stays inactive until the caller opens it, and OnEnable then
            // rebuilds it.
            if (pool[i] != null && !pool[i].gameObject.activeSelf)
            {
                pool[i].transform.position = Vector3.zero;
                pool[i].textureIndex = texId;
                pool[i].startPoint = startPos;
                pool[i].endPoint = endPos;
                return pool[i];
            }
        }

        LineGizmo obj = Instantiate(Configs.builtin.lineGizmoPrefab, GameGizmo.gizmoGroup);
        obj.Reset();
        obj.transform.position = Vector3.zero;
        obj.textureIndex = texId;
        obj.startPoint = startPos;
        obj.endPoint = endPos;

        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i] == null)
            {
                pool[i] = obj;
                return obj;
            }
        }
        pool.Add(obj);
        return obj;
    }

    void Start()
    {
        // A per-instance material copy keeps colour and texture changes from affecting other
        // lines; OnDestroy destroys it.
        lineMaterial = Instantiate(Configs.builtin.lineGizmoMat);

        if (lineRenderer == null)
        {
            lineRenderer = GetComponent<LineRenderer>();
            if (lineRenderer == null)
            {
                lineRenderer = gameObject.AddComponent<LineRenderer>();
            }
        }

        lineRenderer.sharedMaterial = lineMaterial;
        lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        lineRenderer.receiveShadows = false;
        lineRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
        lineRenderer.useWorldSpace = true;

        InitGeometry();
        RefreshGeometry();
        RefreshMaterial();
    }

    /// <summary>
    /// lineMaterial stays null until Start has run, so the first enable leaves setup to Start.
    /// </summary>
    void OnEnable()
    {
        if (lineMaterial != null)
        {
            RefreshGeometry();
            RefreshMaterial();
        }
    }

    void OnDisable()
    {
        Reset();
    }

    public override void Reset()
    {
        base.Reset();

        autoRefresh = false;
        textureIndex = 0;
        color = Color.white;
        multiplier = 1f;
        alphaMultiplier = 1f;
        width = 0.5f;
        spherical = true;
        tiling = true;
        startPoint = Vector3.zero;
        endPoint = Vector3.zero;
    }

    void OnDestroy()
    {
        if (lineMaterial != null)
        {
            GameObject.Destroy(lineMaterial);
            lineMaterial = null;
        }
    }

    /// <summary>
    /// A sqrMagnitude threshold of 0.0001 means an endpoint must move more than 0.01 units before
    /// the points are rebuilt.
    /// </summary>
    void Update()
    {
        if (autoRefresh)
        {
            RefreshMaterial();
            if ((startPoint - startPointApp).sqrMagnitude > 0.0001f || (endPoint - endPointApp).sqrMagnitude > 0.0001f)
            {
                RefreshGeometry();
            }
        }
    }

    /// <summary>
    /// Width and tiling take effect only here, and Start calls this once. In tile mode the texture
    /// repeats once per width of length; for example, width 0.5 gives a scale of 2.
    /// </summary>
    public void InitGeometry()
    {
        lineRenderer.textureMode = (tiling ? LineTextureMode.Tile : LineTextureMode.Stretch);
        lineMaterial.mainTextureScale = (tiling && width > 0f) ? new Vector2(1f / width, 1f) : new Vector2(1f, 1f);
        lineRenderer.startWidth = width;
        lineRenderer.endWidth = width;
    }

    /// <summary>
    /// Spherical lines use about one segment per half degree of the angle seen from the origin; for
    /// example, 10.2° gives ceil(20.4) = 21 segments and 22 points, and a zero angle still gets one
    /// segment. Slerp also blends the length, so the arc moves between the two endpoints' radii.
    /// </summary>
    public void RefreshGeometry()
    {
        if (spherical)
        {
            float angle = Vector3.Angle(startPoint, endPoint);
            int count = Mathf.CeilToInt(angle * 2f);
            if (count < 1)
            {
                count = 1;
            }
            lineRenderer.positionCount = count + 1;
            for (int i = 0; i <= count; i++)
            {
                float t = (float)i / (float)count;
                lineRenderer.SetPosition(i, Vector3.Slerp(startPoint, endPoint, t));
            }
        }
        else
        {
            lineRenderer.positionCount = 2;
            lineRenderer.SetPosition(0, startPoint);
            lineRenderer.SetPosition(1, endPoint);
        }
        // Stores the drawn endpoints for Update's movement check.
        startPointApp = startPoint;
        endPointApp = endPoint;
    }

    /// <summary>
    /// textureIndex must be a valid index into the built-in line textures.
    /// </summary>
    public void RefreshMaterial()
    {
        lineMaterial.mainTexture = Configs.builtin.lineTextures[textureIndex];
        lineMaterial.SetColor("_TintColor", color);
        lineMaterial.SetFloat("_Multiplier", multiplier);
        lineMaterial.SetFloat("_AlphaMultiplier", alphaMultiplier);
    }
}
