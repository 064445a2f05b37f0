using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Makes objectToActivate live under a shared named reference, but only if no other enabler has
    /// already registered that reference. The enabler that does the activation then owns the object
    /// until destroyAfterReloadPoint is passed.
    /// </summary>
    public class SharedObjectEnabler : MonoBehaviour
    {
        [Header("Add a named reference that will be shared among all the enablers")]
        public NamedReference reference;
        [Header("Lifetime control")]
        public GameProgressionReloadPoint destroyAfterReloadPoint;

        [Header("This object will get activated if a reference does not already exist in the world")]
        public GameObject objectToActivate;

        bool objectInUse;

        private void Awake()
        {
            // Without an object to activate there is nothing to share, so the component switches
            // itself off for good.
            if ( !objectToActivate)
            {
                enabled = false;
                return;
            }
            // turn if off 
            objectToActivate.EnsureActive( false );
        }

        public void Update()
        {
            // The named reference lookup and the entity parent both depend on the game being
            // ready, so the Update logic waits until then.
            if ( !AppManagerSomerville.IsGameReady )
            {
                return;
            }

            if ( objectInUse )
            {
                CheckForDestruction();
                return;
            }
            // The inactive check means an object already made active in the scene is never
            // registered here.
            if ( !objectToActivate.activeSelf )
            {
                // is it registered
                if ( NamedReferenceManager.Find( reference ) != null )
                {
                    // then don't need this script anymore
                    enabled = false;
                    return;
                }

                // mark it as in use to stop this part running again
                objectInUse = true;
                // add the named reference
                objectToActivate.SetActive( false );
                NamedReferenceInstance namedRef = objectToActivate.AddComponent<NamedReferenceInstance>();
                if ( namedRef )
                {
                    namedRef.namedReference = reference;
                    // don't need to keep it registered, as we will delete ourselves when we e.g. pass a reload point
                    namedRef.keepRegisteredWhenDisabled = false;
                    objectToActivate.SetActive(true );
                }

                // One ting is this obejct could exist in a child scene, which we would then unload
                // so if this is the case, move it into persistent
                if (moveItemToPersistentScene )
                {
                    Transform parentTransform = AppManagerSomerville.singleton.gameStatus.entityManager.EntityParent;
                    gameObject.transform.SetParent( parentTransform);
                }
            }

        }

        void CheckForDestruction()
        {
            // destruction test - a reload point
            if ( destroyAfterReloadPoint && AppManagerSomerville.singleton.IsPastReloadPoint( destroyAfterReloadPoint ) )
            {
                Destroy( gameObject );
            }
        }

        [Header( "Move this out into the persistent scene so we won't get unloaded when this scene does?" )]
        public bool moveItemToPersistentScene = true;
    }
}
