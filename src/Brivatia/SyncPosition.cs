/*
 * Makes this object copy the position, and unless told otherwise the rotation, of a target
 * transform in LateUpdate: a skeleton bone of a resolved entity, the entity's Animator, the entity
 * itself or a plain GameObject. The target transform is looked up lazily and cached in
 * m_BoneTrans, and OnValidate clears that cache so the target is found again. With smoothing on, a
 * virtual point follows the target through SmoothDamp and this object copies that point, snapping
 * instead on the first sync or after a large jump. As a Timeline control target, the clip's start
 * and stop turn the component on and off.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.InputSystem;

namespace brivatia
{
    [ExecuteInEditMode]
    public class SyncPosition : MonoBehaviour, ITimeControl
    {
        public bool m_SyncToBone = true;

        [HeaderAttribute("Sync whilst in editor?")]
        public bool allowUpdateInEditor = false;

		public UnityEngine.Object m_SyncToObject;

        [ConditionalHide("m_SyncToBone")]
        public BipedSkeletonDefinition.eBone m_Bone = BipedSkeletonDefinition.eBone.Root;
        [ConditionalHide("m_SyncToBone")]
        public UnityEngine.Object m_EditorModeRef;

        public bool m_SyncPositionOnly = false;
        public bool m_IgnoreYAxis = false;

        public bool m_SyncToEntityAnimator = false;

        public bool m_SmoothDamp = false;
        public float m_SmoothDampTime = 1.0f;
        public float m_SmoothDampMaxSpeed = Mathf.Infinity;

        // if the target sync jumps more than this we just re-sync asap!
        public float m_SmoothDampTeleportThreshold = 10.0f;


        /// <summary>
        /// Cached target; while it is null, each LateUpdate tries to resolve it and does no syncing
        /// that frame, so copying starts on the frame after the target is found.
        /// </summary>
        Transform m_BoneTrans = null;
        /// <summary>
        /// Makes Init run once, on the first LateUpdate after the game and main player are ready.
        /// </summary>
        bool m_Init = true;
        /// <summary>
        /// Forces the first sync to snap, even when smoothing is on.
        /// </summary>
        bool m_FirstSync = true;
        /// <summary>
        /// Velocity carried between frames for Vector3.SmoothDamp.
        /// </summary>
        Vector3 m_Velocity = Vector3.zero;
        /// <summary>
        /// Smoothed point that this object copies while damping; a snap resets it to the snapped
        /// position so damping continues from there.
        /// </summary>
        Vector3 m_VirtualPosition = Vector3.zero;

        // idea is we can sync SOONER (i.e. we can sync the spine when eating and it will be applied BEFORE onControlTimeStart
        // of the head so it'll overwrite whilst still using 'bone driven' 
        // now one of these driven bones will take over :D
        public void OnControlTimeStart()
        {
            // Timeline calls this when the control clip starts, so LateUpdate runs during the
            // clip.
            enabled = true;
        }
        public void OnControlTimeStop()
        {
            enabled = false;
        }

        /// <summary>
        /// Clip time is not used; the position comes from LateUpdate.
        /// </summary>
        public void SetTime(double time)
        {
        }

        public void OnValidate()
        {
            // reset
            m_BoneTrans = null;
        }

        void Init()
        {
            // When the target is a GameObject under a BrivatiaSequenceController, it is swapped
            // for that track's binding, so the sync follows the bound object. This only happens in
            // play mode.
            if (Application.isPlaying && m_SyncToObject is GameObject)
            {
                var tts = (m_SyncToObject as GameObject);

                if (tts.transform.parent != null)
                {
                    var isc = tts.transform.parent.GetComponent<BrivatiaSequenceController>();
                    if (isc)
                    {
                        var extraData = isc.GetTrackExtraData(tts, true);
                        m_SyncToObject = extraData.binding;
                    }
                }
            }
        }

        void LateUpdate()
        {
            // Current height, captured before any change; m_IgnoreYAxis keeps this height instead
            // of the target's y.
            var lm = transform.position.y;

            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            if (m_Init)
            {
                Init();
                m_Init = false;
            }

            if (m_BoneTrans == null)
            {
                EntityBase res = null;
                if (AppManagerSomerville.IsGameAndMainPlayerReady)
                {
                    res = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(m_SyncToObject);
                }
                if (res)
                {
                    // Bone mode reaches the bone through the entity's IK manager skeleton; if
                    // either is missing, the cache stays null and the lookup repeats next frame.
                    if (m_SyncToBone)
                    {
                        var ikMgr = res.GetEntityComponent<EntityComponentIKManagerBase>();
                        if (ikMgr)
                        {
                            var bone = ikMgr.bipedSkeletonInstance.GetBone(m_Bone);
                            if (bone)
                            {
                                m_BoneTrans = bone.transform;
                            }
                        }
                    }
                    else
                    {
                        if (m_SyncToEntityAnimator)
                        {
                            var animator = res.GetComponentInChildren<Animator>();
                            m_BoneTrans = animator.transform;
                        }
                        else
                        {
                            // just sync position/rotation to the object itself
                            m_BoneTrans = res.transform;
                        }
                    }
                }
                else
                {
                    // When the target entity cannot be resolved, bone mode falls back to
                    // m_EditorModeRef, resolved with the play-mode or edit-mode helper depending
                    // on whether the game is running.
                    if (m_SyncToBone)
                    {
                        // ok the target might not be active, so we need to use the editor ref 
                        if (Application.isPlaying)
                        {
                            res = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(m_EditorModeRef, true);
                        }
                        else
                        {
                            res = ReferencingUtils.ResolveEntityBaseFromReferenceOrDirectLinkOrEntityAssetTagId_WhenGameNotRunning(m_EditorModeRef);
                        }

                        if (res)
                        {
                            var ikMgr = res.gameObject.GetComponentInChildren<EntityComponentIKManagerBase>();
                            if (ikMgr)
                            {
                                var ikManager = ikMgr.bipedSkeletonInstance;

                                // Outside play mode, the skeleton is initialised against the sync
                                // object's transform before its bone is read.
                                if (!Application.isPlaying)
                                {
                                    ikManager.OnInitialise((m_SyncToObject as GameObject).transform);
                                }

                                var bone = ikManager.GetBone(m_Bone);
                                if (bone)
                                {
                                    m_BoneTrans = bone.transform;
                                }
                            }
                        }
                    }
                    else
                    {
                        // no bone shit so we need to sync direct to the transform of the object, if it's a gameobject
                        var go = m_SyncToObject as GameObject;
                        if (go)
                        {
                            // syn to that object!
                            m_BoneTrans = go.transform;
                        }
                    }
                }
            }
            else
            {
                // Snaps when smoothing is off, on the first sync, or when the virtual point is
                // farther from the target than the teleport threshold; squared lengths are
                // compared, so with the default 10 a target 12 units away (144 > 100) snaps.
                if (!m_SmoothDamp || m_FirstSync || Vector3.SqrMagnitude(m_VirtualPosition - (m_IgnoreYAxis ? new Vector3(m_BoneTrans.position.x, lm, m_BoneTrans.position.z) : m_BoneTrans.position)) > m_SmoothDampTeleportThreshold * m_SmoothDampTeleportThreshold)
                {
                    if (!m_SyncPositionOnly)
                        transform.rotation = m_BoneTrans.rotation;

                    if (m_IgnoreYAxis)
                        transform.position = new Vector3(m_BoneTrans.position.x, lm, m_BoneTrans.position.z);
                    else
                        transform.position = m_BoneTrans.position;

                    m_VirtualPosition = transform.position;
                    m_FirstSync = false;
                }
                else
                {
                    // this needs to be moved into a (virtual point) and and THEN synced across

                    if (!m_SyncPositionOnly)
                        transform.rotation = m_BoneTrans.rotation;

                    // SmoothDamp reaches the goal in roughly m_SmoothDampTime seconds, capped by
                    // m_SmoothDampMaxSpeed; with the y axis ignored, the goal keeps this object's
                    // own height.
                    if (m_IgnoreYAxis)
                        m_VirtualPosition = Vector3.SmoothDamp(m_VirtualPosition, new Vector3(m_BoneTrans.position.x, lm, m_BoneTrans.position.z), ref m_Velocity, m_SmoothDampTime, m_SmoothDampMaxSpeed);
                    else
                        m_VirtualPosition = Vector3.SmoothDamp(m_VirtualPosition, m_BoneTrans.position, ref m_Velocity, m_SmoothDampTime, m_SmoothDampMaxSpeed);

                    transform.position = m_VirtualPosition;
                }
            }
        }
    }
}
