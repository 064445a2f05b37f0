/*
 * Tints and scales an object from the cursor position like a colour wheel: direction picks a blend
 * of neighbouring colours, and length fades the tint in from white while moving the scale from
 * defaultSize toward chargedSize.
 */
using UnityEngine;

namespace brivatia
{
    public class MomentumCommunicationColour : MonoBehaviour
    {
        [SerializeField]
        private MomentumCommunicationCursor cursor;

        [Header("Colours")]
        public Color[] colours = new Color[]
        {
            new Color(1, 1, 0),
            new Color(1, 0.6f, 0),
            new Color(1, 0, 0),
            new Color(0.7f, 0, 1),
            new Color(0, 0.4f, 1),
            new Color(0, 1, 0),
        };

        [Header("Size")]
        [SerializeField]
        private float defaultSize = 50;
        [SerializeField]
        private float chargedSize = 5;
        [SerializeField]
        private Renderer myRenderer;
        [SerializeField]
        private Transform myTransform;

        // Update is called once per frame
        void Update()
        {
            Vector2 pos = cursor.GetCurrentPosition();
            var mag = pos.magnitude;
            if (mag == 0)
            {
                // A zero position turns the object white and leaves its scale as it was.
                myRenderer.material.color = Color.white;
                return;
            }
            pos.x /= mag;
            pos.y /= mag;

            // Clockwise angle from up in [0, 360), split into six 60-degree sectors so index stays
            // 0 to 5; position (1, 0) gives 90, index 1 and a half blend of colours 1 and 2.
            var angle = -Vector2.SignedAngle(Vector2.up, pos);
            if (angle < 0)
            {
                angle += 360;
            }
            angle /= 60;
            int index = (int) angle;
            float lerpTime = angle - index;

            Color c = Color.Lerp(colours[index], colours[(index + 1) % colours.Length], lerpTime);
            // Ease-out of the length: 0.5 gives 0.75, and 1 gives full colour and chargedSize.
            c = Color.Lerp(Color.white, c, 1 - (1 - mag) * (1 - mag));

            myRenderer.material.color = c;
            myTransform.localScale = Vector3.one * Mathf.Lerp(defaultSize, chargedSize, 1 - (1 - mag) * (1 - mag));
        }
    }
}
