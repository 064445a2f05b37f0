/*
 * After StartMoving is called, raises this object to world height 0 at 50 units per second, then
 * fades its charge light's intensity toward 1 at one unit per second. It stays idle in None until
 * started. In the editor, OnValidate fills the light reference from its own or a child
 * ChargeLight.
 */
using UnityEngine;

namespace brivatia
{
    public class Sedimount : MonoBehaviour
    {
        [SerializeField] private ChargeLight chargeLight;

        private const float startY = -100;
        private const float endY = 0;

        private State currentState;

        private void Update ()
        {
            switch (currentState)
            {
                case State.Moving:
                    float yOffset = Mathf.MoveTowards (transform.position.y, endY, Time.deltaTime * 50);
                    transform.position = new Vector3 (transform.position.x, yOffset, transform.position.z);

                    if (yOffset == endY)
                        currentState = State.Lighting;

                    break;
                case State.Lighting:
                    chargeLight.chargeLight.intensity = Mathf.MoveTowards (chargeLight.chargeLight.intensity, 1, Time.deltaTime);
                    break;
            }
        }

        public void StartMoving ()
        {
            currentState = State.Moving;
        }

        private void OnValidate ()
        {
            chargeLight = GetComponentInChildren<ChargeLight> ();
        }

        private enum State
        {
            None,
            Moving,
            Lighting
        }
    }
}
