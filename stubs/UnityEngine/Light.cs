// Stand-in for the Unity engine: lights and lens flares, holding their settings.
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public Color color = Color.white;

		public float intensity = 1f;

		public float range = 10f;

		public float shadowBias = 0.05f;
	}

	public sealed class Flare : Object
	{
	}

	public sealed class LensFlare : Behaviour
	{
		public Flare flare;

		public float brightness = 1f;

		public Color color = Color.white;
	}

	public sealed class FlareLayer : Behaviour
	{
	}
}
