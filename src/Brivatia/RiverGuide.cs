/*
 * Follows a moving cuboid area along a river and detects the player entering rock spheres. Awake
 * finds the rock collision track in the timeline, shrinks its clips to zero length, and collects
 * the left and right rock spheres. Each Update records whether the area moved and turns it to face
 * that movement. While RiverGuideSet is false, it also asks the player's river movement component
 * to initialise. The public CheckForRockHit starts the matching clip at the current timeline time
 * when the player first enters a rock sphere.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Timeline;

namespace brivatia
{
    [RequireComponent(typeof(ShapeCuboid))]
    public class RiverGuide : MonoBehaviour
    {
        // Timeline things
        public Animator               m_RiverGuideAnimator;
        public UnityEngine.Playables.PlayableDirector m_RiverTimeline;
        public Transform              m_RiverCollisionRocksParent;
        // Timeline track
        private TrackAsset            m_JohnCollisionOverrideTrack;
        private TimelineClip          m_JohnRockCollision_Left_Clip;
        private TimelineClip          m_JohnRockCollision_Right_Clip;
        /// <summary>
        /// One latch shared by left and right rocks: after a hit, no clip starts on either side
        /// until the player is outside every active rock sphere.
        /// </summary>
        private bool                  m_JohnCollisionTriggered = false;

        /// <summary>
        /// Area position at the last accepted move; movement is measured from here rather than from
        /// the previous frame, so slow drift adds up until it passes the threshold.
        /// </summary>
        private Vector3               m_PrevAreaPos = Vector3.zero;
        /// <summary>
        /// Unnormalised displacement of the last accepted move; it keeps its value on frames
        /// without movement.
        /// </summary>
        private Vector3               m_LookDir     = Vector3.zero;

        private List<ShapeSphere>     m_Left_ShapeSpheres  = new();
        private List<ShapeSphere>     m_Right_ShapeSpheres = new();

        public ShapeCuboid            Area           { get; set; }
        public bool                   RiverGuideSet  { get; set; } = false;
        public Vector3                RiverPathFrameDiff { get { return m_LookDir; } }
        public bool                   RiverPathMovedThisFrame { get; set; } = false;

        void Awake()
        {
            Area           = GetComponent<ShapeCuboid>();
            m_PrevAreaPos  = Area.transform.position;

            // Timeline track
            var masterTracks = ((TimelineAsset)m_RiverTimeline.playableAsset).GetOutputTracks();
            // Only the child tracks of output tracks are searched, so a top-level track with this
            // name is not found.
            foreach (var mTrack in masterTracks)
            {
                var children = mTrack.GetChildTracks();
                foreach (var t in children)
                {
                    if (t.name == "John_Collision_Track")
                    {
                        m_JohnCollisionOverrideTrack = t;
                        var clips = m_JohnCollisionOverrideTrack.GetClips();
                        foreach (var c in clips)
                        {
                            // A clip counts as left when its display name contains a lowercase l
                            // anywhere, case-sensitive; every other clip is taken as right, and
                            // with several matches the last one wins.
                            if (c.displayName.Contains("l"))
                            {
                                m_JohnRockCollision_Left_Clip = c;
                                // Zero duration keeps the clip from playing until a rock hit
                                // restores its asset duration.
                                m_JohnRockCollision_Left_Clip.duration = 0.0;
                            }
                            else
                            {
                                m_JohnRockCollision_Right_Clip = c;
                                m_JohnRockCollision_Right_Clip.duration = 0.0;
                            }
                        }
                    }
                }
            }

            // Child 0 of the rocks parent holds the left spheres and child 1 the right, so the
            // parent needs at least two children.
            UnityUtils.FindComponentsInChildrenNonRecursive(ref m_Left_ShapeSpheres,  m_RiverCollisionRocksParent.GetChild(0));
            UnityUtils.FindComponentsInChildrenNonRecursive(ref m_Right_ShapeSpheres, m_RiverCollisionRocksParent.GetChild(1));
        }

        void Update()
        {
            // Cleared first, so the flag is true only on frames where movement passed the
            // threshold, and it stays false when there is no player.
            RiverPathMovedThisFrame = false;
            var player = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity();
            if (player == null) return;

            // Only update the look direction if there has been a change in position
            Vector3 diff = Area.transform.position - m_PrevAreaPos;
            // 0.001 is a squared distance, so moves shorter than about 0.032 units are ignored.
            if (diff.sqrMagnitude > 0.001f)
            {
                m_LookDir = diff;

                // Rotate the river guide to look towards the river direction
                Area.transform.rotation = Quaternion.LookRotation(RiverPathFrameDiff.normalized);

                m_PrevAreaPos = Area.transform.position;

                RiverPathMovedThisFrame = true;
            }

            // Init is called again every frame until RiverGuideSet becomes true.
            if (RiverGuideSet == false)
            {
                var compriverMovement = player.GetEntityComponent<EntityComponentRiverMovement>();
                compriverMovement.Init(this);
            }
        }

        public bool CheckForRockHit(EntityPlayer player, ref bool hitLeft)
        {
            if (!player) return false;

            // Left is checked first, and a left hit skips the right check for this call; hitLeft
            // is written only on a hit.
            if (CheckForRockHit(player, m_JohnRockCollision_Left_Clip, m_Left_ShapeSpheres))
            {
                hitLeft = true;
                return true;
            }
            else if (CheckForRockHit(player, m_JohnRockCollision_Right_Clip, m_Right_ShapeSpheres))
            {
                hitLeft = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only for the entry that sets the latch; while the latch is set, further
        /// sphere hits return false.
        /// </summary>
        bool CheckForRockHit(EntityPlayer player, TimelineClip clip, List<ShapeSphere> spheres)
        {
            for (int i = 0; i < spheres.Count; i++)
            {
                // The trigger is cleared only once the player is inside none of the rock spheres,
                // so the latch holds while the player stays in any one of them.
                if (spheres[i].gameObject.activeSelf && spheres[i].IsInside(player.transform.position))
                {
                    if (!m_JohnCollisionTriggered)
                    {
                        // Restoring the asset duration and moving the start to the current
                        // timeline time makes the clip play from now.
                        clip.duration = clip.clipAssetDuration;
                        clip.start    = m_RiverTimeline.time;
                        m_JohnCollisionTriggered = true;
                        return true;
                    }
                }
                else if (!IsInsideAnyRock(player))
                {
                    m_JohnCollisionTriggered = false;
                }
            }

            return false;
        }

        private bool IsInsideAnyRock(EntityPlayer player)
        {
            Vector3 pos = player.transform.position;
            foreach (var s in m_Left_ShapeSpheres)
                if (s.gameObject.activeSelf && s.IsInside(pos)) return true;
            foreach (var s in m_Right_ShapeSpheres)
                if (s.gameObject.activeSelf && s.IsInside(pos)) return true;
            return false;
        }
    }
}
