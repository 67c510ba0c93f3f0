/*
 * MonoBehaviour holding three clip names, a logic number, radii and sound settings, with Range
 * attributes limiting the inspector sliders.
 */
using System;
using UnityEngine;

public class AudioDesc : MonoBehaviour
{
    public string audio0;

    public string audio1;

    public string audio2;

    public int logic;

    public float radius0 = 4f;

    public float radius1 = 10f;

    [Range(0f, 3f)]
    public float falloff = 1f;

    [Range(0f, 1f)]
    public float volume = 0.5f;

    [Range(0f, 3f)]
    public float pitch = 1f;

    [Range(0f, 1f)]
    public float doppler = 0.2f;
}
