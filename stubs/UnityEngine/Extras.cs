// Stand-in for the Unity engine: post-processing profile and behaviour, image effects and the profiler.
namespace UnityEngine.PostProcessing
{
	public abstract class PostProcessingModel
	{
		public bool enabled;
	}

	public abstract class PostProcessingModel<T> : PostProcessingModel where T : struct
	{
		public T settings;
	}

	public sealed class AntialiasingModel : PostProcessingModel<AntialiasingModel.Settings>
	{
		public struct Settings
		{
		}
	}

	public sealed class AmbientOcclusionModel : PostProcessingModel<AmbientOcclusionModel.Settings>
	{
		public struct Settings
		{
			public float intensity;
		}
	}

	public sealed class DepthOfFieldModel : PostProcessingModel<DepthOfFieldModel.Settings>
	{
		public struct Settings
		{
			public float focusDistance;

			public float aperture;

			public float focalLength;
		}
	}

	public sealed class ChromaticAberrationModel : PostProcessingModel<ChromaticAberrationModel.Settings>
	{
		public struct Settings
		{
			public float intensity;
		}
	}

	public sealed class VignetteModel : PostProcessingModel<VignetteModel.Settings>
	{
		public struct Settings
		{
			public float intensity;
		}
	}

	public sealed class BloomModel : PostProcessingModel<BloomModel.Settings>
	{
		public struct BloomSettings
		{
			public float intensity;

			public float threshold;
		}

		public struct Settings
		{
			public BloomSettings bloom;
		}
	}

	public sealed class UserLutModel : PostProcessingModel<UserLutModel.Settings>
	{
		public struct Settings
		{
			public Texture lut;

			public float contribution;
		}
	}

	public class PostProcessingProfile : ScriptableObject
	{
		public AntialiasingModel antialiasing = new AntialiasingModel();

		public AmbientOcclusionModel ambientOcclusion = new AmbientOcclusionModel();

		public DepthOfFieldModel depthOfField = new DepthOfFieldModel();

		public ChromaticAberrationModel chromaticAberration = new ChromaticAberrationModel();

		public VignetteModel vignette = new VignetteModel();

		public BloomModel bloom = new BloomModel();

		public UserLutModel userLut = new UserLutModel();
	}

	public class PostProcessingBehaviour : MonoBehaviour
	{
		/// <summary>
		/// The profile is only stored here; in the post-processing stack the behaviour applies the
		/// profile's enabled effects to the camera image.
		/// </summary>
		public PostProcessingProfile profile;
	}
}

namespace UnityStandardAssets.ImageEffects
{
	using UnityEngine;

	public class SunShafts : MonoBehaviour
	{
		public Transform sunTransform;

		public Color sunColor = Color.white;

		public float sunShaftIntensity = 1.15f;
	}
}

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		/// <summary>
		/// BeginSample and EndSample do nothing here; Unity records the code between them as a
		/// named sample in the Profiler.
		/// </summary>
		public static void BeginSample(string name)
		{
		}

		public static void EndSample()
		{
		}
	}
}

