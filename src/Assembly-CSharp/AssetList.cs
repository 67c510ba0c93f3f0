/*
 * An empty MonoBehaviour with no fields or methods of its own.
 */
using System;
using UnityEngine;

public class AssetList : MonoBehaviour
{
}
