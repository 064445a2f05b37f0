/*
 * In play mode only, sums every flight parameter over the track's clip inputs, each scaled by its
 * input weight. It writes the running totals onto the EntityComponentFlyMovement found under the
 * object bound to the track. If the track has no inputs, nothing is written.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace brivatia {
    public class FlightControllerPlayableBehaviourMixer : PlayableBehaviour
    {
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (!Application.isPlaying)
                return;

            var owner = playerData as GameObject;
            float rotSpeed = 0;
            float vertMaxVelocity = 0;
            float vertAcc = 0;
            float vertDecc = 0;
            float horMaxVelocity = 0;
            float horAcc = 0;
            float horDecc = 0;

            float vertAngleRange = 0;
            float horAngleRange = 0;

            int inputCount = playable.GetInputCount();
            for (int i = 0; i < inputCount; i++)
            {
                float inputWeight = playable.GetInputWeight(i);
                // The cast holds because the track accepts only FlightControllerClip, whose
                // playables wrap FlightControllerBehaviour.
                var inputPlayable = (ScriptPlayable<FlightControllerBehaviour>)playable.GetInput(i);
                FlightControllerBehaviour input = inputPlayable.GetBehaviour();

                // The bound object is resolved and searched again for each input, not once per
                // frame.
                var ownerTransform = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(owner);
                EntityComponentFlyMovement FlyControls = null;
                if (ownerTransform)
                    FlyControls = ownerTransform.gameObject.GetComponentInChildren<EntityComponentFlyMovement>();

                // Example: two clips cross-fading at weights 0.25 and 0.75, with VertMaxVelocity
                // values of 0.2 and 0.6, give 0.05 + 0.45 = 0.5. A single clip easing in at weight
                // 0.5 with 0.3 gives 0.15.
                vertMaxVelocity += inputWeight * input.m_VertMaxVelocity;
                vertAcc += inputWeight * input.m_VertAcc;
                vertDecc += inputWeight * input.m_VertDecc;
                horMaxVelocity += inputWeight * input.m_HorMaxVelocity;
                horAcc += inputWeight * input.m_HorAcc;
                horDecc += inputWeight * input.m_HorDecc;
                rotSpeed += inputWeight * input.m_RotSpeed;
                vertAngleRange += inputWeight * input.m_VerticalAngleRange;
                horAngleRange += inputWeight * input.m_HorizantalAngleRange;

                // The writes happen inside the loop, so the component holds partial sums until the
                // last input is added, and after the loop it holds the full weighted total.
                if (FlyControls)
                {
                    FlyControls.m_VertMaxVelocity = vertMaxVelocity;
                    FlyControls.m_VertAcc = vertAcc;
                    FlyControls.m_VertDecc = vertDecc;
                    FlyControls.m_HorMaxVelocity = horMaxVelocity;
                    FlyControls.m_HorAcc = horAcc;
                    FlyControls.m_HorDecc = horDecc;
                    FlyControls.m_RotSpeed = rotSpeed;
                    FlyControls.m_VerticalAngleRange = vertAngleRange;
                    FlyControls.m_HorizantalAngleRange = horAngleRange;
                }
            }
        }
    }
}
