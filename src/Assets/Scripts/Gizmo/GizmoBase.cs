/*
 * Base component for gizmos: records which object a gizmo relates to, toggles its GameObject to
 * open and close it, and can play a named sound on its transform.
 */
using UnityEngine;

public class GizmoBase : MonoBehaviour
{
    public object relateObject;
    public int relateId;
    public int relateIndex;
    public EObjectType relateType;

    public bool active
    {
        get { return gameObject.activeInHierarchy && enabled; }
    }

    public virtual void Open()
    {
        gameObject.SetActive(true);
    }

    public virtual void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Marks the gizmo as unrelated: id 0, index -1, type Entity.
    /// </summary>
    public virtual void Reset()
    {
        relateObject = null;
        relateId = 0;
        relateIndex = -1;
        relateType = EObjectType.Entity;
    }

    public VFAudio PlayAudio(string _audioName)
    {
        if (!string.IsNullOrEmpty(_audioName))
        {
            VFAudio vfaudio = VFAudio.Create(_audioName, gameObject.transform, Vector3.zero, false);
            vfaudio.Play();
            return vfaudio;
        }
        return null;
    }
}
