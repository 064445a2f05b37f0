// Stands in for the Addressables resource manager (UnityEngine.ResourceManagement.AsyncOperations
// .AsyncOperationHandle<TObject>), as the Localization package hands it back: whether the operation is done.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        private readonly bool m_IsDone;

        internal AsyncOperationHandle(bool isDone)
        {
            m_IsDone = isDone;
        }

        public bool IsDone
        {
            get { return m_IsDone; }
        }
    }
}
