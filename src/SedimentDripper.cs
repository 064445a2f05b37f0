/*
 * Adds sediment to the puddle system at this object's position each time accumulated frame time
 * exceeds interval.
 */
using UnityEngine;
using Brivatia;
using Unity.Mathematics;

public class SedimentDripper : MonoBehaviour
{
    [Min(0f)]
    public float interval = 1f;
    public float amountToAdd = 0.5f;

    private float timer;

    void Update()
    {
        timer += Time.deltaTime;
        if (timer > interval)
        {
            // Resetting to zero drops any overshoot, so drips come slightly later than interval.
            timer = 0f;
            EnvironmentalSedimentSystem.AddSedimentToPuddle(transform.position, 0.25f, amountToAdd);
        }
    }
}
