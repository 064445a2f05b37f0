/*
 * Blends a second animator controller over an Animator and can move the player into a start pose
 * while it plays. On enable it can switch to the player's Animator and builds or reuses a playable
 * graph. The graph's two-input mixer takes the source controller on input 0 and
 * targetAnimatorController on input 1. It hands blending to a PlayableGraphHook on the Animator's
 * object, plays the graph and fires the start trigger. Update walks the player toward
 * startCharacterTransform over lerpTime and then snaps it exactly. OnDisable fires the end
 * trigger, and destroying the graph is left to the hook.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;

namespace brivatia
{
	/// <summary>
	/// component that will allow playable animation on top of entity animation (e.g. mining break animation on another animator, hand interaction being overridden, etc)
	/// </summary>
	[AddComponentMenu("brivatia/Animation/PlayableAnimator")]
	public class PlayableAnimator : MonoBehaviour
    {
        public bool destroyPlayableGraphOnStop = true;

        [Header("Animation ")]
        public Animator animator;
        [Tooltip("Or player")]
        public bool usePlayer = false;

        /// <summary>
        /// Seconds the hook takes to move the mixer from input 0 to input 1 when the graph starts.
        /// </summary>
        public float blendAnimTime = 0.2f;

        public Transform startCharacterTransform;
        public float lerpTime = 0.2f;

        /// <summary>
        /// Offset from the player to startCharacterTransform, captured on enable and used to size
        /// the per-second move speed.
        /// </summary>
        private Vector3 positionLerp = Vector3.zero;
        /// <summary>
        /// Speeds in units and degrees per second for MoveTowards and RotateTowards; OnEnable
        /// recomputes both from lerpTime when lerping the player.
        /// </summary>
        private float maxPositionDelta = 10f;
        private float maxRotationDelta = 360f;

        [Tooltip("Source controller, if blank will use controller on Animator")]
        public RuntimeAnimatorController sourceAnimatorController;
        public RuntimeAnimatorController targetAnimatorController;

        [Header("Anim parameters")]
        public string triggerStartName = "trigger_start";
        public string triggerEndName = "trigger_end";

        public bool disableAnimatorOnComplete = false;

        private PlayableGraph playableGraph;
        private AnimatorControllerPlayable animatorPlayable;
        private AnimationMixerPlayable mixerPlayable;
        private AnimationPlayableOutput playableOutput;

        private PlayableGraphHook graphHook;

        private EntityPlayer entityInstance;
        private EntityBase entityBase;

        /// <summary>
        /// Seconds since the last enable, compared against lerpTime to end the walk-in.
        /// </summary>
        float timer;
        /// <summary>
        /// Marks that the single exact placement after the lerp is still pending.
        /// </summary>
        bool snap;

        /// <summary>
        /// Each piece is reused when it exists: the hook is fetched or added, and the graph, output
        /// and mixer are only created when invalid, so re-enabling does not stack new nodes.
        /// Returns the hook, which is still null if no animator has ever been set.
        /// </summary>
        private PlayableGraphHook SetUpPlayableGraph()
        {
            if(animator != null)
            {
                graphHook = animator.gameObject.GetComponent<PlayableGraphHook>();
                if (graphHook == null)
                {
                    graphHook = animator.gameObject.AddComponent<PlayableGraphHook>();
                }

                if (!playableGraph.IsValid())
                {
                    playableGraph = PlayableGraph.Create("Blendable Animator");
                }
                    
                graphHook.playableGraph = playableGraph;

                // Input 0 plays sourceAnimatorController when it is set, otherwise the Animator's
                // own controller.
                var animatorController = sourceAnimatorController ? sourceAnimatorController : animator.runtimeAnimatorController;

                if (playableOutput.IsOutputNull() || !playableOutput.IsOutputValid())
                {
                    playableOutput = AnimationPlayableOutput.Create(playableGraph, "Animation", animator);
                }

                if (!mixerPlayable.IsValid())
                {
                    mixerPlayable = AnimationMixerPlayable.Create(playableGraph, 2);
                    graphHook.mixerPlayable = mixerPlayable;

                    // Wrap the clip in a playable
                    playableOutput.SetSourcePlayable(mixerPlayable);
                    graphHook.animator = animator;

                    // The source playable lives on the hook, so another PlayableAnimator using the
                    // same animator can share it when it belongs to the same graph.
                    if (!graphHook.animatorPlayable.IsValid() || !graphHook.animatorPlayable.GetGraph().Equals(playableGraph))
                    {
                        graphHook.animatorPlayable = AnimatorControllerPlayable.Create(playableGraph, animatorController);
                    }

                    // Mixer input 0 is the source controller and input 1 the target; the hook's
                    // weights decide how much of each is heard.
                    playableGraph.Connect(graphHook.animatorPlayable, 0, mixerPlayable, 0);

                    if (!animatorPlayable.IsValid())
                    {
                        animatorPlayable = AnimatorControllerPlayable.Create(playableGraph, targetAnimatorController);
                        playableGraph.Connect(animatorPlayable, 0, mixerPlayable, 1);
                    }
                }
                graphHook.playableGraph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
                // stopOnAnimEvent lets the hook's StopGraph act, and destroyOnStop makes the hook
                // destroy itself, and with it the graph, when its blend out finishes.
                graphHook.stopOnAnimEvent = true;
                graphHook.destroyOnStop = destroyPlayableGraphOnStop;
            }
            return graphHook;
        }

        private void PlayAnim()
        {
            // When no graph has been created (no animator), nothing is played and the hook is not
            // touched.
            if(playableGraph.IsValid())
            {
                playableGraph.Play();
                graphHook.StartAnim(blendAnimTime);
            }
        }

        void OnEnable()
        {
            if (usePlayer)
            {
                entityInstance = AppManagerSomerville.Helper_PlayerEntity;

                if (entityInstance)
                {
                    animator = entityInstance.GetComponentInChildren<Animator>();
                    entityBase = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.owningEntity;
                    // Captured before any movement so the speed computed below covers the whole
                    // distance.
                    positionLerp = startCharacterTransform.position - entityBase.transform.position;

                    snap = true;

                    // A lerpTime of 0 or less places the player at once instead of lerping, which
                    // also keeps it out of the divisions below.
                    if (lerpTime <= 0)
                    {
                        AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.owningEntity.MoveToNewPosition(startCharacterTransform.position);
                        AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.owningEntity.MoveToNewRotation(startCharacterTransform.rotation);
                    }
                    else
                    {
                        // Chosen so the move and turn both finish in lerpTime; e.g. 2 units and 90
                        // degrees with lerpTime 0.2 give 10 units/s and 450 degrees/s.
                        maxPositionDelta = positionLerp.magnitude / lerpTime;
                        maxRotationDelta = Quaternion.Angle(entityBase.transform.rotation, startCharacterTransform.rotation) / lerpTime;
                    }
                }
            }

            SetUpPlayableGraph();

            if (entityInstance)
            {
                // Only on the player path does the hook mirror Animator parameters and flag the
                // character's state driver.
                graphHook.updateAnimator = true;
                graphHook.stateDrivenCharacterBase = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
            }

            PlayAnim();

            // Reset before the start trigger so the lerp in Update runs a full lerpTime from this
            // enable.
            timer = 0;
            animatorPlayable.SetTrigger(triggerStartName);
        }

        void Update()
        {
            if (entityInstance)
            {
                if (playableGraph.IsValid() && playableGraph.IsPlaying())
                {
                    AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.playableGraphActive = true;

                    // Steps are capped by the per-second speeds, so frame timing can leave a small
                    // gap; once lerpTime has passed, the snap branch places the player exactly,
                    // once.
                    if (timer < lerpTime && lerpTime > 0)
                    {
                        var deltaPos = Vector3.MoveTowards(entityBase.transform.position, startCharacterTransform.position, maxPositionDelta * Time.deltaTime);
                        var deltaRot = Quaternion.RotateTowards(entityBase.transform.rotation, startCharacterTransform.rotation, maxRotationDelta * Time.deltaTime);

                        AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.owningEntity.MoveToNewRotation(deltaRot);
                        AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.owningEntity.MoveToNewPosition(deltaPos);
                    }
                    else if (snap)
                    {
                        AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.owningEntity.MoveToNewPosition(startCharacterTransform.position);
                        AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.owningEntity.MoveToNewRotation(startCharacterTransform.rotation);
                        snap = false;
                    }
                }
            }
            // Advances whether or not a player is being moved, so it always measures time since
            // enable.
            timer += Time.deltaTime;
        }

        /// <summary>
        /// Only the end trigger is fired here; stopping and destroying the graph are handled by the
        /// hook, e.g. through StopGraph.
        /// </summary>
        void OnDisable()
        {
            if(playableGraph.IsValid())
            {
                if (animatorPlayable.IsValid())
                {
                    animatorPlayable.SetTrigger(triggerEndName);
                }

                if(disableAnimatorOnComplete && animator != null)
                {
                    animator.enabled = false;
                }
            }
        }
    }
}
