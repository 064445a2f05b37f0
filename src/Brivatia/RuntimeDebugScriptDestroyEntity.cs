/*
 * When picked, looks up the entity tagged with assetID and asks the entity manager to destroy it;
 * if the lookup finds nothing, selecting does nothing.
 */
using UnityEngine;

namespace brivatia
{
    public class RuntimeDebugScriptDestroyEntity : RuntimeDebugScriptBase
    {

        [Header("Who to destroy")]
        public AssetTagID assetID;

        public override void OnSelect()
        {
            EntityBase eb = AppManagerSomerville.Helper_FindEntity(assetID);
            if (eb)
            {
                AppManagerSomerville.singleton.gameStatus.entityManager.RequestDestroyEntity(eb);
            }
        }

    }
}
