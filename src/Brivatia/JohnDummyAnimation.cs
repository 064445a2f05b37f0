/*
 * Plays keyframe animations on a DummyAnimator while hiding the player entity, using this object's
 * transform in place of the player. PlayAnim moves this object to the player and shows the dummy.
 * Update advances progress by each animation's duration and maps it through the animation's curve
 * to two adjacent poses and a blend fraction. At the end, playback holds the last pose, returns to
 * the player, or loops. OnSpawned must run before PlayAnim by name, since it builds the name
 * table.
 */
using System;
using UnityEngine;

namespace brivatia
{
    public class JohnDummyAnimation : SpawnableItem
    {
        [SerializeField] DummyAnimator johnDummy;
        [SerializeField] DummyAnimation[] animations;

        /// <summary>
        /// -1 means nothing is playing; Update and IsPlaying test for it.
        /// </summary>
        int playingAnim = -1;
        string[] animNames;

        public enum OnEndAction
        {
            KeepPose,
            BackToJohn,
            Loop
        }
        OnEndAction currentActionEnd;
        
        float animProgress = 0f;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);

            animNames = new string[animations.Length];
            for (int i = 0; i < animations.Length; i++)
            {
                animNames[i] = animations[i].name;
            }        
        }

        // Update is called once per frame
        void Update()
        {
            if (johnDummy.gameObject.activeInHierarchy)
            {
                // While the dummy is active, the hidden player is kept at this object's pose. This
                // also happens when nothing is playing, such as after a KeepPose stop.
                AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position = transform.position;
                AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.rotation = transform.rotation;
            }
        
            if (playingAnim < 0)
                return;

            var dt = Time.deltaTime;
            animProgress += dt/animations[playingAnim].duration;
            
            animProgress = Mathf.Clamp01(animProgress);
            // For Loop, a finished cycle wraps to 0 before sampling, so the animation restarts
            // from the first pose instead of snapping to the last.
            if ((animProgress == 1f) && (currentActionEnd == OnEndAction.Loop))
                animProgress = 0f;       

            SuperLerp(animations[playingAnim], animProgress);

            // KeepPose stops the clock but leaves the dummy shown and the player hidden.
            // BackToJohn also switches back to the player.
            if (animProgress == 1f)
            {
                switch (currentActionEnd)
                {
                    case OnEndAction.KeepPose:
                        StopPlaying(true);
                        break;
                    case OnEndAction.BackToJohn:
                        StopPlaying();
                        break;
                    case OnEndAction.Loop:
                        animProgress = 0f;
                        break;
                }
            }       
        }

        void SuperLerp(DummyAnimation anim, float progress)
        {
            // At progress 1 the last pose is set exactly instead of blended.
            if (progress == 1)
            {
                johnDummy.SetPose(anim.poses[anim.poses.Length - 1]);
                return;
            }
            // For example, 4 poses and a curve value of 0.5 give corrFactor 1.5, so poses 1 and 2
            // blend at 0.5. If the curve reaches 1, corrFactor 3 is capped to floor 2 with
            // fraction 1, which is the last pose. At least two poses are needed.
            var corrFactor = anim.animCurve.Evaluate(progress) * (anim.poses.Length - 1);
            var floorFactor = Mathf.Min((int)corrFactor, anim.poses.Length - 2);
            johnDummy.LerpPose(anim.poses[floorFactor], anim.poses[floorFactor+1], corrFactor-floorFactor);
        }

        public void PlayAnim(string name, OnEndAction onEndAction = OnEndAction.KeepPose)
        {
            int index = -1;
            for (int i = 0; i < animNames.Length; i++)
            {
                if (animNames[i] == name)
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
                throw new NullReferenceException("The Animation name provided does not exist");
            PlayAnim(index, onEndAction);
        }

        public void PlayAnim(int index, OnEndAction onEndAction = OnEndAction.KeepPose)
        {
            playingAnim = index;       
            currentActionEnd = onEndAction;
            SwitchToAnimator(true);
            animProgress = 0f;

            // The animation starts where the player stands. Update then copies this object's pose
            // back onto the player.
            transform.position = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position;
            transform.rotation = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.rotation;
        }
        
        public void StopPlaying(bool holdPose = false)
        {
            playingAnim = -1;
            if (!holdPose)  
                SwitchToAnimator(false);
            animProgress = 0f;
        }

        public bool IsPlaying()
        {
            return !(playingAnim == -1);
        }

        /// <summary>
        /// The player's hidden flag follows the dummy's active state: showing the dummy hides the
        /// player, and the reverse.
        /// </summary>
        public void SwitchToAnimator(bool toAnimator)
        {
            johnDummy.gameObject.SetActive(toAnimator);
            AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetHidden(toAnimator);
        }

        /// <summary>
        /// Samples an animation at a given progress without starting playback or switching
        /// visibility.
        /// </summary>
        public void SetPose(int animIndex, float animProgress)
        {
            SuperLerp(animations[animIndex], animProgress);
        }
    }
}
