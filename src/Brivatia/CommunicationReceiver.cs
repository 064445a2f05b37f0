/*
 * Base for scene objects that react to commands: each enabled instance registers itself with
 * PROTO_CommunicationManager and deregisters on disable, and subclasses decide in SendCommand what
 * a command from a source transform does.
 */
using UnityEngine;

namespace brivatia
{
    public abstract class CommunicationReceiver : MonoBehaviour
    {
        public float listeningRadius = 3;
        public abstract void SendCommand(PROTO_CommunicationManager.Command command, Transform source);
        public void OnEnable()
        {
            PROTO_CommunicationManager.Register(true, this);
        }
        public void OnDisable()
        {
            PROTO_CommunicationManager.Register(false, this);
        }
        void OnDrawGizmosSelected()
        {
            DebugManager.DrawCircle(Vector3.up, transform.position, listeningRadius, 18, Color.cyan);
        }
    }
}
