/*
 * Plays a footstep sound each time one of the stalker's legs reports a foot landing. On
 * initialisation it builds the footstep asset, registers the owner's audio object and subscribes
 * to every StalkerLeg2 under the owner. Each landing sets the surface switch from the foot's
 * material, or a default switch, and updates the locomotion speed RTPC with the owner's speed. It
 * then plays the footstep.
 */
namespace brivatia
{
    using Unity.Mathematics;
    using UnityEngine;

    using Brivatia;

    public class EntityComponentStalkerLocoAudio : EntityComponent
    {
        #region Serialisation
        [Header("Footsteps")]
        public AK.Wwise.Event footstepEvent;
        public AK.Wwise.RTPC locomotionSpeedRTPC;
        public AK.Wwise.Switch defaultSurfaceSwitch;
        #endregion

        #region Private Data
        private AudioObject audioObject;
        private SoundAsset footstepSoundAsset;
        private StalkerLeg2[] stalkerLegs;
        #endregion

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            footstepSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(footstepEvent);

            audioObject = AudioObjectManager.Register(_owner.gameObject);

            stalkerLegs = _owner.GetComponentsInChildren<StalkerLeg2>();
            if (stalkerLegs != null && stalkerLegs.Length > 0)
            {
                for (int i = 0; i < stalkerLegs.Length; ++i)
                {
                    stalkerLegs[i].footDownEvent += OnStalkerFootDownEvent;
                }
            }
        }

        public override void OnOwnerDestroyed()
        {
            // Walks the leg array cached at initialisation, matching the subscriptions made there.
            for (int i = 0; i < stalkerLegs.Length; ++i)
            {
                stalkerLegs[i].footDownEvent -= OnStalkerFootDownEvent;
            }
            if (audioObject != null)
            {
                AudioObjectManager.Unregister(audioObject.gameObject);
                audioObject = null;
            }

            base.OnOwnerDestroyed();
        }

        private void OnStalkerFootDownEvent(StalkerFootInfo stalkerFootInfo)
        {
            if (audioObject == null)
            {
                return;
            }

            // Set the surface material switch, if we have one
            if (stalkerFootInfo.surfaceMaterial && stalkerFootInfo.surfaceMaterial.AudioSurfaceMaterial.IsValid())
            {
                stalkerFootInfo.surfaceMaterial.AudioSurfaceMaterial.SetValue(audioObject.gameObject);
            }
            else
            {
                // Used both when the foot reports no surface material and when that material's
                // audio switch is not valid.
                defaultSurfaceSwitch.SetValue(audioObject.gameObject);
            }

            // The switch and RTPC are set before PlaySound so the footstep starts with this step's
            // surface and speed.
            SetRTPC.SetValueWithParameters(owner.Speed, locomotionSpeedRTPC, false, audioObject);
            SoundManager.PlaySound(footstepSoundAsset, audioObject.handleId);
        }
    }
}
