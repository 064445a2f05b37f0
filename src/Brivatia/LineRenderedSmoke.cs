/*
 * Animates the attached LineRenderer each frame as a swaying vertical column, keeping its existing
 * point count.
 */
using UnityEngine;

namespace brivatia
{
    [RequireComponent(typeof(LineRenderer))]
    public class LineRenderedSmoke : MonoBehaviour
    {

        [SerializeField] private float      baseY = .1f;
        [SerializeField] private float      movementAmplitude = .1f;
        [SerializeField] private float      distanceBetweenPoints = .2f;
        [SerializeField] private float      speed = 1;
        private LineRenderer                line;

        void Start() {
            line = GetComponent<LineRenderer>();
        }

        void Update() {
            for (int i = 0; i < line.positionCount; i++) {
                // Point i sits i * distanceBetweenPoints above baseY and sways sideways by sin(i +
                // time * speed) times i, so point 0 always stays at x 0 and higher points swing
                // wider.
                Vector3 p = new Vector3(Mathf.Sin(i + (Time.time * speed)) * i * movementAmplitude, i * distanceBetweenPoints + baseY, 0);
                line.SetPosition(i, p);
            }
        }
    }
}
