using System;
using UnityEngine;

public class TranslucentImageSource : MonoBehaviour
{
	/// <summary>
	/// Defaults to opaque white.
	/// </summary>
	public Color colorMask = Color.white;
}
