/*
 * On each enable, forces a fixed value into the assigned animation driver, and does nothing when
 * no driver is set.
 */
using UnityEngine;

namespace brivatia
{
    public class ForceAnimDriverValue : MonoBehaviour
    {
        [SerializeField] AnimationDriverBase animDriver;
        [SerializeField] float value;
        void OnEnable()
        {
            if (animDriver)
            {
                animDriver.ForceValue(value);
            }
        }
    }
}
