// Stand-in for the Unity engine: enums of rendering, physics and the cursor.
namespace UnityEngine
{
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	public enum ComputeBufferType { Default = 0, Raw = 1, Append = 2, Counter = 4, Constant = 8, Structured = 16, IndirectArguments = 256 }

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, ARGBFloat = 11, Default = 7, RFloat = 14, RHalf = 15 }

	public enum FilterMode { Point, Bilinear, Trilinear }

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGHalf = 17, RGBAFloat = 20 }

	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

	public enum RenderingPath { UsePlayerSettings = -1, VertexLit, Forward, DeferredLighting, DeferredShading }

	public enum CameraClearFlags { Skybox = 1, SolidColor, Depth, Nothing }

	public enum MotionVectorGenerationMode { Camera, Object, ForceNoMotion }

	public enum LineTextureMode { Stretch, Tile }

	public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public enum CursorMode { Auto, ForceSoftware }

	public enum CursorLockMode { None, Locked, Confined }
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

	public enum IndexFormat { UInt16, UInt32 }

	public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume = 2, CustomProvided = 4 }

	public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}
