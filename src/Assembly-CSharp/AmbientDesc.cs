/*
 * Data-only component: a LUT texture with its contribution, and three numbered slots of sound id,
 * dust colour and dust strength.
 */
using System;
using UnityEngine;

public class AmbientDesc : MonoBehaviour
{
	public Texture lutTexture;

	public float lutContribution;

	public int biomoSound0;

	public int biomoSound1;

	public int biomoSound2;

	public Color biomoDustColor0;

	public Color biomoDustColor1;

	public Color biomoDustColor2;

	public float biomoDustStrength0;

	public float biomoDustStrength1;

	public float biomoDustStrength2;
}
