// Stands in for the Animation Rigging package (UnityEngine.Animations.Rigging.Rig): a rig's weight, kept between 0
// and 1; no rig is evaluated.
namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        float m_Weight = 1f;

        public float weight
        {
            get { return m_Weight; }
            set { m_Weight = Mathf.Clamp01(value); }
        }
    }
}
