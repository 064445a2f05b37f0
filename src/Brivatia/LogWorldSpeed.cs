/*
 * Logs how far the transform moved during each physics step, and that distance's length. The first
 * step only records the starting position.
 */
using UnityEngine;

namespace brivatia
{
    public class LogWorldSpeed : MonoBehaviour
    {
        Vector3 m_PreviousPosition = Vector3.zero;

        bool is_valid = false;

        void FixedUpdate()
        {
            if (is_valid)
            {
                // This is a distance per fixed step; divide it by Time.fixedDeltaTime to get units
                // per second.
                Vector3 delta = transform.position - m_PreviousPosition;

                Debug.Log("Velocity: " + delta.ToString() + " => " + delta.magnitude.ToString());
            }
            m_PreviousPosition = transform.position;
            is_valid = true;
        }
    }
}
