/*
 * Sizes a grid quad and sets its material's tiling, offset and shader parameters from the grid
 * settings, in edit mode as well as in play mode. Refresh runs on enable and, if updatePerFrame is
 * set, every frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GridQuadGizmo : MonoBehaviour
{
    public bool turn = false;
    public bool updatePerFrame = false;

    private const float aspect = 1.1539569f;
    
    public float edgeLength = 1f;
    public float cellSize = 1f;
    public int area = 3;
    public float extend = 0.3f;
    public float fadeout = 4f;

    public float quadSize = 10f;
    private Vector2 centerOffset = new Vector2(0f, 0.8324f);

    public MeshRenderer quadRenderer;

    public void Refresh()
    {
        if(quadRenderer == null)
            quadRenderer = GetComponent<MeshRenderer>();
        if(quadRenderer == null)
            return;
        Material material = null;
        material = quadRenderer.material;
        if(material == null)
            return;

        // Grid size is the absolute cell length, kept at least 0.001 so the divisions below stay
        // finite.
        float gridSize = Mathf.Abs(edgeLength * cellSize);
        if(gridSize <= 0.001f)
            gridSize = 0.001f;
        material.mainTextureScale = new Vector2(quadSize / gridSize, quadSize / gridSize);
        // Tiling is quadSize / gridSize, and the offset subtracts the fractional part of half of
        // (tiling - 1); e.g. quadSize 10 and grid 1 give tiling 10, 4.5 -> 0.5, so offset (-0.5,
        // 0.3324).
        float texOffset = Mathf.Repeat((quadSize / gridSize - 1) * 0.5f, 1f);
        material.mainTextureOffset = new Vector2(centerOffset.x - texOffset, centerOffset.y - texOffset);
        
        transform.localEulerAngles = new Vector3(90, turn ? 90 : 0, 0);
        // The quad spans three times quadSize, stretched by the aspect constant in x; the same
        // scale is passed to the shader as _QuadSize.
        Vector3 scale = new Vector3(quadSize * 3 * aspect, quadSize * 3);
        transform.localScale = scale;

        // _Area is centered at (0.5, 0.5) with extents (area - 1/3) and extend, both multiplied by
        // the grid size.
        material.SetVector("_Area", new Vector4(0.5f, 0.5f, (area - 0.3333333f) * gridSize, extend * gridSize));
        material.SetVector("_QuadSize", new Vector4(scale.x, scale.y));
        material.SetFloat("_FadeHard", fadeout);
    }

    private void OnEnable()
    {
        Refresh();
    }
    
    private void Update()
    {
        if(updatePerFrame)
            Refresh();
    }

}
