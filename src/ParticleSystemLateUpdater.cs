/*
 * Advances the assigned particle system by hand by Time.deltaTime, in Update or in LateUpdate as
 * chosen by updateInLateUpdate; execution order 11000 runs it after scripts with a lower order.
 */
using UnityEngine;
using UnityEngine.Rendering;

[DefaultExecutionOrder(11000)]
public class ParticleSystemLateUpdater : MonoBehaviour
{
    public bool updateInLateUpdate = true;
    public ParticleSystem particleSystem;

    void Update()
    {
        if (!updateInLateUpdate && particleSystem)
        {
            // restart false continues from the current state, and fixedTimeStep false uses the
            // frame delta directly, children included.
            particleSystem.Simulate(Time.deltaTime, withChildren:true, restart:false, fixedTimeStep:false);
        }
    }
    
    void LateUpdate()
    {
        if (updateInLateUpdate && particleSystem)
        {
            particleSystem.Simulate(Time.deltaTime, withChildren: true, restart: false, fixedTimeStep: false);
        }
    }
}
