/*
 * Each frame reads the player's aim stick. When the stick points far enough along a chosen
 * direction, it switches one set of objects on and another off.
 */
using UnityEngine;

namespace brivatia
{
    public class StickDirectionActivator : MonoBehaviour
    {
        [SerializeField, Range(0, 1)]
        private float minMagnitude = 0.5f;

        [SerializeField]
        private Vector2 stickCompare;

        [Range(0, 1)]
        [SerializeField]
        private float precision = 0.5f;

        [Space]
        [SerializeField]
        private bool inverseWhenFalse;

        [Space()]
        [SerializeField]
        private GameObject[] activateObjects = null;

        [SerializeField]
        private GameObject[] disableObjects = null;

        private Vector2 input = new Vector2(0, 0);


        // Update is called once per frame
        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                bool setActiveTo = false;

                AppManagerSomerville.Helper_PlayerEntity.cached_EntityComponentInteractionController.GetUserInputAim2D(ref input);
                // Squared lengths are compared to avoid a square root. The dot of two unit vectors
                // is the cosine of their angle, so a precision of 0.5 accepts input within 60
                // degrees. Example: compare (0,1) with input (0.1,0.9); the length is about 0.91
                // and the dot about 0.99, so both tests pass.
                if (input.sqrMagnitude > minMagnitude * minMagnitude && Vector2.Dot(stickCompare.normalized, input.normalized) > precision)
                {
                    setActiveTo = true;
                }

                // Without inverseWhenFalse, objects change only on a match and stay that way after
                // the stick moves away. With it, they follow the stick every frame.
                if (setActiveTo || inverseWhenFalse)
                {
                    foreach (var item in activateObjects)
                    {
                        item.SetActive(setActiveTo);
                    }
                    foreach (var item in disableObjects)
                    {
                        item.SetActive(!setActiveTo);
                    }
                }
            }
        }
    }
}
