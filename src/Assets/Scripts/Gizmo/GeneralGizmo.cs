/*
 * Pools GeneralGizmo instances per gizmo id, reusing inactive ones before instantiating the prefab
 * at that index under the shared gizmo root. Closing a gizmo deactivates it, and OnDisable resets
 * its related-object fields, so a closed gizmo is ready to be handed out again.
 */
using System.Collections.Generic;
using UnityEngine;

public class GeneralGizmo : GizmoBase
{
    /// <summary>
    /// Keyed by prefab index; list slots become null when ClearGizmos destroys an instance, and
    /// Create fills such slots before appending.
    /// </summary>
    private static Dictionary<int, List<GeneralGizmo>> pool;

    public static GeneralGizmo Create(int gizmoId, Vector3 position, Quaternion rotation)
    {
        if (pool == null)
        {
            pool = new Dictionary<int, List<GeneralGizmo>>();
        }
        if (!pool.ContainsKey(gizmoId))
        {
            pool.Add(gizmoId, new List<GeneralGizmo>());
        }
        List<GeneralGizmo> gizmoList = pool[gizmoId];
        for (int i = 0; i < gizmoList.Count; i++)
        {
            // A reused gizmo is returned still inactive, so the caller must Open it; a new
            // instance keeps the active state of its prefab.
            if (gizmoList[i] != null && !gizmoList[i].gameObject.activeSelf)
            {
                gizmoList[i].Reset();
                gizmoList[i].transform.position = position;
                gizmoList[i].transform.rotation = rotation;
                return gizmoList[i];
            }
        }
        GeneralGizmo gizmo = Instantiate(Configs.builtin.generalGizmoPrefabs[gizmoId], GameGizmo.gizmoGroup);
        gizmo.Reset();
        gizmo.transform.position = position;
        gizmo.transform.rotation = rotation;
        for (int i = 0; i < gizmoList.Count; i++)
        {
            if (gizmoList[i] == null)
            {
                gizmoList[i] = gizmo;
                return gizmo;
            }
        }
        gizmoList.Add(gizmo);
        return gizmo;
    }

    /// <summary>
    /// Deactivates every live gizmo of this id, and each one's OnDisable then clears its fields.
    /// </summary>
    public static void CloseAll(int gizmoId)
    {
        if (pool != null && pool.ContainsKey(gizmoId))
        {
            List<GeneralGizmo> gizmoList = pool[gizmoId];
            for (int i = 0; i < gizmoList.Count; i++)
            {
                if (gizmoList[i] != null)
                {
                    gizmoList[i].Close();
                }
            }
        }
    }

    public override void Open()
    {
        gameObject.SetActive(true);
    }

    public override void Close()
    {
        gameObject.SetActive(false);
    }

    public override void Reset()
    {
        base.Reset();
    }

    void OnDisable()
    {
        Reset();
    }
}
