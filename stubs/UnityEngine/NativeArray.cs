// Stand-in for the Unity engine: the Unity.Collections namespace (only its allocator kinds are needed).
namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
    }
}
