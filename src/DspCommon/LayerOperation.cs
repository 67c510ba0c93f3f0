/*
 * Sets a GameObject's layer and, when recursive, the layers of every descendant depth-first,
 * including inactive children.
 */
using UnityEngine;

public static class LayerOperation
{
    public static void SetLayer(this GameObject obj, int layer, bool recursive = false)
    {
        obj.layer = layer;
        if (recursive)
        {
            int childNum = obj.transform.childCount;
            for (int i = 0; i < childNum; i++)
            {
                Transform child = obj.transform.GetChild(i);
                child.gameObject.SetLayer(layer, true);
            }
        }
    }
}
