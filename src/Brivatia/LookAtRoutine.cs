/*
 * Turns a pivot at a capped speed through a list of targets in order, holding on each one before
 * moving to the next and wrapping round after the last.
 */
using UnityEngine;

namespace brivatia
{
    public class LookAtRoutine : MonoBehaviour
    {
        [SerializeField] 
        private Transform pivot;
        [SerializeField]
        private float rotationSpeed = 360f;
        [Header("Scale.x of target determines how long we look at it")]
        [SerializeField]
        private Transform[] targets;

        private float waitTime;
        private int index;
        private Quaternion targetRotation;
        
        void Start()
        {
            index = 0;
            waitTime = 0;
            // Start needs at least one target and a pivot assigned.
            targetRotation = Quaternion.LookRotation(targets[index].position - pivot.position);
        }
        
        void Update()
        {
            float deltaTime = Time.deltaTime;

            pivot.rotation = Quaternion.RotateTowards(pivot.rotation, targetRotation, rotationSpeed * deltaTime);

            // A quaternion dot above 0.9 counts as facing the target; the hold timer only runs
            // then.
            if (Quaternion.Dot(pivot.rotation, targetRotation) > 0.9f)
            {
                waitTime += deltaTime;
                // The target's local X scale is read as a hold time in seconds.
                if (waitTime > targets[index].localScale.x)
                {
                    waitTime = 0;
                    // Example: with 3 targets, index 2 wraps to 0.
                    index = (index + 1) % targets.Length;
                    targetRotation = Quaternion.LookRotation(targets[index].position - pivot.position);
                }
            }
        }
    }
}
