/*
 * Declares only inspector fields, a duration, two colors and a distance, with no methods.
 */
using UnityEngine;

public class DebugMoveTrail : MonoBehaviour {

	public float                    time = 7.0f;
	public Color                    oddColor = Color.red;
	public Color                    evenColor = Color.blue;	
	public float breakDistance = 10f;
}
