/*
 * Renders the camera once into the local planet's heightmap cubemap when render is set, then
 * clears it.
 */
using UnityEngine;

public class TestRenderCubemap : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		if (this.render && this.cam != null)
		{
			this.render = false;
			this.cam.RenderToCubemap(GameMain.localPlanet.heightmap, 63);
		}
	}

	public Camera cam;

	public bool render;
}
