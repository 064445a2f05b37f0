using UnityEngine;
using UnityEngine.VFX;

namespace brivatia
{
  /// <summary>
  /// Sets a named Vector3 on the effect to the position of a resolved transform each frame.
  /// </summary>
  public class VFXGraph_FindObjByName_Test : MonoBehaviour
  {
      /// <summary>
      /// The exposed VFX property name that receives the position.
      /// </summary>
      public string vectorToSet; //This could potentially be an enum or something like that
      public VisualEffect VFX;
      public Object namedReference;

      private Transform targetTransform;

      // Start is called before the first frame update
      void Start()
      {

      }

    // Update is called once per frame
    void Update()
    {
       if (targetTransform)
       {
          VFX.SetVector3(vectorToSet, targetTransform.position);
       }
       else
       {
            // Keeps trying each frame until the reference resolves.
            SetupCharacter();

       }

       
    }

    void SetupCharacter()
    {
            if (namedReference != null)
            {
               // Resolution waits until the game and main player are ready.
               if(AppManagerSomerville.IsGameAndMainPlayerReady)
               {
                    targetTransform = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(namedReference);
               }
            }

            
    }

    }
}
