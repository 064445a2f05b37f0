/*
 * Fades an Animator layer in and out while the item interaction on the same object is fully in use
 * by a player. Each update reads the interaction's current client and finds that client's child
 * Animator and the index of layerName once. It then smooth-damps a weight toward 1 or 0 and writes
 * it to that layer and, optionally, to a float parameter with the same name. OnDisable zeroes the
 * layer so it does not stay blended in.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;

namespace brivatia
{
	[AddComponentMenu("brivatia/Animation/InteractionAnimationLayer")]
    public class InteractionAnimationLayer : RegisteredObject
    {
        protected Animator animator;
        private CharacterItemInteractionBase interaction;
        private EntityBase currentClient;

        public string layerName;
        public float transitionInPeriod = 0.2f;
        public float transitionOutPeriod = 0.2f;
        public float timeDelayToEnable = 0f;

        public bool setAnimParameter;

        /// <summary>
        /// Stays -1 until an animator is found; weights are only written when the index is above 0,
        /// so the base layer is never driven.
        /// </summary>
        private int layerIndex = -1; 
        private float currentWeight;
        private float currentVelocity;
        /// <summary>
        /// Seconds the interaction has been fully in use; the layer only targets full weight once
        /// this reaches timeDelayToEnable.
        /// </summary>
        private float timer;

        public override void OnAwake()
        {
            interaction = GetComponent<CharacterItemInteractionBase>();
        }

        public void OnDisable()
        {
            if(animator && layerIndex > 0)
            {
                animator.SetLayerWeight(layerIndex, 0.0f);
            }
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            if (interaction != null)
            {
                currentClient = interaction.IsInUseByPlayer ? interaction.GetCurrentClient() : null;

                if(currentClient != null && animator == null)
                {
                    animator = currentClient.GetComponentInChildren<Animator>();
                    if(animator)
                    {
                        layerIndex = GetLayerIndex(animator);

                        if(setAnimParameter)
                        {
                            float p;
                            // When SomervilleUtils.AnimatorGetFloat reports failure for layerName,
                            // setAnimParameter is switched off so SetFloat is never attempted for
                            // this animator.
                            if (!SomervilleUtils.AnimatorGetFloat(animator, layerName, out p))
                            {
                                setAnimParameter = false;
                            }
                        }
                    }
                }
                
                if(currentClient != null && interaction.ItemFullyInUse)
                {
                    timer += elapsed;
                }

                // Target is 1 only when a client exists, the item is fully in use and the delay
                // has passed; otherwise it is 0 and the layer fades out.
                float targetWeight = currentClient != null && interaction.ItemFullyInUse && timer >= timeDelayToEnable ? 1.0f : 0.0f;
               
                if(layerIndex > 0)
                {
                    // Rising uses transitionInPeriod and falling uses transitionOutPeriod; e.g.
                    // weight 0.4 toward target 1 picks the in period.
                    float smoothChange = currentWeight <= targetWeight ? transitionInPeriod : transitionOutPeriod;
                    currentWeight = Mathf.SmoothDamp(currentWeight, targetWeight, ref currentVelocity, smoothChange);

                    if (animator)
                    {
                        // The same clamped 0..1 value goes to the layer weight and, when enabled,
                        // to the float parameter.
                        animator.SetLayerWeight(layerIndex, Mathf.Clamp01(currentWeight));

                        if (setAnimParameter)
                        {
                            animator.SetFloat(layerName, Mathf.Clamp01(currentWeight));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Return the index of the layer named layerName on the given animator
        /// </summary>
        public int GetLayerIndex(Animator animator)
        {
            return SomervilleUtils.AnimatorGetLayerIndex(animator, layerName);
        }
    }
}
