using Brivatia;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Listener who stays positionally fixed in the world regardless of the look direction of the camera.
    /// </summary>
    public class PositionedAudioListener : AudioListener
    {
        public override void OnUpdate()
        {
        }

        private void OnDrawGizmos()
        {
            // A half-transparent sphere of radius 0.5 marks the listener position in the editor.
            Gizmos.color = ColourLibrary.Red.Indian.MakeColor(0.5f);
            Gizmos.DrawSphere(this.transform.position, 0.5f);
        }
    }
}
