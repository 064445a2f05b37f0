/*
 * Marks a rope node and describes how it is held: free, locked, released by pulling or by
 * sediment, or tied to a physics object. OnValidate renames the object to show the chosen mode and
 * flags missing references in the name.
 */
using System;
using Brivatia;
using Obi;
using UnityEngine;

namespace brivatia
{
	[AddComponentMenu("brivatia/Obi/JSObiNodeDetails")]
    public class JSObiNodeDetails : MonoBehaviour
    {
        [Header("If you want to enable/disable with script you should assign a unique named reference to identify this attachment")]
        public NamedReference assignNamedReference;

        public eType nodeType = eType.NodeIsLockedInPlace;
        public enum eType
        {
	        NodeIsFreeToMove,
	        NodeIsLockedInPlace,
            LockedInPlacePullsFree,
            LockedInPlaceBySediment,
            LockedInPlaceBySedimentThenPullsFree,
            LockedToPhysicsObject
		}

        [Header("Optional JSObiAttachPoint to be attached to - only needed if the attachment can move around")]
        public UnityEngine.Object attachToObject;

        public float pullPeriod = 0;

        [Header("Optional - is there any sediment locking this in place - and if so how much keeps this in place?")]
        public SedimentChunkQueryVolume queryVolume;
        public float sedimentReleaseThreshold = 0; // how much sediment around volume indicates its not locked in place and should be free?

        public SceneCommunicatorTransmitter pullingFeedbackTransmitter;
        public Vector2 pullingFeedbackRange = new Vector2(0, 1); // sent as the attachment nears its maximum extension

        [AddButton(AddTo.Self)]
        public SceneCommunicatorTransmitter stretchFeedbackTransmitter;

        /// <summary>
        /// True for every type except NodeIsFreeToMove. RequiresBreakableAttachPoint also excludes
        /// LockedToPhysicsObject.
        /// </summary>
        public bool IsLockedInPlace
        {
            get { return nodeType != eType.NodeIsFreeToMove; }
        }

        public bool RequiresBreakableAttachPoint
        {
            get { return nodeType != eType.NodeIsFreeToMove && nodeType != eType.LockedToPhysicsObject;  }
        }

        /// <summary>
        /// Examples: LockedInPlaceBySedimentThenPullsFree with a query volume becomes
        /// "node_locked_sediment_pullfree", and without one
        /// "node_locked_sediment_!NEEDS_QUERY_VOLUME!_pullfree". LockedToPhysicsObject with an
        /// object named Crate becomes "node_Crate", and the node moves onto it only when that
        /// object is a GameObject.
        /// </summary>
        void OnValidate()
        {
            if (UnityUtils.CanValidateObjectNow(gameObject))
            {
                var desiredName = IsLockedInPlace ? "node_locked" : "node";
                if (nodeType == eType.LockedInPlaceBySediment || nodeType == eType.LockedInPlaceBySedimentThenPullsFree)
                {
                    desiredName += "_sediment";
                    if (queryVolume == null)
                        desiredName += "_!NEEDS_QUERY_VOLUME!";
                }
                if (nodeType == eType.LockedToPhysicsObject)
                {
                    if (attachToObject == null)
                        desiredName += "_!NEEDS_PHYSICS_OBJECT!";
                    else
                    {
                        desiredName = "node_" + attachToObject.name;

                        var go = attachToObject as GameObject;
                        if (go)
                        {
                            transform.position = go.transform.position;
                        }

                    }
                }
                if (nodeType == eType.LockedInPlacePullsFree || nodeType == eType.LockedInPlaceBySedimentThenPullsFree)
                    desiredName += "_pullfree";
                // The name is assigned only when it differs, so validating an unchanged node makes
                // no change.
                if (name != desiredName)
                    name = desiredName;
            }
        }
    }

}
