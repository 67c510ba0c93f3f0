/*
 * Lazily creates one root transform named "Game Gizmos" at the origin to parent every pooled
 * gizmo, and destroys its children while keeping the root.
 */
using UnityEngine;

public static class GameGizmo
{
    static Transform _gizmoGroup;
    public static Transform gizmoGroup
    {
        get
        {
            if (_gizmoGroup == null)
            {
                GameObject obj = new GameObject("Game Gizmos");
                obj.transform.position = Vector3.zero;
                obj.transform.rotation = Quaternion.identity;
                _gizmoGroup = obj.transform;
            }
            return _gizmoGroup;
        }
    }

    public static void ClearGizmos()
    {
        if (_gizmoGroup != null)
        {
            // Destroy is deferred until the frame ends, so enumerating children while destroying
            // them works; pool entries then compare equal to null and their slots get refilled.
            foreach (Transform obj in _gizmoGroup)
            {
                UnityEngine.Object.Destroy(obj.gameObject);
            }
        }
    }
}
