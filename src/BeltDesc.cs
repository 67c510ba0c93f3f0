/*
 * Exposes a belt prototype number and a speed as fields on a Unity component.
 */
using UnityEngine;

public class BeltDesc : MonoBehaviour
{
	public int beltPrototype;

	public int speed;
}
