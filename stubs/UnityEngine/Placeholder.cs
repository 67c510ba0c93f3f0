// Stand-in for the Unity engine: placeholder.
namespace UnityEngine { }
