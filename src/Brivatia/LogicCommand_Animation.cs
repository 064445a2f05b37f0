/*
 * Logic action that starts, plays or stops an AnimationClip on a character's Animator by routing
 * it through a PlayableGraphLayerHook component on the animated object. The target object comes
 * from animatedObject, else from the first cross-scene reference, else from namedReference. The
 * Animator is looked up on that object, then in its children. SetUpPlayableGraph builds or repairs
 * the hook's graph, output and two-input layer mixer and plugs the clip into mixer input 1.
 * PlayAnim then sets the clip's start time and speed, rewinds the mixer and plays the graph. The
 * two wait actions are polled through DoneExecuting, and the triggered flag separates the first
 * call from the polling ones.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace brivatia
{
	public class LogicCommand_Animation : LogicCommand_Action
	{
		public enum Action
		{
			Start,
			Stop,
			Play,
			PlayAndWaitToFinish,
			PlayAndWaitToFinishThenHold,
		}

		[InspectorNote("Cross Scene Referencing Enabled")]

		[Tooltip("Game object that has an animator")]
		public GameObject animatedObject;

		[Tooltip("Or character entity with named reference")]
		public NamedReference namedReference;
		
		[Tooltip("Animation Clip to Play")]
		public AnimationClip clip;
		[Tooltip("Set the speed of the animationClip")]
		public float animClipSpeed = 1f;
		public Action action = Action.Start;
		private RuntimeAnimatorController controller;
		
		[Tooltip("Blend in time in seconds (ignore if Action is stop)")] [Separator]
		public float blendInDuration = 0f;
		
		[Tooltip("Blend out time in seconds (ignore if Action is start)")]
		public float blendOutDuration = 0f;
		
		[Tooltip("Set how long anim should play (seconds), if 0 the clip length is used")]
		public float playDuration = 0f;
		
		[Tooltip("Set start time for clip (normalised time)")]
		[Range(0f, 1f)]
		public float startNormalisedTime;

		private PlayableGraphLayerHook graphHook;
		private AnimatorControllerPlayable animatorPlayable;
		[Separator]
		private PlayableGraph playableGraph;
		private AnimationPlayableOutput playableOutput;
		private Animator animator;
		/// <summary>
		/// Set once playback has been started. StopAnim clears it, so a reused command begins a new
		/// play instead of polling an old one.
		/// </summary>
		private bool triggered;

		public override void OnEnable() {
			base.OnEnable();
			if (animatedObject == null)
			{
				// Falls back to the first cross-scene reference when no object is assigned and
				// that reference has a non-empty GUID and a live object.
				if(m_CrossSceneObjectGUIDs.Count > 0 && m_CrossSceneObjectGUIDs[0] != null && m_CrossSceneObjectGUIDs[0].GetGUID != System.Guid.Empty && m_CrossSceneObjectGUIDs[0].gameObject != null)
				{
					animatedObject = m_CrossSceneObjectGUIDs[0].gameObject;
				}

			}

			if (animatedObject != null)
			{
				// An Animator on the object itself wins; children are searched only when it has
				// none.
				animator = animatedObject.GetComponent<Animator>();
				if(animator == null)
				{
				animator = animatedObject.GetComponentInChildren<Animator>();
				}	
			}
		}

		public override bool DoneExecuting() {
			base.DoneExecuting();
			if(animatedObject == null)
			{
				if(m_CrossSceneObjectGUIDs.Count > 0 && m_CrossSceneObjectGUIDs[0] != null && m_CrossSceneObjectGUIDs[0].GetGUID != System.Guid.Empty && m_CrossSceneObjectGUIDs[0].gameObject != null)
				{
					animatedObject = m_CrossSceneObjectGUIDs[0].gameObject;
				}

			}

			// A zero speed is replaced so the clip-length division below stays finite; a 2 s clip
			// then gives a play duration of 200 s.
			if (animClipSpeed == 0f)
			{
				animClipSpeed = 0.01f;
			}
			
			// The named reference is consulted only while no Animator has been found, and when it
			// resolves it replaces animatedObject.
			if(animator == null)
			{
				if(namedReference != null)
				{
					var transf = namedReference.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>();
					if (transf)
					{
						animatedObject = transf.gameObject;
					}
				}

				if (animatedObject != null)
				{
					animator = animatedObject.GetComponent<Animator>();
					if(animator == null)
					{
					animator = animatedObject.GetComponentInChildren<Animator>();
					}	
				}
			}
			
			switch (action)
			{
				case Action.Start:
				// If SetUpPlayableGraph yields no hook, the command ends without playing anything.
				var hook = SetUpPlayableGraph();
				if (hook == null)
				{
					return true;
				}

				PlayAnim();
				hook.StartAnim(blendInDuration);
				return true;

				case Action.Stop:

				// Stop only looks up an existing hook and never creates one, so stopping an object
				// that never played does nothing.
				var phook = PrepareToStopAnim();
				if (phook)
				{
					phook.StopAnim(blendOutDuration);
				}
				return true;
				
				case Action.Play:
				var hook2 = SetUpPlayableGraph();
				if (hook2)
				{
					PlayAnim();
					// Play duration is playDuration when non-zero, otherwise clip length divided
					// by speed; for example, a 3 s clip at speed 1.5 runs 2 s.
					float actualPlayDuration2 = playDuration != 0f ? playDuration : clip.length / animClipSpeed;
					hook2.PlayAnim(blendInDuration, blendOutDuration, actualPlayDuration2, true);
				}
				return true;
				
				case Action.PlayAndWaitToFinish:
				{
					float actualPlayDuration = playDuration != 0f ? playDuration : clip.length / animClipSpeed;
					if (!triggered)
					{
						var hook3 = SetUpPlayableGraph();
						if (hook3)
						{
							PlayAnim();
							hook3.PlayAnim(blendInDuration, blendOutDuration, actualPlayDuration, true);
						}

						// The flag is set even when no hook was made, so later calls go to the
						// polling branch, which ends at once if graphHook is null.
						triggered = true;
					}
					else
					{
						// PlayAnim reset the mixer time to 0, so this time measures how long
						// playback has run; the wait also ends if the graph has become invalid.
						if (graphHook == null || !graphHook.playableGraph.IsValid() || graphHook.layerMixerPlayable.GetTime() >= actualPlayDuration)
						{
							StopAnim();
							return true;
						}
					}

					// Returning false keeps the command pending until the play duration has
					// passed.
					return false;
				}

				case Action.PlayAndWaitToFinishThenHold:
				{
					float actualPlayDuration = playDuration != 0f ? playDuration : clip.length / animClipSpeed;
					if (!triggered)
					{
						var hook3 = SetUpPlayableGraph();
						if (hook3)
						{
							PlayAnim();
							// Differs from PlayAndWaitToFinish only in passing false as the last
							// argument of PlayAnim.
							hook3.PlayAnim(blendInDuration, blendOutDuration, actualPlayDuration, false);
						}

						triggered = true;
					}
					else
					{
						if (graphHook == null || !graphHook.playableGraph.IsValid() || graphHook.layerMixerPlayable.GetTime() >= actualPlayDuration)
						{
							StopAnim();
							return true;
						}
					}

					return false;
				}
				default:
				return true;
			}
		}

		/// <summary>
		/// Disabling, destroying or ending the state all clear the triggered flag through StopAnim.
		/// </summary>
		void OnDisable()
		{
			StopAnim();
		}

		void OnDestroy()
		{
			StopAnim();
		}

		public override void EndState()
		{
			StopAnim();
		}
		
		PlayableGraphLayerHook SetUpPlayableGraph()
		{
	    	if(animatedObject != null && animator != null)
			{
				// The hook is taken from the object, or added if it has none, and then cached for
				// later calls.
				if(graphHook == null)
				{
					graphHook = animatedObject.GetComponent<PlayableGraphLayerHook>();
					if(!graphHook)
					{
						graphHook = animatedObject.AddComponent<PlayableGraphLayerHook>();
					}
				}
				if(graphHook!= null && !graphHook.playableGraph.IsValid())
				{
					graphHook.playableGraph = PlayableGraph.Create("Blendable Animator");
				}
				// When the animated object is the player character's owning entity, the hook is
				// handed that character base.
				if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase != null &&
				    AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.owningEntity.gameObject ==
				    animatedObject)
				{
					graphHook.stateDrivenCharacterBase = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
				}
				// The output and mixer are recreated only when missing or invalid, for example
				// after the graph itself was recreated above.
				if (graphHook.playableOutput.IsOutputNull() || !graphHook.playableOutput.IsOutputValid())
				{
					graphHook.playableOutput = AnimationPlayableOutput.Create(graphHook.playableGraph,
						"Animation", animator);
				}

				if (graphHook.layerMixerPlayable.IsNull() || !graphHook.layerMixerPlayable.IsValid())
				{
					graphHook.layerMixerPlayable =
						AnimationLayerMixerPlayable.Create(graphHook.playableGraph, 2);
					graphHook.playableOutput.SetSourcePlayable(graphHook.layerMixerPlayable);
					graphHook.animator = animator;
				}
				// A clip left on input 1 by an earlier run is disconnected before the new clip is
				// connected there.
				if (!graphHook.layerMixerPlayable.IsNull()  &&
				    graphHook.layerMixerPlayable.GetInputCount() > 1
				    && !graphHook.layerMixerPlayable.GetInput(1).IsNull())
				{
					graphHook.layerMixerPlayable.DisconnectInput(1);
				}
				var playableClip = AnimationClipPlayable.Create(graphHook.playableGraph, clip);
				graphHook.playableGraph.Connect(playableClip, 0, graphHook.layerMixerPlayable, 1);
				graphHook.playableGraph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
				graphHook.lastclip = clip;
			}
			return graphHook;
			
		}

		void PlayAnim()
		{
			if (graphHook != null && graphHook.playableGraph.IsValid())
			{
					AnimationClipPlayable playable = (AnimationClipPlayable)graphHook.layerMixerPlayable.GetInput(1);
					var animClip = playable.GetAnimationClip();
					var clipLength = animClip.length;
					// Start time is the normalised value times the clip length, so 0.5 on a 4 s
					// clip starts at 2 s.
					playable.SetTime((double) (startNormalisedTime * clipLength));
					playable.SetSpeed(animClipSpeed);

					graphHook.layerMixerPlayable.SetTime(0);
					graphHook.playableGraph.Play();

				triggered = true;
			}
		}
		
		/// <summary>
		/// Returns the object's hook, or null if it has none, and caches that hook's graph when the
		/// graph is valid.
		/// </summary>
		PlayableGraphLayerHook PrepareToStopAnim()
		{
			PlayableGraphLayerHook hook = null;
			if (animatedObject)
			{
				hook = animatedObject.GetComponent<PlayableGraphLayerHook>();
				if (hook != null && hook.playableGraph.IsValid())
				{
					playableGraph = hook.playableGraph;
				}
			}

			return hook;
		}

		void StopAnim()
		{
			triggered = false;
		}
	}
}
