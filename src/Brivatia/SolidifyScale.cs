/*
 * Registers its collider with the charge light manager while enabled. It grows a target object up
 * from zero size whenever the collider's red light value is above 0.3.
 */
using UnityEngine;

namespace brivatia
{
    public class SolidifyScale : MonoBehaviour
    {
        [SerializeField]
        private Collider lightReceiver = default(Collider);

        [SerializeField]
        private Transform toScale = default(Transform);

        [SerializeField]
        private float speed = 2f;

        private float currentScale = 0;

        private void OnEnable()
        {
            ChargeLightManager.Register(lightReceiver, true);
        }

        private void OnDisable()
        {
            ChargeLightManager.Register(lightReceiver, false);
        }

        void Update()
        {
            // Scale only ever grows, and growth stops once it reaches 1. The last step can
            // overshoot: 0.98 plus a 0.05 step gives 1.03. With speed 2, full size takes about
            // half a second of light.
            if (currentScale < 1 && ChargeLightManager.GetLightValue(lightReceiver).red > 0.3f)
            {
                if (!toScale.gameObject.activeSelf)
                    toScale.gameObject.SetActive(true);

                currentScale += Time.deltaTime * speed;

                toScale.localScale = (Vector3.one) * currentScale;
            }

        }
    }
}
