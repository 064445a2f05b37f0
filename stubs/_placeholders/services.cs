// Temporary placeholders of types owned by other parts; removed at merge.
namespace UnityEngine
{
    // core: UnityEngine.AsyncOperation (Resources.UnloadUnusedAssets returns one, already done).
    public class AsyncOperation
    {
    }
}
