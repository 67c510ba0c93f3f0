/*
 * Keeps one root object at the world origin for game audio objects, created on first access, and
 * can destroy every child under it while keeping the root.
 */
using System;
using UnityEngine;

public static class GameAudio
{
    private static Transform _audioBox;
    public static Transform audioBox
    {
        get {
            if(_audioBox == null)
            {
                GameObject go = new GameObject("Game Audio");
                go.transform.position = Vector3.zero;
                go.transform.rotation = Quaternion.identity;
                _audioBox = go.transform;
            }
            return _audioBox;
        }
    }

    /// <summary>
    /// Does nothing if the root was never created; Destroy removes the children at the end of the
    /// frame.
    /// </summary>
    public static void ClearAudio()
    {
        if(_audioBox != null)
        {
            foreach(Transform trans in _audioBox)
            {
                UnityEngine.Object.Destroy(trans.gameObject);
            }
        }
    }

}
