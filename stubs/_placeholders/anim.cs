// Temporary placeholders of types owned by other parts; removed at merge.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction m_Calls;

        public void AddListener(UnityAction call) { m_Calls += call; }
        public void Invoke() { if (m_Calls != null) { m_Calls(); } }
    }
}
