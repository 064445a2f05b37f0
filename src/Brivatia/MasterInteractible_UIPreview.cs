/*
 * This component only shapes the inspector for an interactible, with no runtime behaviour.
 * Settings are grouped into serializable structs under headers for base, trigger and movable
 * properties. Editor attributes add creation buttons and scene handles, and they show or hide
 * fields according to sibling values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;

namespace brivatia
{
    public class MasterInteractible_UIPreview : MonoBehaviour
    {
        [Header("BASE PROPERTIES")]
        [AddButton(AddTo.NewChild)]
        public ZoneBase boundingZone;

        [AddButton(AddTo.NewChild)]
        public IKPoseBase IKPose;

        [Space]
        public ElectricityModule electricity;

        [Space]
        public bool disablePhysicsDuringInteraction = false;


        [Header("TRIGGER PROPERTIES")]
        [Separator]
        public StickMovement stickControl;

        [AddButton(AddTo.Self)]
        public SceneCommunicatorTransmitter sceneCommunicatorTransmitter;

        /// <summary>
        /// Kept to the range 0 to 1.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float startValue;


        [Space]
        public Transform grabTarget;

        [Space]
        public TranslationModule translation;
        [Space]
        public RotationModule rotation;
        [Space]
        public AnimCurveModule animCurve;


        [Space]
        public TriggerOptionsModule additionalOptions;

        [Serializable]
        public struct TriggerOptionsModule
        {
            public float snapValue;
            [Range(0.0f, 1.0f)]
            public float autoOpenThreshold;
            /// <summary>
            /// A min and max pair, each kept between 0 and 1.
            /// </summary>
            [MinMax(0.0f, 1.0f)]
            public Vector2 IKValidInRange;
            public bool disableOnceFullyOpen;
            public bool resetWhenNotInteracting;
        }


        /// <summary>
        /// The start and end points are stored in the object's local space and shown as scene
        /// handles by default.
        /// </summary>
        [Serializable]
        public struct TranslationModule
        {
            public bool enabled;
            [ScenePoint(Space.Self, false, displayByDefault=true)]
            public Vector3 startPosition;
            [ScenePoint(Space.Self, false, displayByDefault = true)]
            public Vector3 endPosition;
            public float speed;
        }

        /// <summary>
        /// The rotation range is stored as a MinMax, with its own speed, separate from translation.
        /// </summary>
        [Serializable]
        public struct RotationModule
        {
            public bool enabled;
            public Vector3 axis;
            public MinMax range;
            public float speed;
        }

        /// <summary>
        /// customCurve is shown only when useCustomCurve is on, and the DOTween easeType only when
        /// it is off, so only one of the two is shown at a time.
        /// </summary>
        [Serializable]
        public struct AnimCurveModule
        {
            [ToggleButton]
            public bool useCustomCurve;
            [ConditionalHide("useCustomCurve")]
            public AnimationCurve customCurve;
            [ConditionalHide("useCustomCurve", Inverse = true)]
            public DG.Tweening.Ease easeType;
        }

        /// <summary>
        /// The fields show as a chain: hasPlug appears only once a conduit is assigned, and the
        /// cable length and cable origin appear only when hasPlug is set.
        /// </summary>
        [Serializable]
        public struct ElectricityModule
        {
            [AddButton(AddTo.Self)]
            public ElectricalConduit electricalConduit;
            [ConditionalHide("electricalConduit", ConditionalHideAttribute.Comparer.IsNotNull)]
            public bool hasPlug;
            [ConditionalHide("hasPlug")]
            public float cableLength;
            [ConditionalHide("hasPlug")]
            public Transform cableOrigin;
        }

        public enum StickMovement
        {
            Analog,
            Automatic,
            AutoPingPong
        }

        [Header("MOVABLE PROPERTIES")]
        [Separator]
        public MovementStyle movementStyle;
        /// <summary>
        /// The default covers the full circle from -180 to 180.
        /// </summary>
        [MinMax(-180f, 180f)]
        public Vector2 approachAngle = new Vector2(-180.0f, 180.0f);
        [Space]
        public bool requiresGrab = true;


        public enum MovementStyle
        {
            Fixed,             // for things that are just moved with scripts.
            SimpleCarry,
            CharacterIsDraggedByItem,
            ItemIsDraggedByCharacter
        }
    }
}
