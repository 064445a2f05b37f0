/*
 * Shows the cursor's position as three bars, one each for the Blue, Red and Purple directions.
 * Each bar's Y scale is the position's dot product with that direction times 2, so a position
 * pointing away gives a negative, flipped bar.
 */
using UnityEngine;

namespace brivatia
{
    public class MomentumCommunicationChartVisualiser : MonoBehaviour
    {
        [SerializeField]
        private MomentumCommunicationCursor cursor;
        [SerializeField]
        private Transform blueBar;
        [SerializeField]
        private Transform redBar;
        [SerializeField]
        private Transform purpleBar;

        private const float size = 2;
        // Update is called once per frame
        void Update()
        {
            var pos = cursor.GetCurrentPosition();
            blueBar.localScale = new Vector3(1, Vector3.Dot(pos, cursor.blue)*size, 1);
            redBar.localScale = new Vector3(1, Vector3.Dot(pos, cursor.red)*size, 1);
            purpleBar.localScale = new Vector3(1, Vector3.Dot(pos, cursor.purple)*size, 1);
        }
    }
}
