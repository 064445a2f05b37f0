/*
 * This component only shapes the inspector for an interactible: its zone, IK pose, conduit,
 * transmitter, receivers, stick mode and option ranges. It has no runtime logic. Editor attributes
 * add creation buttons and hide fields according to the value of stickControl. Those conditions
 * compare the enum's integer position, so the order of StickMovement members decides which fields
 * show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class InteractibleInput_UIPreview : MonoBehaviour
    {
        [AddButton(AddTo.NewChild)]
        public ZoneBase boundingZone;

        /// <summary>
        /// The members hold the values 0 to 3 in the order written, and the ConditionalHide
        /// conditions below depend on those values.
        /// </summary>
        public enum StickMovement
        {
            None,
            AlongAxis,
            CW_Rotation,
            CCW_Rotation
        }

        public StickMovement stickControl;
        [Space]
        [AddButton(AddTo.NewChild)]
        public IKPoseBase IKPose;
        [AddButton(AddTo.Self)]
        public ElectricalConduit electricalConduit;
        [AddButton(AddTo.Self)]
        public SceneCommunicatorTransmitter sceneCommunicatorTransmitter;
        [Space]
        public SceneCommunicatorReceiver[] receivers;
        [Space]
        public TriggerOptionsModule additionalOptions;

        [Serializable]
        public struct TriggerOptionsModule
        {
            /// <summary>
            /// Kept to the range 0 to 1, as are the threshold and the IK range below.
            /// </summary>
            [Range(0.0f, 1.0f)]
            public float startValue;
            public int snapIncrements;
            [Range(0.0f, 1.0f)]
            public float autoOpenThreshold;
            [MinMax(0.0f, 1.0f)]
            public Vector2 IKValidInRange;
            public bool disableOnceFullyOpen;
            public bool resetWhenNotInteracting;
        }


        [MinMax(-180f, 180f)]
        public Vector2 approachAngle = new Vector2(-180.0f, 180.0f);
        [Space]
        public CharacterItemInteractionBase.eUserInputStyle inputStyle = CharacterItemInteractionBase.eUserInputStyle.ChargeOrGrab;
        /// <summary>
        /// The compared value 1 matches AlongAxis in StickMovement.
        /// </summary>
        [ConditionalHide("stickControl", 1)] //stick movement (start line)
        public Vector2 stickAxis = Vector2.up;
        /// <summary>
        /// The StickMovement values above 1 are CW_Rotation and CCW_Rotation.
        /// </summary>
        [ConditionalHide("stickControl", ConditionalHideAttribute.Comparer.GreaterThan, 1)] //stick movement (start line)
        public MinMax rotationRange = new MinMax(-180.0f, 180.0f);
        [Space]
        public float interactionDuration = 1f;
    }
}
