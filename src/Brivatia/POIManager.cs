using System.Collections.Generic;
using Brivatia;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Movement POIBase class. This class represents a point of interest (POI) in the game world for the player to look at.
    /// </summary>
    public class POIBase : RegisteredObject
    {
        /// <summary>
        /// What types of POI is this.
        /// </summary>
        [System.Flags]
        public enum eCharacter
        {
            /// <summary>
            /// Flags: a POI can affect several characters at once, and 0 means none (see
            /// hasNoCharacter).
            /// </summary>
            Player = 1 << 0,
            Bento = 1 << 1,
            Sarah = 1 << 2,
            Erik = 1 << 3,
            Etna = 1 << 4,
            Bala = 1 << 5,
            John = 1 << 6,
            Kyle = 1 << 7,
            Drone = 1 << 8,
            Stalker = 1 << 9,
            BipedAdult = 1 << 10,
            BipedChild = 1 << 11,
            None = 0
        }

        /// <summary>
        /// What types of POI is this.
        /// </summary>
        [System.Flags]
        public enum ePoiType
        {
            LookAt = 1 << 0,
            AimAt = 1 << 1,

            EmotionEffector = 1 << 2
        }

        public enum eMemoryType
        {
            /// <summary>
            /// The character should have no memory of this POI so will keep looking back.
            /// </summary>
            [Tooltip("The character should have no memory of this POI so will keep looking back.")]
            NoMemory,

            /// <summary>
            /// The character remembers they have seen this POI and so will not look back at it after the first time.
            /// </summary>
            [Tooltip("The character remembers they have seen this POI and so will not look back at it after the first time.")]
            Remember,

            /// <summary>
            /// The character forgets that they have noticed this POI after a specified time,
            /// </summary>
            [Tooltip("The character forgets that they have noticed this POI after a specified time")]
            ForgetAfterTime,

            /// <summary>
            /// The character forgets that they have noticed this POI after leaving the area associated with it.
            /// </summary>
            [Tooltip("The character forgets that they have noticed this POI after leaving the area associated with it")]
            ForgetAfterLeavingArea
        }

        public enum ePriority
        {
            Low,
            Medium,
            High,
            Maximum
        }

        public enum eEmotionType
        {
            Scared,
            Shield,
            Nervous,
            LanceReaction
        }


        /// <summary>
        /// Fot easy identification we can specify a colour to be assoicate with the POI so easy to see in world.
        /// </summary>
        [Header("Want to spot this POI easily - then give it a unique colour")]
        public bool useDebugColour;

        [ConditionalHide("useDebugColour")] public Color debugColour = Color.red;

        /// <summary>
        /// What types of POI is this
        /// </summary>
        [Header("What sorts of POI is this (can select multiple options)")] [Separator()] public ePoiType poiType =
            ePoiType.LookAt;

        /// <summary>
        /// What types of POI is this
        /// </summary>
        [Header("What characters does this affect (can select multiple options)")] [Separator()]
        public eCharacter character = eCharacter.Player;

        /// <summary>
        /// Which POI has priority should two POI be activated at the same time.
        /// </summary>
        [Header("If a higher priority POI is active then lower priority POIs are ignored")]
        [Separator()]
        public ePriority priority = ePriority.Medium;


        /// <summary>
        /// How does the character treat this POI?
        /// </summary>
        [Header("Memory",order=0)]
        [InspectorNote("How should the character remember this POI?",order=1)]
        public eMemoryType memoryType;

       
        /// <summary>
        /// Only shown when memoryType is ForgetAfterTime.
        /// </summary>
        [ConditionalHide("memoryType",(int)POIBase.eMemoryType.ForgetAfterTime)] public float memoryTime = 15.0f;

        [Header("If this is an emotion effecting POI then set this data")]
        [ConditionalHide("isEmotionEffector",NonDataProperty = true)]
        [Separator()]
        public eEmotionType emotionType;
        
        [ConditionalHide("isEmotionEffector",NonDataProperty = true)]
        public Vector2 emotionEffectRange = new Vector2(4, 8);

        [Range(0.0f, 1.0f)] public float emotionWeight = 1.0f;
        
        [ConditionalHide("isEmotionScared",NonDataProperty = true)][Range(0.0f, 1.0f)] public float emotionEffectScared = 0f;
        
        [Header("Spatial")] [InspectorNote("If (optional)triggerZone supplied then player must be within zone too, before POI will activate", order = 1)]
        [Separator()]
        public POITriggerZone triggerZone;
        
        /// <summary>
        /// When null, OnAwake fills it from a ZoneBase on the same object.
        /// </summary>
        public ZoneBase zone;

        /// <summary>
        /// outerZone needs zone set; IsTriggered reads zone without a null check whenever outerZone
        /// exists.
        /// </summary>
        [ConditionalHide("zone", ConditionalHideAttribute.Comparer.IsNotNull, HideInInspector = false)]
        public ZoneBase outerZone;

        /// <summary>
        /// Here we can specify to ignore POI that are behind our view
        /// </summary>
        [Header("Here we can specify to ignore POI that are behind our view")]
        public float ignorePOIWhenFacingAway = 125;
        
        [Header("Will the character be allowed to take a break from looking at POIs when this one is visible? (Ensures attention)")]
        [Separator()]
        public bool allowLookAway;

        [Header("Should we ignore this POI when we do a 180 turn?")]
        public bool ignorePOIDuring180;

        [Header("Can this POI be blocked by geometry?")]
        public bool useRayCastCollisionTest = true;

        [Header("Set this to above zero to make character ignore this POI when too close")]
        public float ignoreWhenThisClose = 0.4f;

        [Header("For AimAndLookAt specify the maximum allowed aim angle")]
        public float aimIgnoreAngle = 45.0f;

        [Header("Aim Times")]
        [Separator()]
        [ConditionalHide(nameof(isAimAt), NonDataProperty = true)]
        public float timeBeforeAimStarts = 0.5f;
        [ConditionalHide(nameof(isAimAt), NonDataProperty = true)]
        public float aimActivateTime = 1.0f;
        [ConditionalHide(nameof(isAimAt), NonDataProperty = true)]
        public EaseTypes aimActivateEase = EaseTypes.easeInCubic;
        [ConditionalHide(nameof(isAimAt), NonDataProperty = true)]
        public float aimDeactivateTime = 0.5f;
        [ConditionalHide(nameof(isAimAt), NonDataProperty = true)]
        public EaseTypes aimDeactivateEase = EaseTypes.easeInCubic;

        [Header("Override how fast the character turns to look at me")] [Separator()]
        public bool overrideLookActivationPeriods = true;

        [ConditionalHide("overrideLookActivationPeriods")]
        public float lookActivatePeriod = 0.5f;

        [ConditionalHide("overrideLookActivationPeriods")]
        public EaseTypes lookActivateEase = EaseTypes.easeInOutSine;

        [ConditionalHide("overrideLookActivationPeriods")]
        public float lookBetweenPeriod = 0.5f;

        [ConditionalHide("overrideLookActivationPeriods")]
        public EaseTypes lookBetweenEase = EaseTypes.easeInOutSine;

        [ConditionalHide("overrideLookActivationPeriods")]
        public float lookDeactivatePeriod = 1;

        [ConditionalHide("overrideLookActivationPeriods")]
        public EaseTypes lookDeactivateEase = EaseTypes.easeOutSine;

        [Header("Override how long the character looks at this POI")] [Separator()]
        public bool overrideLookTimes = true;

        [ConditionalHide("overrideLookTimes")]
        public POILookSettingsData lookTimes = new POILookSettingsData()
        {
            stareAtPOIPeriodRange = new Vector2(0.5f, 4.0f),
            ignorePOIPeriodRange = new Vector2(0.55f, 2.0f),
            scaredStareAroundSpeedUp = 2.0f
        };

        public bool hasNoType => poiType == 0;

        public bool hasNoCharacter => character == 0;


        public bool isLookAt => poiType.HasFlag(ePoiType.LookAt);
        public bool isAimAt => poiType.HasFlag(ePoiType.AimAt);
        
        public bool isEmotionEffector => poiType.HasFlag(ePoiType.EmotionEffector);
        public bool isEmotionScared => poiType.HasFlag(ePoiType.EmotionEffector) && emotionType == eEmotionType.Scared;

        public bool isMemorable => memoryType != eMemoryType.NoMemory;


        /// <summary>
        /// If POI is not active then it won't affect what the character looks at.
        /// </summary>
        public virtual bool IsActive { get; set; } = true;

        protected virtual void OnValidate()
        {
            var v = (outerZone != null);
        }

        public override void OnAwake()
        {
            base.OnAwake();

            if (!zone)
            {
                zone = GetComponent<ZoneBase>();
            }
        }

        /// <summary>
        /// Call to register or de-register as required.
        /// </summary>
        /// <param name="register"></param>
        /// <returns></returns>
        public override bool DoRegister(bool register)
        {
            return RegisteredObjectManagerSingleton<POIBase>.Register(this, register);
        }

        /// <summary>
        /// Helper to get to the main manager.
        /// </summary>
        private POIManager manager
        {
            get
            {
                if (AppManagerSomerville.singleton)
                {
                    return AppManagerSomerville.singleton.gameSettings.worldManager.poiManager;
                }

                return null;
            }
        }
        
        
        
        
        

        /// <summary>
        /// Is the distance and view direction within the bounds of this POI.
        /// </summary>
        /// <param name="sensorPosition"></param>
        /// <param name="lookDirection"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public virtual bool IsTriggered(Vector3 sensorPosition, Vector3 lookDirection, out float distance, out float amount)
        {
            distance = 0;
            amount = 0;
            bool transitionBlend = false;

            if (triggerZone != null)
            {
                // A trigger zone's distance is overwritten below when the check passes, so only
                // its pass or fail matters here.
                if (!triggerZone.IsTriggered(this, sensorPosition, lookDirection, out distance))
                {
                    return false;
                }
            }

            if (outerZone)
            {
                if (!outerZone.IsInside(sensorPosition))
                {
                    return false;
                }

                if (!zone.IsInside(sensorPosition))
                {
                    // A ray from the nearest point on the inner zone outward through the sensor
                    // finds the outer edge. Say that edge is 4 units out and the sensor 1 unit
                    // out: amount is 1 - 1/4 = 0.75.
                    Vector3 pointOnZone = zone.GetClosestPoint(sensorPosition);
                    Vector3 zoneDir = sensorPosition - pointOnZone;
                    Ray rayToOutsideSpherica = new Ray(pointOnZone, zoneDir);
                    // If the ray misses the outer zone, amount is left at its default and then set
                    // to 1 below.
                    if (outerZone.IntersectRay(rayToOutsideSpherica, out float pointOnOuterZone))
                    {
                        amount = 1.0f - Mathf.Clamp01((zoneDir.magnitude) / (Mathf.Abs(pointOnOuterZone)));
                        transitionBlend = true;
                    }
                }
            }
            else
            {
                if (zone)
                {
                    if (!zone.IsInside(sensorPosition))
                    {
                        return false;
                    }
                }
            }


            // Measured to transform.position, not GetPOILocation, so subclasses that move the look
            // point still test against the object.
            Vector3 poiDirection = transform.position - sensorPosition;

            if (Vector3.Angle(lookDirection, poiDirection) > ignorePOIWhenFacingAway)
            {
                return false;
            }

            if (useRayCastCollisionTest)
            {
                float distanceFromPOI = poiDirection.magnitude;
                // The ray is shortened so geometry right at the POI does not block it. POIs closer
                // than the shortening skip the test.
                if (distanceFromPOI > manager.rayCastDistanceShorten)
                {
                    int layerMask = manager.rayCastLayerMask.value;
                    if (Physics.Raycast(new Ray(sensorPosition, poiDirection.normalized),
                            distanceFromPOI - manager.rayCastDistanceShorten, layerMask))
                    {
                        return false;
                    }
                }
            }

            distance = poiDirection.magnitude;
            // Outside the blend band the weight is full.
            amount = transitionBlend ? amount : 1.0f;
            return true;
        }

        public virtual Vector3 GetPOILocation()
        {
            return transform.position;
        }
    }

    public class POIManager : RegisteredObjectManagerSingleton<POIBase>
    {
        [Header("Raycast Parameters")] public LayerMask rayCastLayerMask;

        public float debugScale = 1.0f;

        public float rayCastDistanceShorten = 0.2f;
    };
}
