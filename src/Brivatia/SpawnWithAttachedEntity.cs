/*
 * Waits until the game and main player are ready and the referenced entity resolves, then fires
 * that entity's attach event with triggers switched off, and either destroys itself or marks
 * itself done. OnEnable clears the done flag, so re-enabling the component repeats the attach.
 */
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Connect an unlaunched object (like a ball) to an item (like a ball launcher)
    /// </summary>
    [AddComponentMenu("brivatia/Spawning/Spawn With Attached Entity")]
    public class SpawnWithAttachedEntity : MonoBehaviour
    {
        [SerializeField]
        bool destroyWhenDone = true;

        public GameObject entityToAttach;

        bool done = false;

        private void Update()
        {
            if (done == false && AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                // If this finds no entity, nothing is marked done and the check runs again on the
                // next frame.
                var e = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLink<EntityBase>(entityToAttach);

                if (e)
                {
                    var att = e.GetEntityComponent<EntityComponentAttachEntity>();

                    if (att)
                    {
                        att.allowTriggers = false;
                        att.OnAttachEventFired();
                        // allowTriggers is set back to true here, whatever value it held before
                        // the attach.
                        att.allowTriggers = true;
                    }

                    if (destroyWhenDone)
                    {
                        SomervilleUtils.EnsureLegalDestroy(this);
                    }
                    else
                    {
                        done = true;
                    }
                }
            }
        }

        private void OnEnable()
        {
            done = false;
        }

    }
}
