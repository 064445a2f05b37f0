using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Sets animBoolParameter after a random time in the state and picks a weighted variation index,
/// skipping the one chosen last, each time the state is entered.
/// </summary>
public class AnimRandomChooser : StateMachineBehaviour
{
    public string animBoolParameter;
    public string animIntegerParameter;
    public float minTimeInIdle, maxTimeInIdle;
    public List<float> animVariationWeights;
    
    private float randomTimeInState = -1f;
    private int lastChosenInteger = -1;
    
    private int randomInt;
    
    //OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateUpdate(animator, stateInfo, layerIndex);
        
        // On the first run, before any exit has rolled a time, maxTimeInIdle is used as the
        // threshold.
        if (randomTimeInState < 0)
            randomTimeInState = maxTimeInIdle;
        
        // normalizedTime counts loops, so the thresholds are measured in loops of the clip, not in
        // seconds.
        if (stateInfo.normalizedTime > randomTimeInState && !animator.GetBool(animBoolParameter))
            animator.SetBool(animBoolParameter, true);
    }
 
    //OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        
        animator.SetBool(animBoolParameter, false);
        
        if (animVariationWeights.Count > 0) {

            List<int> selectOnceIntegers = new List<int>();

            var count = 0;
            foreach (var variationWeight in animVariationWeights) {

                // Weights are truncated to integers, and each index 1..n gets that many entries;
                // for example weights [2, 1.9] give [1,1,2]. Zero or negative weights add nothing.
                int weight = (int) variationWeight;

                count += 1;

                if (lastChosenInteger != count) {

                    for (int i = 0; i < weight; i++) {
                        selectOnceIntegers.Add(count);
                    }
                }
            }
        
            // If the only weighted index was the previous choice, the pool is empty and the
            // integer stays unchanged.
            if (selectOnceIntegers.Count == 0)
                return;
            
            //We place a universal timer, which will compute the seed for the randomInt generation equally across all AnimRandomChoosers
            Random.InitState(DateTime.Now.Millisecond);
        
            randomInt = selectOnceIntegers[Random.Range(0, selectOnceIntegers.Count)];
            lastChosenInteger = randomInt;
        
            animator.SetInteger(animIntegerParameter, randomInt);
        }
    }

    //OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        
        Random.InitState(DateTime.Now.Millisecond);
             
        // The roll made here takes effect on the next entry into the state.
        randomTimeInState = Random.Range(minTimeInIdle, maxTimeInIdle);
        
        //We revert the animator boolean towards false, and we wait for the next entering into idle state to trigger again.
        animator.SetBool(animBoolParameter, false);
    }
}
