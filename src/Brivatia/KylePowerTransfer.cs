/*
 * Drives the look-at and aim IK weights of the animated entity resolved from m_KyleRef, in
 * response to two events. Start subscribes to the reach-toward and death events, and OnDestroy
 * removes both listeners and stops any running fade. Once the game and main player are ready,
 * Update switches the IK off once. After that, the reach-toward event fades the weights up over
 * IKBlendInPeriod and the death event fades them down over IKBlendOutPeriod.
 */
using System.Collections;
using RootMotion.FinalIK;
using UnityEngine;

namespace brivatia
{
    public class KylePowerTransfer : MonoBehaviour
    {
        public AssetTagID m_KyleRef;
        public float IKBlendInPeriod = 1.0f;
        public float IKBlendOutPeriod = 0.1f;
        public EventData m_KyleReachTowardEvent;
        public EventData m_KyleDeathEvent;
        
        private bool m_Init = false;
        private bool m_InitComplete = false;
        
        private Coroutine m_FadeInIKRoutine = null;
        
        private void Start()
        {
            EventManager.AddEventListener(m_KyleDeathEvent, KyleDeathTriggered);
            EventManager.AddEventListener(m_KyleReachTowardEvent, EnableKyleReachTowardProcAnim);
        }
        
        private void OnDestroy()
        {
            if (m_FadeInIKRoutine != null)
            {
                StopCoroutine(m_FadeInIKRoutine);
            }
            
            EventManager.RemoveEventListener(m_KyleDeathEvent);
            EventManager.RemoveEventListener(m_KyleReachTowardEvent);
        }

        private void Update()
        {   
            if(AppManagerSomerville.IsGameAndMainPlayerReady == false)
                return;
            
            // Retries on each ready frame until the entity resolves as an EntityAnimated; m_Init
            // then stops further attempts.
            if (m_InitComplete == false && m_Init == false)
            {
                EntityBase foundEntity = AppManagerSomerville.Helper_FindEntity(m_KyleRef);
                if (foundEntity as EntityAnimated != null)
                {
                    // A zero fade time skips the loop in FadeInIK, so both weights are set to 0
                    // straight away.
                    SetKyleReachTowardProcAnim(false, 0.0f);
                    m_Init = true;
                }
            }
        }
        
        private void EnableKyleReachTowardProcAnim()
        {
            SetKyleReachTowardProcAnim(true, IKBlendInPeriod);
        }
        
        private void KyleDeathTriggered()
        {
            SetKyleReachTowardProcAnim(false, IKBlendOutPeriod);
        }
        
        private void SetKyleReachTowardProcAnim(bool active, float time)
        {
            // The entity is resolved again on every call rather than cached. If it is missing or
            // has no biped IK manager, nothing happens.
            EntityAnimated kyle = AppManagerSomerville.Helper_FindEntity(m_KyleRef) as EntityAnimated;
            if (kyle)
            {
                EntityComponentIKManagerBiped kyleIKBiped = kyle.GetEntityComponent<EntityComponentIKManagerBiped>();
                if (kyleIKBiped)
                {
                    // A new fade stops any running one, so only one fade writes the weights.
                    if (m_FadeInIKRoutine != null)
                    {
                        StopCoroutine(m_FadeInIKRoutine);
                    }
                    m_FadeInIKRoutine = StartCoroutine(FadeInIK(kyleIKBiped, active, time));
                }
            }
        }
        
        /// <summary>
        /// Each fade starts from the full opposite weight, not from the weights currently set, and
        /// ends by writing the exact target. With fadeTime 1 and 0.25 s frames, an activating fade
        /// writes 0, 0.25, 0.5 and 0.75, then 1.
        /// </summary>
        private IEnumerator FadeInIK(EntityComponentIKManagerBiped iKBiped, bool activate, float fadeTime)
        {
            float alpha = 0.0f;
            float elapsedTime = 0.0f;
            
            while(elapsedTime < fadeTime)
            {
                // Alpha is computed before elapsedTime grows, so the first frame writes the start
                // value. The loop condition also guarantees fadeTime is above zero in this
                // division.
                alpha = Mathf.Lerp(activate ? 0.0f : 1.0f, activate ? 1.0f : 0.0f, elapsedTime / fadeTime);
                
                elapsedTime += Time.deltaTime;
                
                iKBiped.lookAtIK.solver.IKPositionWeight = alpha;
                iKBiped.bipedIKManager.aimIK.solver.IKPositionWeight = alpha;
                
                yield return null;
            }
            
            alpha = activate ? 1.0f : 0.0f;
            iKBiped.lookAtIK.solver.IKPositionWeight = alpha;
            iKBiped.bipedIKManager.aimIK.solver.IKPositionWeight = alpha;
        }
    }
}
