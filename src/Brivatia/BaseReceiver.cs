/*
 * Abstract base for components that react to a float value through SetValue.
 */
using UnityEngine;

namespace brivatia
{
    public abstract class BaseReceiver : MonoBehaviour
    {
        public BaseInteractible controller;

        protected float currentValue;

        public abstract void SetValue(float openness);
    }
}
