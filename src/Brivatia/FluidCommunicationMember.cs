/*
 * Runs a scripted partner that guides the shared cursor through a list of targets by signalling
 * colours. In DecideNewInput it checks whether the cursor has reached the current target, then
 * advances or finishes. Otherwise it picks the colour from inputs whose small step lands nearest
 * the target and shows that colour's material. Wait feeds the chosen colour into the cursor every
 * frame until the wait time passes, and Done stops all work.
 */
using UnityEngine;

namespace brivatia
{
    public class FluidCommunicationMember : MonoBehaviour
    {
        [SerializeField]
        private FluidCommunicationCursor cursor;
        [SerializeField]
        private float targetRadius = 2f;

        [Space]
        [SerializeField]
        private Renderer rend;

        /// <summary>
        /// Points in unit scale, multiplied by the cursor's localRadius: with radius 7, (0, 1)
        /// means local (0, 7).
        /// </summary>
        [SerializeField]
        private Vector2[] targets;

        [SerializeField]
        private FluidCommunicationCursor.Colour[] inputs;

        global::MinMax beepTime = new global::MinMax(0.1f, 0.4f);
        global::MinMax waitTime = new global::MinMax(0.5f, 4);
        private int currentTarget;


        enum State
        {
            DecideNewInput,
            Wait,
            Done
        }

        State currentState;
        private float stateTime;
        private float currentWaitTime;
        private FluidCommunicationCursor.Colour currentColour;
        // Update is called once per frame
        void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady) return;
            switch (currentState)
            {
                case State.DecideNewInput:
                    Vector2 pos = cursor.cursor.localPosition;
                    // Squared distance, compared against targetRadius squared and reused as the
                    // bar any candidate colour must beat.
                    float distance = (pos - targets[currentTarget]*cursor.localRadius).sqrMagnitude;
                    currentColour = FluidCommunicationCursor.Colour.None;
                    if (distance < targetRadius * targetRadius)
                    {
                        currentTarget++;
                        if (currentTarget >= targets.Length)
                        {
                            rend.sharedMaterial = cursor.doneMat;
                            SetState(State.Done);
                            return;
                        }
                        currentWaitTime = beepTime.Random();
                        SetState(State.Wait);
                        return;
                    }
                    foreach (var input in inputs)
                    {
                        // Each candidate shifts the cursor by the colour's direction divided by
                        // localRadius, which is 1/7 unit for radius 7. The comparison is strict,
                        // so only a closer result replaces the current choice and the first of
                        // equal candidates wins.
                        Vector2 toMoveTo = pos + cursor.ColourToVector(input) / cursor.localRadius - targets[currentTarget]*cursor.localRadius;

                        float d = toMoveTo.sqrMagnitude;
                        if (d < distance)
                        {
                            distance = d;
                            currentColour = input;
                        }
                    }

                    rend.sharedMaterial = cursor.ColourToMaterial(currentColour);

                    if (currentColour == FluidCommunicationCursor.Colour.None)
                    {
                        currentWaitTime = waitTime.Random();
                    }
                    else
                    {
                        currentWaitTime = beepTime.Random();
                        if (cursor.OppositeDirHeld(currentColour))
                        {
                            // Doubles the signal time while the player holds an opposing power;
                            // for example, 0.3 becomes 0.6.
                            currentWaitTime *= 2;
                        }
                    }
                    

                    // The returns skip the stateTime increment at the end, so each new state
                    // starts counting from exactly 0.
                    SetState(State.Wait);
                    return;
                case State.Wait:
                    if (currentColour != FluidCommunicationCursor.Colour.None)
                    {
                        // Pushed on every frame of the wait, so a longer wait moves the cursor
                        // further.
                        cursor.AddColour(currentColour);
                    }

                    if (stateTime > currentWaitTime)
                    {
                        SetState(State.DecideNewInput);
                    }
                    break;
                case State.Done:
                    break;
            }
            stateTime += Time.deltaTime;
        }

        void SetState(State newState)
        {
            currentState = newState;
            stateTime = 0;
        }

        void OnDrawGizmosSelected()
        {
            if (!cursor) return;
            Vector3 prevTarget = Vector3.zero;
            for (int i = 0; i < targets.Length; i++)
            {
                Vector3 tempPrev = prevTarget;
                // Targets are drawn in the cursor's parent space, matching how
                // cursor.localPosition is compared in Update.
                prevTarget = cursor.cursor.parent.TransformPoint(targets[i] * cursor.localRadius);
                if (i > 0)
                {
                    DebugManager.DrawArrow(tempPrev, prevTarget, Color.blue);
                }
                DebugManager.DrawCircle(Vector3.forward, prevTarget, targetRadius, 10, Color.blue);
            }
        }
    }
}
