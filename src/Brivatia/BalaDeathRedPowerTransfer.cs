using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Empty component with no behaviour.
    /// </summary>
    public class BalaDeathRedPowerTransfer : MonoBehaviour
    {   
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }
    }
}
