/*
 * A test harness that waits half a second, gathers every SedimentCube in the scene, and then each
 * frame passes each cube the held value of the primary charge action input through ReceiveLight.
 */
using System.Collections;

using UnityEngine;

#pragma warning disable 1591

namespace brivatia
{
    public class FakeLight_Test : MonoBehaviour
    {
        private SedimentCube[] cubes;

        private void Start ()
        {
            StartCoroutine (InitializeWithDelay ());
        }

        private void Update ()
        {
            // This stays null until the delayed search runs, so nothing happens during the first
            // half second.
            if (cubes == null)
                return;

            int length = cubes.Length;
            for (int i = 0; i < length; i++)
            {
                float input = 0;
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput (InputControllerSomerville.eControlType.ContextActionPrimaryCharge, out input, InputControllerSomerville.eTrigger.OnHeld);
                cubes[i].ReceiveLight (input);
            }

        }

        private IEnumerator InitializeWithDelay ()
        {
            yield return new WaitForSeconds (0.5f);

            cubes = FindObjectsOfType<SedimentCube> ();
        }
    }
}
