/*
 * Plays one AnimationClip once on an Animator through a small playable graph, then tears the graph
 * down. Start builds the graph in game time, enables the Animator and routes the clip into it.
 * Update destroys the graph when the clip's time reaches its length, and OnDisable does the same
 * if the component is disabled early. Both can optionally disable the Animator.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;

namespace brivatia
{
	/// <summary>
	/// component that will do a quick animation (e.g. breakable object destruction)
	/// </summary>
	[AddComponentMenu("brivatia/Animation/PlayAnimationClip")]
	public class PlayAnimationClip : MonoBehaviour
    {
        public Animator animator;
        public AnimationClip clip;
        public bool disableAnimatorOnComplete = true;

        private PlayableGraph playableGraph;
        private AnimationClipPlayable clipPlayable;

        void Start()
        {
            if(clip != null && animator != null)
            {
                playableGraph = PlayableGraph.Create();
                playableGraph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);

                animator.enabled = true;

                var playableOutput = AnimationPlayableOutput.Create(playableGraph, "Animation", animator);

                // Wrap the clip in a playable
                clipPlayable = AnimationClipPlayable.Create(playableGraph, clip);
                // Connect the Playable to an output
                playableOutput.SetSourcePlayable(clipPlayable);
                // Plays the Graph.
                playableGraph.Play();
            }
        }

        void Update()
        {
            // IsValid is tested first, so when Start built no graph because the clip or animator
            // was missing, the clip length is never read.
            if(playableGraph.IsValid() && clipPlayable.GetTime() >= clip.length)
            {
                playableGraph.Destroy();
                if(disableAnimatorOnComplete && animator != null)
                {
                    animator.enabled = false;
                }
            }
        }

        void OnDisable()
        {
            // Only a graph that is still alive is destroyed here, so disabling after Update has
            // already finished the clip does nothing.
            if(playableGraph.IsValid())
            {
                playableGraph.Destroy();

                if (disableAnimatorOnComplete && animator != null)
                {
                    animator.enabled = false;
                }
            }
        }
    }
}
