/*
 * Blocks the player's MoveAround action while this component is active, or, when optionalZone is
 * set, only while the player is inside that zone. The stopped flag makes SetRestriction run only
 * when the state changes, and disabling the component gives movement back if it was blocked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[ExtendedMonoBehaviourSearchAttribute.AScriptShouldLiveHere( "JohnW" )]
public class StopPlayerMovementWhileActive : MonoBehaviour
{
	public ZoneBase optionalZone;
	bool stopped;

    void Update()
    {
		if (AppManagerSomerville.IsGameAndMainPlayerReady == false) return;

        if (optionalZone)
		{
			if (optionalZone.IsInside(AppManagerSomerville.Helper_PlayerEntity.WorldPosition))
			{
				if (stopped == false)
				{
					SetRestriction(true);
				}
			}
			else
			{
				if (stopped == true)
				{
					SetRestriction(false);
				}				
			}
		}
		else
		{
			if (stopped == false)
			{
				SetRestriction(true);
			}				
		}
    }

	private void OnDisable()
	{
		if (AppManagerSomerville.IsGameAndMainPlayerReady == false) return;
		if (stopped)
		{
			SetRestriction(false);
		}
	}

	private void SetRestriction(bool stop)
	{
		AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.MoveAround, !stop);
		stopped = stop;
	}
}
