/*
 * Cycles a character through a list of timed IK poses, holding each stage's pose for its period
 * before moving to the next. Update feeds scaled frame time to OnUpdate, which wraps the timer by
 * the total period summed in Start, finds the stage covering that time, and hands its pose to the
 * target entity's biped IK manager. OnValidate registers the stage poses with the preview helper
 * for editor viewing.
 */
using System.Collections.Generic;
using UnityEngine;


namespace brivatia
{
#region CharacterIKPoseAnimator
    public class IKPoseAnimator : MonoBehaviour
    {
        #region Variables
        [Header("If this is affecting someone other than the Player.")]
        [SerializeField] private EntityReference entityReference = null;
        public List<Stage> stages = new List<Stage>();
        [Space]
        public bool easeIntoEachStage = true;
        public float animationPeriodScale = 1.0f;

        [System.Serializable]
        public class Stage
        {
            public float period = 0;
            public IKPoseBase pose = null;
            public bool relativeToPlayerRoot = false;
        }

        private float timer = 0;
        private float totalPeriod = 0;
        #endregion
        #region Override Functions
        void OnValidate()
        {
            List<IKPoseBase> poses = new List<IKPoseBase>();
            foreach (var s in stages)
            {
                if (s.pose)
                { 
                    IKToolPreviewable.HelperTryAddPose(poses, s.pose);
                }
            }
            IKToolPreviewable.MakePreviewable(this.gameObject, poses.ToArray(), null);
        }
        void Start()
        {
            totalPeriod = 0;
            foreach (var s in stages)
            {
                totalPeriod += s.period;
            } 
        }
        void OnEnable()
        {
            // Re-enabling restarts the cycle at the first stage.
            timer = 0;
        }
        void Update()
        {
            OnUpdate(Time.deltaTime);
        }
        #endregion
        #region Private Functions
        protected virtual void OnUpdate(float elapsed)
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                return;
            }

            var playerEntity = (EntityBase) entityReference ?? AppManagerSomerville.Helper_PlayerEntity;
            if (!playerEntity)
            {
                return;
            }

            timer += elapsed * animationPeriodScale;
            float timeToAnimate = 0;
            // Wraps the timer into one cycle: with periods 1 and 2, a timer of 4.5 gives t 1.5,
            // which falls in the second stage with 0.5 spent in it.
            var t = timer % totalPeriod;
            Stage stage = null;
            {
                float n = 0;
                foreach (var s in stages)
                {
                    float np = n + s.period;
                    // Half-open ranges put a time exactly on a boundary into the later stage, and
                    // a stage with zero period is never chosen.
                    if (t >= n && t < np)
                    {
                        stage = s;
                        timeToAnimate = t - n;
                        break;
                    }
                    n = np;
                }
            }


            if (stage != null && stage.pose)
            {
                var lerpSettings = playerEntity.GetEntityComponent<EntityComponentIKManagerBiped>();
                var bipedIKManager =  lerpSettings ? lerpSettings.bipedIKManager : null;
                if (bipedIKManager)
                { 
                    var pos = this.transform.position;
                    var rot =this.transform.rotation;
                    if (stage.relativeToPlayerRoot)
                    {
                        pos = playerEntity.WorldPosition;
                        rot = playerEntity.WorldRotation;
                    }

                    // True only while the timer is still inside the first stage of the first
                    // cycle, so that stage ramps in even when easing is off.
                    bool startFrame = timer == timeToAnimate; 

                    float weight = 1.0f;
                    if (easeIntoEachStage | startFrame)
                    {
                        // The weight ramps up over the first half of the stage and then holds at
                        // 1: a quarter of the way in gives 0.5, and halfway or later gives 1.
                        weight = timeToAnimate / stage.period;
                        weight = Mathf.Min(weight * 2f, 1);
                    }
                    stage.pose.SetData(bipedIKManager, pos, rot, weight); 
                }
            }
        }
        #endregion
    }
#endregion
} // namespace brivatia
