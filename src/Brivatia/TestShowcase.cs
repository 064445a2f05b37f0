/*
 * Serialized setup for a charge-driven showcase light; the class defines fields only and no
 * behaviour. chargeStyle picks where the charge comes from and is paired with a matching reference
 * field. The remaining fields hold the current charge, light settings per situation, colours,
 * materials, and particle systems to play or stop per mode.
 */
using System.Collections.Generic;
using brivatia;
using Obi;
using Unity.Mathematics;
using Unity.Mathematics.Geometry;
using UnityEngine;
using UnityEngine.Serialization;
using EditorAttributes;
using UnityEngine.Events;
using UnityEngine.VFX;
using TriInspector;

namespace brivatia
{
    [SelectionBase]
    public class TestShowcase : MonoBehaviour
    {
        public enum eChargeStyle
        {
            Interaction,
            Zone,
            Fixed,
            InventoryItem,
            PurplePowerReceiver
        }
        
        [Space()]
        public eChargeStyle chargeStyle;
        /// <summary>
        /// True only for Fixed, the one style with no reference field of its own.
        /// </summary>
        private bool isFixedLight => chargeStyle == eChargeStyle.Fixed;
        /// <summary>
        /// Each conditional attribute ties this field's inspector visibility to chargeStyle having
        /// the matching enum value.
        /// </summary>
        [ConditionalHide(nameof(chargeStyle), (int)eChargeStyle.Interaction)]
        public CharacterItemInteractionBase characterItemInteraction;
        [ConditionalHide(nameof(chargeStyle), (int)eChargeStyle.Zone)]
        public ZoneBase zone;
        [ConditionalHide(nameof(chargeStyle), (int)eChargeStyle.InventoryItem)]
        public CharacterItemBase inventoryItem;
        [ConditionalHide(nameof(chargeStyle), (int)eChargeStyle.PurplePowerReceiver)]
        public PurplePowerReceiver purplePowerReceiver;
        
        [Header("Current Charge")]
        [Toolbar()]
        public EntityComponentChargePower.Power currentCharge;
        /// <summary>
        /// Private without SerializeField, so it is not saved and starts at the enum default.
        /// </summary>
        EntityComponentChargePower.Power previousCharge;

        
        [Header("Light")]
        public Light chargeLight;
        public LightSettings defaultSettings;
        public LightSettings approachSettings;
        public LightSettings PowerSettings;
        public LightSettings RedIsCharged; 
        
        
        
        [Space]
        [SerializeField] Color defaultColour = new Color(1f, 0.75f, 0.55f, 1f);
        [SerializeField] Color blueColour = new Color(0.43f, 0.93f, 1f, 1f);
        [SerializeField] Color redColour = new Color(1f, 0.35f, 0.35f, 1f);
        [SerializeField] Color purpleColour = new Color(0.65f, 0.23f, 0.7f, 1f);
        [SerializeField] float transitionSpeed = 4;

        public float approachRadius = 8f;
        
        [Header("Geo")]
        [SerializeField] Material blueMat;
        [SerializeField] Material redMat;
        [SerializeField] Material purpleMat;
        [SerializeField] MaterialMask[] _renderers;
       
        /// <summary>
        /// Intensity, range and spot angle for the light, plus a flicker curve; the inspector
        /// limits transitionPoint to 0..1.
        /// </summary>
        [System.Serializable]
        public struct LightSettings
        {
            public float intensity;
            public float range;
            public float spotAngle;
            public AnimationCurve FlickerLoop;
            [Range(0f, 1f)] public float transitionPoint;
        }
        
        public CharacterItemInteractionBase interactionItem;
        /// <summary>
        /// Modes that VisualsSetup entries list in activeModes.
        /// </summary>
        public enum eMode
        {
            None,
            Approach,
            BluePower,
            ChargingUpRed,
            RedPower,
            PurplePower,
        }

       

        /// <summary>
        /// For the listed modes, pairs a particle system to play with one to stop. Data saved under
        /// the name ParticleSystem loads into Play.
        /// </summary>
        [System.Serializable]
        public class VisualsSetup
        {
            [InspectorName("enum")]
            public List<eMode> activeModes;
            [FormerlySerializedAs("ParticleSystem")]
            public ParticleSystem Play;
            public ParticleSystem Stop;
        }
      public System.Collections.Generic.List<VisualsSetup> visuals;
    }
}
