/*
 * Sits on the Animator's object and owns the blending and teardown of a playable graph built by
 * PlayableAnimator. Coroutines move the two-input mixer's weights between input 0 (the source
 * controller) and input 1 (the overlay), and StartAnim, PlayAnim and StopAnim each cancel any
 * running blend first. While the overlay is not fully in, Update copies the Animator's parameters
 * into the source controller playable so it keeps following gameplay. Stopping ends in
 * Destroy(this) when destroyOnStop is set, and OnDestroy then stops and destroys the graph.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;
using UnityEngine.Events;

namespace brivatia
{
	/// <summary>
	/// helper class for a custom playable (PlayableAnimator component) that controls anim blending and stopping on root motion end event
	/// </summary>
	public class PlayableGraphHook : MonoBehaviour
    {
        public bool destroyOnStop = true;

        public PlayableGraph playableGraph;

        //animator controller playable to blend in
        public AnimationMixerPlayable mixerPlayable;
        public AnimatorControllerPlayable animatorPlayable;
        public Animator animator;
        private IEnumerator coroutine;

        public bool stopOnAnimEvent;
        public bool updateAnimator;
        public StateDrivenCharacterBase stateDrivenCharacterBase;

        /// <summary>
        /// Hashes of parameters whose names start with AD_, gathered on the first copy pass and
        /// skipped on later passes.
        /// </summary>
        private List<int> ignoreParams;

        /// <summary>
        /// Graph kept alive when PlayAnim finishes with stopOnEnd false; it is destroyed in
        /// OnDestroy.
        /// </summary>
        private PlayableGraph heldGraph;

        private void Start()
        {
            ignoreParams = new List<int>();
        }

        private void Update()
        {
            if(updateAnimator && animatorPlayable.IsValid())
            {
                if (playableGraph.IsValid() && playableGraph.IsPlaying())
                {
                    // Copying runs only while input 1 is below full weight, that is while the
                    // source controller is still at least partly heard.
                    if (mixerPlayable.IsValid() && mixerPlayable.GetInputWeight(1) < 1.0f)
                    {
                        foreach (AnimatorControllerParameter p in animator.parameters)
                        {
                            // The first pass tests the AD_ prefix and records matches, while
                            // parameters without the prefix are copied as usual; after cached is
                            // set, only the recorded hashes are checked.
                            if (!cached)
                            {
                                if (p.name.StartsWith("AD_"))
                                {
                                    ignoreParams.Add(p.GetHashCode());
                                    continue;
                                }
                            }
                            else if (ignoreParams.Contains(p.GetHashCode()))
                            {
                                continue;
                            }

                            switch (p.type)
                            {
                                case AnimatorControllerParameterType.Bool:
                                    animatorPlayable.SetBool(p.name, animator.GetBool(p.name));
                                    break;
                                case AnimatorControllerParameterType.Float:
                                    animatorPlayable.SetFloat(p.name, animator.GetFloat(p.name));
                                    break;
                                case AnimatorControllerParameterType.Int:
                                    animatorPlayable.SetInteger(p.name, animator.GetInteger(p.name));
                                    break;
                                case AnimatorControllerParameterType.Trigger:
                                    // This needs to be updated if its a trigger
                                    if (animator.GetBool(p.name))
                                    {
                                        // Mirrors the trigger's current state, so a trigger
                                        // already consumed on the Animator is also cleared on the
                                        // playable.
                                        animatorPlayable.SetTrigger(p.name);
                                    }
                                    else
                                    {
                                        animatorPlayable.ResetTrigger(p.name);
                                    }
                                    break;
                            }
                        }

                        cached = true;
                    }
                }
            }

            if (playableGraph.IsValid() && playableGraph.IsPlaying())
            {
                // Once the mixer is more than halfway to input 1 (input 0 below 0.5), the
                // character's state driver is told the graph is active, every frame while it
                // plays.
                if (stateDrivenCharacterBase && mixerPlayable.GetInputWeight(0) < 0.5f)
                {
                    stateDrivenCharacterBase.playableGraphActive = true;
                }
            }
        }

        /// <summary>
        /// Set after the first full parameter pass; it switches the AD_ test from the name prefix
        /// to the recorded hash list.
        /// </summary>
        private bool cached;

        /// <summary>
        /// Start anim blend in over provided period
        /// </summary>
        public void StartAnim(float blendInPeriod)
        {
            // Cancels any running blend so two coroutines never write the weights at once; a
            // coroutine is only started on an active object, since Unity cannot run one on an
            // inactive GameObject.
            StopAllCoroutines();

            if (gameObject.activeInHierarchy)
            {
                coroutine = BlendIn(blendInPeriod);
                StartCoroutine(coroutine);
            }
        }

        /// <summary>
        /// play clip and blend out at end
        /// </summary>
        public void PlayAnim(float blendInPeriod, float blendOutPeriod, float clipLength, bool stopOnEnd = true)
        {
            StopAllCoroutines();

            if (gameObject.activeInHierarchy)
            {
                coroutine = BlendInOut(blendInPeriod, blendOutPeriod, clipLength, stopOnEnd);
                StartCoroutine(coroutine);
            }
        }

        public void StopAnim(float blendOutPeriod)
        {
            StopAllCoroutines();
            coroutine = BlendOut(blendOutPeriod);
            StartCoroutine(coroutine);
        }

        private IEnumerator BlendIn(float duration)
        {
            float time = 0f;
            float weight = 0f;

            // Weight is time over duration; with duration 0.2 and 0.05 s frames it steps roughly
            // 0, 0.25, 0.5, 0.75, 1, and a duration of 0 or less jumps straight to 1.
            while(weight < 1.0f)
            {
                weight = duration > 0 ? time / duration : 1.0f;
                weight = Mathf.Clamp01(weight);

                mixerPlayable.SetInputWeight(0, 1.0f - weight);
                mixerPlayable.SetInputWeight(1, weight);

                time += Time.deltaTime;
                yield return null;
            }

            // Pins exact final weights regardless of rounding in the loop.
            mixerPlayable.SetInputWeight(0, 0.0f);
            mixerPlayable.SetInputWeight(1, 1.0f);
        }

        private IEnumerator BlendInOut(float durationIn, float durationOut, float clipLength, bool stopOnEnd)
        {
            float time = 0f;
            float weight = 0f;
            // Phase boundaries use the mixer's own playable time, while weights use a local timer.
            // E.g. in 0.2, out 0.3, clipLength 2: blend in until mixer time 0.2, hold full weight
            // until 1.7, then blend out until 2.
            while (mixerPlayable.GetTime() < durationIn)
            {
                weight = durationIn > 0 ? time / durationIn : 1.0f;
                weight = Mathf.Clamp01(weight);

                mixerPlayable.SetInputWeight(0, 1.0f - weight);
                mixerPlayable.SetInputWeight(1, weight);

                time += Time.deltaTime;
                yield return null;
            }

            weight = 1.0f;
            while (mixerPlayable.GetTime() < clipLength - durationOut)
            {
                mixerPlayable.SetInputWeight(0, 1.0f - weight);
                mixerPlayable.SetInputWeight(1, weight);

                yield return null;
            }

            time = 0f;

            while (mixerPlayable.GetTime() < clipLength)
            {
                // With durationOut of 0 or less the weight stays at 1 until the clip ends, and the
                // end branch below decides what happens next.
                weight = durationOut > 0 ? 1.0f - (time / durationOut) : weight;
                weight = Mathf.Clamp01(weight);

                mixerPlayable.SetInputWeight(0, 1.0f - weight);
                mixerPlayable.SetInputWeight(1, weight);

                time += Time.deltaTime;
                yield return null;
            }

            // stopOnEnd returns all weight to input 0 and stops; otherwise the overlay stays at
            // full weight and the graph is held.
            if (stopOnEnd)
            {
                mixerPlayable.SetInputWeight(0, 1.0f);
                mixerPlayable.SetInputWeight(1, 0.0f);

                StopAnim();
            }
            else
            {
                // Hold graph
                heldGraph = playableGraph;
            }
        }

        /// <summary>
        /// Mirrors BlendIn from 1 down to 0; StopAnim runs afterwards even when the mixer is
        /// invalid, so a hook with destroyOnStop is still removed.
        /// </summary>
        private IEnumerator BlendOut(float duration)
        {
            if (mixerPlayable.IsValid())
            {
                float time = 0f;
                float weight = 1.0f;

                while (weight > 0.0f)
                {
                    weight = duration > 0 ? 1.0f - (time/duration ) : 0.0f;
                    weight = Mathf.Clamp01(weight);

                    mixerPlayable.SetInputWeight(0, 1.0f - weight);
                    mixerPlayable.SetInputWeight(1, weight);

                    time += Time.deltaTime;
                    yield return null;
                }

                mixerPlayable.SetInputWeight(0, 1.0f);
                mixerPlayable.SetInputWeight(1, 0.0f);

            }
            StopAnim();
        }

        /// <summary>
        /// Destroys only this component, not its GameObject, and OnDestroy then tears the graph
        /// down; with destroyOnStop false, the hook and the graph remain.
        /// </summary>
        private void StopAnim()
        {
            if (destroyOnStop)
            {
                Destroy(this);
            }
        }

        /// <summary>
        /// called elsewhere when anim is complete. Stops the playable graph using supplied blend period
        /// </summary>
        public void StopGraph(float blendPeriod)
        {
            // Does nothing unless stopOnAnimEvent is set, which PlayableAnimator sets to true
            // whenever it sets up a graph for an animator.
            if(stopOnAnimEvent)
            {
                StopAnim(blendPeriod);
            }
        }

        private void OnDestroy()
        {
            if (playableGraph.IsValid())
            {
                playableGraph.Stop();
                playableGraph.Destroy();

                // heldGraph is assigned from playableGraph, so when both are the same graph it is
                // already invalid here and is not destroyed twice.
                if (heldGraph.IsValid())
                {
                    heldGraph.Destroy();
                }
            }
        }
    }
}
