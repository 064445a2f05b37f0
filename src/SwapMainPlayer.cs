/*
 * Each time it is enabled, destroys the old player entity if its tag resolves to one, then records
 * the new tag as the main player's asset id.
 */
using ExtendedMonoBehaviourSearchAttribute;
using UnityEngine;

[AScriptShouldLiveHere( "JohnW" )]
public class SwapMainPlayer : MonoBehaviour
{
	[SerializeField]
	AssetTagID oldPlayer = default;
	[SerializeField]
	AssetTagID newPlayer = default;	

	private void OnEnable()
	{
		EntityBase johnEntity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>( oldPlayer, false);		

		if (johnEntity)
		{
            SomervilleUtils.EnsureLegalDestroy(johnEntity.gameObject);
		}

        AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.mainPlayersAssetID = newPlayer;
    }
}
