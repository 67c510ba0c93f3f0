/*
 * Shows a short-lived target marker: three arrows sweep their local yaw from -70 to 180 degrees at
 * speed degrees per second while fading out. The object deactivates itself after 1.2 seconds so
 * the pool can hand it out again.
 */
using System.Collections.Generic;
using UnityEngine;

public class RTSTargetGizmo : MonoBehaviour
{
    private static List<RTSTargetGizmo> pool;

    public Transform arrowTrans1;
    public Transform arrowTrans2;
    public Transform arrowTrans3;

    public Renderer arrowRenderer1;
    public Renderer arrowRenderer2;
    public Renderer arrowRenderer3;

    public Color color;
    public float speed;
    private float time;

    public static RTSTargetGizmo Create(Vector3 position)
    {
        if (pool == null)
        {
            pool = new List<RTSTargetGizmo>(20);
        }
        for (int i = 0; i < pool.Count; i++)
        {
            // Unlike the other gizmo pools, this one activates a reused instance here, and
            // OnEnable restarts its animation; its up axis is aligned with the direction from the
            // origin.
            if (pool[i] != null && !pool[i].gameObject.activeSelf)
            {
                pool[i].transform.position = position;
                pool[i].transform.up = position.normalized;
                pool[i].gameObject.SetActive(true);
                return pool[i];
            }
        }
        RTSTargetGizmo obj = Instantiate(Configs.builtin.rtsTargetGizmoPrefab, GameGizmo.gizmoGroup);
        obj.transform.position = position;
        obj.transform.up = position.normalized;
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

    private void OnEnable()
    {
        time = 0f;
    }

    void Update()
    {
        // Alpha stays at 1 up to 80 degrees and falls to 0 at 180; for example, speed 200 at time
        // 1.0 gives 130 degrees and alpha 0.5.
        Vector3 localEulerAngles = new Vector3(0f, Mathf.Clamp(-70f + time * speed, -70f, 180f), 0f);
        arrowTrans1.transform.localEulerAngles = localEulerAngles;
        arrowTrans2.transform.localEulerAngles = localEulerAngles;
        arrowTrans3.transform.localEulerAngles = localEulerAngles;
        Color c = color;
        c.a = Mathf.Clamp01((180f - localEulerAngles.y) / 100f);
        // Renderer.material creates a per-renderer material copy, so the tint does not affect
        // other markers.
        arrowRenderer1.material.SetColor("_TintColor", c);
        arrowRenderer2.material.SetColor("_TintColor", c);
        arrowRenderer3.material.SetColor("_TintColor", c);
        time += Time.deltaTime;
        if (time > 1.2f)
        {
            gameObject.SetActive(false);
        }
    }
}
