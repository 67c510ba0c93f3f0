/*
 * A camera poser whose Calculate does nothing, leaving its pose fields unchanged.
 */
using UnityEngine;

public class ShakeFXPoser : CameraPoser
{
	public override void Calculate()
	{
	}
}
