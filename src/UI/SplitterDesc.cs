/*
 * Declares an empty Unity component that adds no fields or behaviour.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

public class SplitterDesc : MonoBehaviour
{
   
}
