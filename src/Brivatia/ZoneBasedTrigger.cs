using System.Collections.Generic;
using UnityEngine;

using BrivaTiaComponentExtensions;
using UXMLUtils;

namespace brivatia
{
	public class ZoneBasedTrigger : MonoBehaviour
	{
        /// <summary>
        /// The Enter actions are one-shot. The component disables itself the first frame the player
        /// is inside.
        /// </summary>
        public eAction action = eAction.OnlyActiveWhenPlayerInside;
		public Object target;
		public bool toggleRenderersOnly;
		public List<Object> zones;

        public enum eAction
        {
            None,
            OnlyActiveWhenPlayerInside,
            ActivateWhenPlayerEnters,
            DeactivateWhenPlayerEnters
        }

        void OnValidate()
        {
			if (string.IsNullOrEmpty(name) || name.Equals("GameObject"))
			{
				name = "ZoneBasedTrigger";
			}
        }

        void Start()
        {        
            InitializeZones();
        }

        void Update()
        {
            UpdateCheckForTarget();
        }

		protected virtual void InitializeZones()
		{
            if (zones != null)
            {
                if (zones.Count == 0)
                {
                    // With an empty list, this object itself is used as the zone. A null list is
                    // left as it is.
                    zones.Add(gameObject);
                }
            }
		}

		protected virtual void UpdateCheckForTarget()
		{		
			if (!AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				return;
			}
            // The resolved zones are rebuilt whenever their count differs from the list.
            // References that fail to resolve keep the counts different, so the rebuild happens
            // every frame.
            if (zonesInstances.Count != zones.Count)
            {
                UpdateZones();
            }


            bool isInside = false;
			Vector3 playerPosition = AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position;


			foreach (ZoneBase zone in zonesInstances)
			{
				if(zone)
                if (zone.IsInside(playerPosition))
                {
					isInside = true;
					break;
                }
            }


            // The one-shot actions wait for entry and do nothing while the player is outside.
            if (!isInside)
            {
				if(action == eAction.ActivateWhenPlayerEnters || action == eAction.DeactivateWhenPlayerEnters)
				{ 
					//then this is useless to use
					return;			
                }
            }

			if (action == eAction.None)
			{
				return;
			}

			//ok - do action
			Transform targetTransform = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLink<Transform>(target);

			bool go = isInside;
			if (action == eAction.DeactivateWhenPlayerEnters)
			{
				go = !go;
			}

			if (targetTransform)
			{ 
				if (toggleRenderersOnly)
				{
					// Only renderers are toggled, so scripts on the target keep running.
					Renderer[] renderers = targetTransform.GetComponentsInChildren<Renderer>();

					foreach (Renderer item in renderers)
					{
						if (item.enabled != go)
						{
							item.enabled = go;
						}
					}
				}
				else if (targetTransform.gameObject.activeSelf != go)
				{
					//in editor both go to true during awake 4how can we see which was set first?
					//so we need to comment things off
					HelperEditorSettings.UpdateObjectComments_ObjectEnabled(gameObject, targetTransform.gameObject, go);

					targetTransform.gameObject.SetActive(go);
				}
			}


			if(action == eAction.ActivateWhenPlayerEnters || action == eAction.DeactivateWhenPlayerEnters)
			{ 
				//then we can disable this component - the job has been completed
				OnTargetEnteredZone();
                enabled = false;
			}

		}

		protected virtual void OnTargetEnteredZone()
		{
			//this might never be used but maybe in some advanced case that has some interest
		}

		protected virtual void OnTargetExitedZone()
		{
			//this might never be used but maybe in some advanced case that has some interest

		}

        protected List<ZoneBase> zonesInstances = new List<ZoneBase>();

		protected virtual void UpdateZones()
		{
			zonesInstances.Clear();
			foreach (Object item in zones)
			{
				ZoneBase zone = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLink<ZoneBase>(item);
				if (zone)
				{
					zonesInstances.Add(zone);
				}
			}
		}
	}
}
