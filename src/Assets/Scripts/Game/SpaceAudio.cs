/*
 * Defines Init, Free, Update and LateUpdate hooks, none of which does any work.
 */
using UnityEngine;

public class SpaceAudio : MonoBehaviour
{
    public void Init()
    {
    }

    public void Free()
    {
    }

    private void Update()
    {
    }

    private void LateUpdate()
    {
    }

}
