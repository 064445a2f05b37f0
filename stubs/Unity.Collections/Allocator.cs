// Stands in for the Unity engine (Unity.Collections.Allocator, NativeArrayOptions): the kinds of native memory.
// The stand-in containers live in managed memory, so the allocator only names the lifetime asked for.
namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1
    }
}
