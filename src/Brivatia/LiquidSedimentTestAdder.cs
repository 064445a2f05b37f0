using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Adds fill to puddle node 0 at rateToAdd per second.
    /// </summary>
    public class LiquidSedimentTestAdder : MonoBehaviour
   {
      public SedimentPuddle puddleToAddTo;
      public float rateToAdd = 1.0f;
      // Start is called before the first frame update
      void Start()
      {
    
      }

      // Update is called once per frame
      void Update()
      {
         if (puddleToAddTo)
         {
            puddleToAddTo.AddFillToNode(0, rateToAdd * Time.deltaTime);
         }
      }
   }
}
