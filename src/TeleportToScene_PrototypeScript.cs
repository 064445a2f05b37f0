using ExtendedMonoBehaviourSearchAttribute;
using UnityEngine;
using UnityEngine.SceneManagement;

[AScriptShouldLiveHere( "JohnW" )]
public class TeleportToScene_PrototypeScript : MonoBehaviour
{
	public StreamableScene sceneToTeleportTo = default;
	public Transform spawnPoint = default;
	public bool isZone = true;

	ZoneBase zone;
	Transform player;
	bool playerIsInitialized = false;

	bool hasTeleported = false;

	// Start is called before the first frame update
	void Start()
	{
		zone = GetComponent<ZoneBase>();
	}

	// Update is called once per frame
	void Update()
	{
		if (!playerIsInitialized)
		{
			// Waits until a player entity exists before the zone check runs.
			if (AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity() == null) { return; }
			player = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
			playerIsInitialized = true;
		}

		Teleport();
	}

	// Can't use OnTrigger functions with scene management for some reason so have a manual function
	// instead and call it within Update
	public void Teleport()
	{
		// Teleports once only, and only after the target scene is loaded and the player is inside
		// this object's zone.
		if (!hasTeleported
			&& SceneManager.GetSceneByName(sceneToTeleportTo.sceneAsset.name).isLoaded
			&& zone.IsInside( player.position ))
		{
			player.position = spawnPoint.position;
			hasTeleported = true;
		}
	}
}
