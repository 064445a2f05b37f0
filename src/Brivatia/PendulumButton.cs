/*
 * A button pressed only by one chosen pendulum collider: on contact it jumps back by an offset,
 * switches to the pressed material and slides a bridge to a target position over one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class PendulumButton : MonoBehaviour
    {
        [SerializeField]
        private Collider pendulum;
        [SerializeField]
        Vector3 backwardsPos = new Vector3(-0.25f, 0, 0);
        [SerializeField]
        private Material pressedMat;
        [SerializeField]
        private Transform bridge;
        [SerializeField]
        private Transform newBridgePos;

        private float bridgeMoveTimer = 1f;
        private Vector3 newPos;
        private float elapsedBridgeMoveTime;

        void Start()
        {
            // The pressed position is fixed once from the world position at start.
            newPos = transform.position + backwardsPos;
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (collision.collider == pendulum)
            {
                transform.position = newPos;
                GetComponent<Renderer>().material = pressedMat;
                // Every pendulum hit starts another coroutine. The elapsed time is a field that is
                // never reset, so any later run only snaps the bridge to the target.
                StartCoroutine(MoveBridge());
            }
        }

        private IEnumerator MoveBridge()
        {
            Vector3 originalBridgePos = bridge.position;
            while (elapsedBridgeMoveTime < bridgeMoveTimer)
            {
                    // Interpolates from the position captured at the start of the move, so with a
                    // timer of 1 and 0.5 s elapsed the bridge is halfway there.
                    bridge.position = Vector3.Lerp(originalBridgePos, newBridgePos.position, elapsedBridgeMoveTime / bridgeMoveTimer);
                    elapsedBridgeMoveTime += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
            }
            bridge.position = newBridgePos.position;
        }
    }
}
