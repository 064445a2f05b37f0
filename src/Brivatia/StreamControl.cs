/*
 * Each frame, once the game and main player are ready, checks whether the player's position lies
 * inside a zone. The first time it does, it sends one load or unload request for the configured
 * scene to the stream manager, with an anchor position used for LoadAtAnchorPoint, and then
 * disables itself so the request is sent only once.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace brivatia
{
	public class StreamControl : MonoBehaviour 
	{
		public enum eCommand
		{
			Load,
			Unload,
			LoadAtAnchorPoint
		}

		public eCommand command;
		public StreamableScene scene;

		[Header("Zone object or reference to a zone (Leave blank for zone on this component)")]
		public GameObject zone;
		[Header("Anchor Point (leave blank to use this transform)")]
		public Transform anchorPoint;

		private bool ResolveAndTestZone(GameObject zoneLink, Vector3 position)
		{
			ZoneBase zoneObject = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<ZoneBase>(zoneLink);
			return zoneObject && zoneObject.IsInside(position);
		}

		private void Update()
		{
			if (!AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				return;
			}

			Vector3 playerPosition = AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position;

			// this zone should ideally be null
			if (zone == null)
			{
				// An empty field falls back to this component's own GameObject, which is then
				// handed to the zone resolver like any other link.
				zone = (gameObject);
			}

			if (zone && zone.activeInHierarchy)
			{
				if (ResolveAndTestZone(zone, playerPosition))
				{
					// Only LoadAtAnchorPoint sets the anchor flag, and Unload passes false so the
					// manager marks the scene unwanted.
					bool load = command == eCommand.Load || command == eCommand.LoadAtAnchorPoint;
					bool hasAnchorPoint = command == eCommand.LoadAtAnchorPoint;
					DoLoadStreamRequest(scene, load, hasAnchorPoint, anchorPoint ? anchorPoint.position : transform.position);
					enabled = this.enabled = false;
				}

			}
		}

		private void DoLoadStreamRequest(StreamableScene scene, bool load, bool hasAnchorPoint, Vector3 anchorPoint)
		{
			AppManagerSomerville.singleton.streamManager.RequestLoadMainScene(scene, load, hasAnchorPoint, anchorPoint);
		}
	}
}
