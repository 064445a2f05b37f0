/*
 * Moves a target point across a quad from held horizontal and vertical input, clamped to the
 * quad's local scale. It pans the pan renderers' texture offset to match the point. Releasing
 * ContextActionA shows the next slide on the main and pan renderers. On the last slide it
 * activates the completion object instead.
 */
using UnityEngine;

namespace brivatia
{
    public class LaserPointer : MonoBehaviour
    {
        [SerializeField] private Transform target;
        [SerializeField] private Transform quad;

        [Space]
        [SerializeField] private Renderer mainTextureRenderer;
        [SerializeField] private Renderer[] panTextureRenderers;

        [Space]
        [SerializeField] private Texture[] slides;


        [Space]
        [SerializeField] private float speed = 1;
        [Space]
        [SerializeField] private GameObject enableWhenDone;

        /// <summary>
        /// Index into slides. It only increases, and never goes past the last slide.
        /// </summary>
        private int slide_id;
        /// <summary>
        /// Offset from the quad's centre in the quad's plane, in units of its local scale.
        /// </summary>
        private Vector2 quadPos = new Vector2(0,0);

        private void Start() {
            UpdateSlide();            
        }

        private void Update() {
            Vector2 move = new Vector2(0,0);

            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveHorizontal,out move.x,InputControllerSomerville.eTrigger.OnHeld);
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveVertical,out move.y,InputControllerSomerville.eTrigger.OnHeld);

            // Speed is applied per frame, not per second. Bounds are half the quad's local scale
            // in each direction.
            quadPos.x = Mathf.Clamp(quadPos.x + move.x*speed,-quad.localScale.x/2,quad.localScale.x/2);
            quadPos.y = Mathf.Clamp(quadPos.y + move.y*speed,-quad.localScale.y/2,quad.localScale.y/2);

            // Rotating the planar offset by the quad's rotation lays it on the quad's surface.
            target.position = quad.position + quad.rotation*(Vector3)quadPos;

            Vector2 offset = quadPos;
            // Maps the clamped range to 0..1. With localScale.x of 4, quadPos.x runs from -2 to 2,
            // and 1 becomes 0.75.
            offset.x = MathUtils.Remap(offset.x, -quad.localScale.x/2, quad.localScale.x/2,0,1);
            offset.y = MathUtils.Remap(offset.y, -quad.localScale.y/2, quad.localScale.y/2,0,1);

            foreach(var m in panTextureRenderers)
            {
                m.material.mainTextureOffset = offset;
            }

            // move.x only receives a throwaway output here. The returned bool is true on the frame
            // the button is released.
            if(AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionA, out move.x, InputControllerSomerville.eTrigger.OnFrameWeWereReleasedOnly))
            {
                if(slide_id<slides.Length-1)
                {
                    slide_id++;
                    UpdateSlide();
                }
                else
                {
                    // Further presses on the last slide just activate this object again, and
                    // slide_id stays where it is.
                    enableWhenDone.SetActive(true);
                }
            }
        }

        private void UpdateSlide()
        {
            // slides must hold at least one texture, since index 0 is read in Start.
            mainTextureRenderer.material.mainTexture = slides[slide_id];

            foreach(var pr in panTextureRenderers)
                pr.material.mainTexture = slides[slide_id];
        }

        /// <summary>
        /// Runs when the component is added or reset in the editor, defaulting the target to this
        /// object.
        /// </summary>
        private void Reset() 
        {
            target = transform;
        }
    }
}
