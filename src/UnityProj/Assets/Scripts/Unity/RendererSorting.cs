/*
 * Pushes the sorting layer, sorting order and material render queue chosen in the inspector onto
 * the Renderer on the same object, in edit mode as well as play mode. Start and every Update call
 * Refresh. Refresh writes a setting only when it differs from the value last applied, which it
 * tracks in the prev fields.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RendererSorting : MonoBehaviour
{
    private Renderer r;

    public enum LayerNames
    {
        Default,
        Background,
        Environment,
        Transparent,
        Overlay,
    }

    public LayerNames sortingLayer;

    public int sortingOrder;

    [Tooltip("Background is 1000, Geometry is 2000, AlphaTest is 2450, Transparent is 3000 and Overlay is 4000")]
    public int renderQueue;

    /// <summary>
    /// These start at Default, 0 and 0, so a setting left at that value is never written and the
    /// renderer keeps the one it already has.
    /// </summary>
    private LayerNames prevSortingLayer;
    private int prevSortingOrder;
    private int prevRenderQueue;

    public bool oneShot;

    void Start()
    {
        Refresh();
    }

    void Update()
    {
        Refresh();
    }

    void Refresh()
    {
        if (r == null)
        {
            r = GetComponent<Renderer>();
        }

        if (r == null)
        {
            return;
        }

        if (prevSortingLayer != sortingLayer)
        {
            prevSortingLayer = sortingLayer;
            switch (sortingLayer)
            {
                case LayerNames.Background:
                    r.sortingLayerName = "Background";
                    break;
                case LayerNames.Environment:
                    r.sortingLayerName = "Environment";
                    break;
                case LayerNames.Default:
                    r.sortingLayerName = "Default";
                    break;
                case LayerNames.Transparent:
                    r.sortingLayerName = "Transparent";
                    break;
                case LayerNames.Overlay:
                    r.sortingLayerName = "Overlay";
                    break;
                default:
                    r.sortingLayerName = "Default";
                    break;
            }
        }

        if (prevSortingOrder != sortingOrder)
        {
            prevSortingOrder = sortingOrder;
            r.sortingOrder = sortingOrder;
        }

        if (prevRenderQueue != renderQueue)
        {
            prevRenderQueue = renderQueue;
            // In play mode, material yields a per-renderer copy. In edit mode the shared material
            // asset itself is changed.
            if (Application.isPlaying)
            {
                r.material.renderQueue = renderQueue;
            }
            else
            {
                r.sharedMaterial.renderQueue = renderQueue;
            }
        }

        // With oneShot set, the component removes itself after its first Refresh in play mode; in
        // edit mode it keeps running.
        if (oneShot && Application.isPlaying)
        {
            Destroy(this);
        }
    }
}
