/*
 * Drives a two-input AnimationLayerMixerPlayable by hand. Coroutines rewrite the input weights
 * every frame to fade an overlay on input 1 against whatever feeds input 0. The public StartAnim,
 * PlayAnim and StopAnim calls each cancel any running blend before starting a new one, so only one
 * blend coroutine writes the weights at a time. ReplaceFirstAnimClip swaps input 0 for a clip
 * playable built from lastclip and timed to input 1, and the parameterless StopAnim stops the
 * graph and unplugs both inputs. Update reports to stateDrivenCharacterBase while the overlay
 * weight is above 0.1.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Assertions;

namespace brivatia
{
    public class PlayableGraphLayerHook : MonoBehaviour
    {
        /// <summary>
        /// The graph and playables are not built in this class; every blend reads and writes
        /// whatever handles are assigned to these fields, and ReplaceFirstAnimClip reads the time
        /// of mixer input 1.
        /// </summary>
        public PlayableGraph playableGraph;
        public AnimatorControllerPlayable animatorPlayable;
        public AnimationLayerMixerPlayable layerMixerPlayable;
        public AnimationPlayableOutput playableOutput;
        public AnimationClipPlayable clipPlayable;
        public AnimationClip lastclip;
        public Animator animator;

        System.Collections.IEnumerator coroutine;
        /// <summary>
        /// Copy of the graph handle, taken when BlendIn finishes; OnDestroy destroys it only while
        /// playableGraph is still valid.
        /// </summary>
        PlayableGraph heldGraph;

        public bool stopOnAnimEvent = false;
        public bool destroyOnStop = false;
        public bool updateAnimator = false;
        public StateDrivenCharacterBase stateDrivenCharacterBase;
        List<int> ignoreParams;
        bool cached = false;
        // Start is called before the first frame update
        void Start()
        {
            ignoreParams = new List<int>();
        }

        private void Update()
        {
            // This only ever sets the flag to true, once the graph is playing and input 1 carries
            // more than 0.1 weight; nothing in this class clears it.
            if (playableGraph.IsValid() && playableGraph.IsPlaying() && stateDrivenCharacterBase && !layerMixerPlayable.IsNull() && layerMixerPlayable.GetInputWeight(1) > .1f)
            {
                stateDrivenCharacterBase.playableGraphActive = true;
            }
        }

        public void StartAnim(float blendInPeriod)
        {
            // Cancelling first keeps two blends from writing the mixer weights in the same frame;
            // on an object inactive in the hierarchy no blend is started.
            StopAllCoroutines();
            if (gameObject.activeInHierarchy)
            {
                coroutine = BlendIn(blendInPeriod);
                StartCoroutine(coroutine);
            }
        }

        public void PlayAnim(float blendInPeriod, float blendOutPeriod, float clipLength, bool stopOnEnd = true)
        {
            StopAllCoroutines();
            if (gameObject.activeInHierarchy)
            {
                // The phases of BlendInOut all compare against the mixer's local time, so it
                // starts from zero.
                layerMixerPlayable.SetTime(0);
                coroutine = BlendInOut(blendInPeriod, blendOutPeriod, clipLength, stopOnEnd);
                StartCoroutine(coroutine);
            }
        }

        public void StopAnim(float blendOutPeriod)
        {
            StopAllCoroutines();
            if (gameObject.activeInHierarchy)
            {
                coroutine = BlendOut(blendOutPeriod);
                StartCoroutine(coroutine);
            }
        }

        System.Collections.IEnumerator BlendIn(float duration)
        {
            float time = 0;
            float weight = 0.0f;
            layerMixerPlayable.SetTime(0);
            // The loop ends on the mixer's own time, while the weight follows summed
            // Time.deltaTime; for duration 0.5, after 0.25 s of frames both inputs sit at 0.5. A
            // zero duration gives input 1 full weight at once.
            while (layerMixerPlayable.GetTime() < duration)
            {
                weight = duration > 0 ? time / duration : 1;
                weight = Mathf.Clamp01(weight);
                layerMixerPlayable.SetInputWeight(0, 1 - weight);
                layerMixerPlayable.SetInputWeight(1, weight);
                time += Time.deltaTime;
                yield return null;
            }
            // After the fade, input 0 becomes the stored clip and regains full weight while input
            // 1 drops to zero.
            ReplaceFirstAnimClip();
            layerMixerPlayable.SetInputWeight(0, 1);
            layerMixerPlayable.SetInputWeight(1, 0);
            heldGraph = playableGraph;
        }

        System.Collections.IEnumerator BlendInOut(float durationIn, float durationOut, float clipLength, bool stopOnEnd)
        {
            float time = 0;
            layerMixerPlayable.SetTime(0);
            // Without a stop at the end there is no fade out window, so the hold phase runs all
            // the way to clipLength.
            if (stopOnEnd == false)
            {
                durationOut = 0;
            }

            while (layerMixerPlayable.GetTime() < durationIn)
            {
                float weight = durationIn > 0 ? time / durationIn : 1;
                weight = Mathf.Clamp01(weight);
                layerMixerPlayable.SetInputWeight(0, 1 - weight);
                layerMixerPlayable.SetInputWeight(1, weight);
                time += Time.deltaTime;
                yield return null;
            }

            if(stopOnEnd)
            {
                layerMixerPlayable.DisconnectInput(0);
            }

            float weightO = 1;
            // Hold phase: input 1 stays at full weight until the fade out window; for clipLength 2
            // and durationOut 0.5 it holds until mixer time 1.5.
            while(layerMixerPlayable.GetTime() < (clipLength - durationOut))
            {
                layerMixerPlayable.SetInputWeight(0, 1 - weightO);
                layerMixerPlayable.SetInputWeight(1, weightO);
                yield return null;
            }
            time = 0;
            AnimationClipPlayable animClipPlayable = ReplaceFirstAnimClip();
            // Fade out phase lowers input 0 from 1 to 0 over durationOut while input 1 is held at
            // zero; with durationOut 0, weightO keeps its value of 1.
            while (layerMixerPlayable.GetTime() < clipLength)
            {
                weightO = durationOut > 0 ? (1 - (time / durationOut)) : weightO;
                weightO = Mathf.Clamp01(weightO);
                layerMixerPlayable.SetInputWeight(0, weightO);
                layerMixerPlayable.SetInputWeight(1, 0);
                time += Time.deltaTime;
                yield return null;
            }

            // Lines the new clip up with the overlay's time before input 1 is unplugged.
            animClipPlayable.SetTime(layerMixerPlayable.GetInput(1).GetTime());
            layerMixerPlayable.SetInputWeight(0, 1);
            layerMixerPlayable.SetInputWeight(1, 0);
            layerMixerPlayable.DisconnectInput(1);
            if(stopOnEnd)
            {
                // Calls the parameterless overload, which stops the graph at once instead of
                // starting another blend.
                StopAnim();
            }
        }

        System.Collections.IEnumerator BlendOut(float duration)
        {
            if (layerMixerPlayable.IsValid())
            {
                float time = 0;
                float weight = 1;

                // With duration 0 the weight reaches 0 on the first pass and the loop ends after
                // one frame; with duration 0.4, after 0.1 s input 0 is at 0.75.
                while (weight > 0)
                {
                    weight = (duration > 0) ? 1 - (time / duration) : 0;
                    weight = Mathf.Clamp01(weight);
                    layerMixerPlayable.SetInputWeight(0, weight);
                    layerMixerPlayable.SetInputWeight(1, 0);
                    time += Time.deltaTime;
                    yield return null;
                }
                layerMixerPlayable.SetInputWeight(0, 0);
                layerMixerPlayable.SetInputWeight(1, 0);
            }
            
            // Runs even when the mixer is invalid, so the graph is stopped either way.
            StopAnim();
        }

        /// <summary>
        /// Replaces the animclip stored in the animator playable graph with a nessecary stored clip. Animator plables only store controllers.
        /// From Animator Controller Playable([graph], [anim controller])->Layer Mixer Playable->Output => Animation Clip Playable([graph], [clip])-> Layer Mixer Playable->Output
        /// </summary>
        /// <returns></returns>
        private AnimationClipPlayable ReplaceFirstAnimClip()
        {
            AnimationClipPlayable animClip = AnimationClipPlayable.Create(playableGraph, lastclip);
            // When slot 0 already holds a playable, it is freed and the graph evaluated before the
            // new clip goes into that slot.
            if (!layerMixerPlayable.IsNull() && layerMixerPlayable.GetInputCount() > 1 && !layerMixerPlayable.GetInput(0).IsNull())
            {
                layerMixerPlayable.DisconnectInput(0);
                playableGraph.Evaluate();
                // The clip is set to its end before connecting, then moved to input 1's time.
                animClip.SetTime(animClip.GetAnimationClip().length);
                playableGraph.Connect(animClip, 0, layerMixerPlayable, 0);
                animClip.SetTime(layerMixerPlayable.GetInput(1).GetTime());
            }
            else
            {
                playableGraph.Connect(animClip, 0, layerMixerPlayable, 0);
            }

            animClip.SetTime(layerMixerPlayable.GetInput(1).GetTime());
            return animClip;
        }

        private void StopAnim()
        {
            // Leaves the mixer with both inputs empty and the weights reset to 1 and 0.
            playableGraph.Stop();
            layerMixerPlayable.DisconnectInput(0);
            layerMixerPlayable.DisconnectInput(1);
            layerMixerPlayable.SetInputWeight(0, 1);
            layerMixerPlayable.SetInputWeight(1, 0);
        }

        public void StopGraph(float blendPeriod)
        {
            // Honoured only when stopOnAnimEvent is set; otherwise the call does nothing.
            if (stopOnAnimEvent)
            {
                StopAnim(blendPeriod);
            }
        }

        private void OnDestroy()
        {
            // heldGraph is checked only inside this branch, so it is left alone when playableGraph
            // is already invalid.
            if (playableGraph.IsValid())
            {
                playableGraph.Stop();
                playableGraph.Destroy();
                if (heldGraph.IsValid())
                {
                    heldGraph.Destroy();
                }
            }
        }
    }
}
