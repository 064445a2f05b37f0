/*
 * Static helpers that read an Obi actor's current particle positions, mostly through a rope's
 * structural elements, and turn them into positions, directions, lengths and range results. Each
 * element's particle1 and particle2 are passed through GetSolverIndex before GetParticlePosition.
 * From those positions the helpers answer end-of-rope queries, check stretch and range, walk the
 * elements to measure length or find a turning point, and draw debug arrows through DebugManager.
 * No state is kept between calls, so each result reflects the positions at the moment of the call.
 */
using Obi;
using System.Collections.Generic;
using UnityEngine;


namespace brivatia
{
    public class ObiUtils : MonoBehaviour
    {
        /// <summary>
        /// Converts an element's particle index with GetParticleRuntimeIndex so the result can be
        /// handed to GetParticlePosition, as every element-based helper here does.
        /// </summary>
        public static int GetSolverIndex(ObiActor actor, int rawIndex)
        {
            return actor.GetParticleRuntimeIndex(rawIndex);
        }

        /// <summary>
        /// Returns particle1 of the first element, or particle2 of the last element when
        /// useEndOfRope is set. A null actor, or a rope with fewer than two elements, gives
        /// Vector3.zero, which cannot be told apart from a real end sitting at the origin.
        /// </summary>
        public static Vector3 GetRopeStartEndPosition(ObiRope actor, bool useEndOfRope)
        {
            if (actor)
            {
                List<ObiStructuralElement> allElements = actor.elements;
                int numberOfElements = allElements.Count;
                if (actor && numberOfElements > 1)
                {
                    ObiStructuralElement element = useEndOfRope ? allElements[numberOfElements - 1] : allElements[0];
                    Vector3 position1 = actor.GetParticlePosition(ObiUtils.GetSolverIndex(actor, element.particle1));
                    Vector3 position2 = actor.GetParticlePosition(ObiUtils.GetSolverIndex(actor, element.particle2));
                    if (useEndOfRope)
                        return position2;
                    return position1;
                }
            }
            return Vector3.zero;
        }

        /// <summary>
        /// The direction points away from the rope at the chosen end. At the start it is position1
        /// - position2, and at the end it is negated to position2 - position1. For a start element
        /// running from (0,0,0) to (1,0,0) the direction is (-1,0,0). With giveFlatDirection a
        /// vertical element flattens to a zero vector, and Normalize leaves it zero. A false return
        /// means the out values are only the zero/up defaults.
        /// </summary>
        public static bool GetRopeEndDirection(ObiRope actor, bool useEndOfRope, bool giveFlatDirection, out Vector3 position, out Vector3 direction)
        {
            if (actor) 
            {
                List<ObiStructuralElement> allElements = actor.elements;
                int numberOfElements = allElements.Count;
                if (actor && numberOfElements > 1)
                {
                    ObiStructuralElement element = useEndOfRope ? allElements[numberOfElements - 1] : allElements[0];
                    Vector3 position1 = actor.GetParticlePosition(ObiUtils.GetSolverIndex(actor, element.particle1));
                    Vector3 position2 = actor.GetParticlePosition(ObiUtils.GetSolverIndex(actor, element.particle2));

                    position = useEndOfRope ? position2 : position1;
                    direction = (position1 - position2);
                    if (useEndOfRope)
                        direction = -direction;

                    // Dropping y before normalising keeps the flat result unit length when the
                    // element slopes.
                    if (giveFlatDirection)
                        direction.y = 0.0f;

                    direction.Normalize();

                    return true;
                }
            }

            position = Vector3.zero;
            direction = Vector3.up;
            return false;
        }

        /// <summary>
        /// Joins consecutive runtime particle positions with arrows. The pass at i == 0 only seeds
        /// previousPosition. Because the loop stops at activeParticleCount - 1, two active
        /// particles draw nothing, and three draw a single arrow from particle 0 to particle 1.
        /// </summary>
        public static void DebugRenderActor(ObiActor actor, Color actorColour)
        {
            Vector3 previousPosition = Vector3.zero;
            for (int i = 0; i < actor.activeParticleCount - 1; i++)
            {
                int index = actor.GetParticleRuntimeIndex(i);
                Vector3 anchorPosition = actor.GetParticlePosition(index);
                if (i > 0)
                    DebugManager.DrawArrow(previousPosition, anchorPosition, actorColour);

                previousPosition = anchorPosition;
            }
        }

        /// <summary>
        /// Draws a one-unit arrow outward from the rope end, since the direction comes back
        /// normalised. Nothing is drawn when GetRopeEndDirection fails.
        /// </summary>
        public static void DebugRenderRopeEnd(ObiRope actor, bool useFarEnd, Color colour)
        {
            Vector3 position;
            Vector3 direction;
            if (GetRopeEndDirection(actor, useFarEnd, false, out position, out direction))
                DebugManager.DrawArrow(position, direction + position, colour);
        }

        /// <summary>
        /// Draws every non-null element as an arrow from particle1 to particle2. The actor is used
        /// without a null check.
        /// </summary>
        public static void DebugRenderRope(ObiRope actor, Color colour)
        {
            List<ObiStructuralElement> allElements = actor.elements;

            for (int i = 0; i < allElements.Count; i++)
            {
                ObiStructuralElement element = allElements[i];
                if(element != null)
                {
                    Vector3 position1 = actor.GetParticlePosition(ObiUtils.GetSolverIndex(actor, element.particle1));
                    Vector3 position2 = actor.GetParticlePosition(ObiUtils.GetSolverIndex(actor, element.particle2));

                    DebugManager.DrawArrow(position1, position2, colour);
                }
            }
        }

        /// <summary>
        /// A slack rope gives a negative stretchedAmount. Example: restLength 10, measured length
        /// 10.5 and minimumStretch 0.25 give 0.5 and true.
        /// </summary>
        public static bool IsRopeStretched(ObiRope rope, float minimumStretch, out float stretchedAmount)
        {
            float ropeRestLength = rope.restLength;
            float ropeLength = rope.CalculateLength();
            stretchedAmount = ropeLength - ropeRestLength;

            return stretchedAmount >= minimumStretch;
        }

        public static bool IsWithinRangeOfRope(ObiActor actor, Vector3 ourPosition, float range, bool ignoreY = false)
        {
            //The ignore Y is used for in-game range checks, such as the halfpipe time-trial where the player
            //  is only within rage when in the upside down part of the halfpipe
            //  Only used in game runtime

            if (actor)
            {
                // Any actor that is not an ObiRopeBase, like a null actor, falls through to the
                // final return true, so it always counts as in range.
                ObiRopeBase rope = actor as ObiRopeBase;
                if (rope)
                {
                    // Distances are compared squared to avoid a square root. A range of 2 is
                    // compared against 4.
                    float rangeSquared = range * range;

                    //get it from the first and last particles in the rope
                    List<ObiStructuralElement> allElements = rope.elements;
                    // Only two points are tested, the first particle of the first element and then
                    // of the last element. Particles in the middle of the rope never count.
                    ObiStructuralElement element = allElements[0];
                    if (element != null)
                    {
                        Vector3 ropeStartPosition = actor.GetParticlePosition(ObiUtils.GetSolverIndex(actor, element.particle1));
                        if (brivatia.Utils.SquareMagnitudeVector3(ropeStartPosition - ourPosition, ignoreY) <= rangeSquared)
                        {
                            if (HelperEditorSettings.ShowObiRopeDebug)
                                DebugManager.DrawArrow(ourPosition, ropeStartPosition, Color.red);

                            return true;
                        }
                    }

                    // A single-element rope is tested at its start only.
                    if (allElements.Count > 1)
                    {
                        //last element
                        element = allElements[allElements.Count-1];
                        if (element != null)
                        {
                            Vector3 ropeEndPosition = actor.GetParticlePosition(ObiUtils.GetSolverIndex(actor, element.particle1));
                            if (brivatia.Utils.SquareMagnitudeVector3(ropeEndPosition - ourPosition, ignoreY) <= rangeSquared)
                            {
                                if (HelperEditorSettings.ShowObiRopeDebug)
                                    DebugManager.DrawArrow(ourPosition, ropeEndPosition, Color.red);

                                return true;
                            }
                        }
                    }

                    return false;
                }
            }

            // Reached only for a null actor or a non-rope actor.
            return true;
        }

        /// <summary>
        /// Sums the distances between particle1 of consecutive non-null elements, walking backwards
        /// when reversed. The far particle2 of the final element is not included. It also finds the
        /// point at maxLength along that path. Example with points at x = 0,1,2,3 and maxLength
        /// 1.5: it returns 3, and unstretchedEndPosition lands at x = 1.5. If maxLength is never
        /// reached, the out value is the last particle visited.
        /// </summary>
        public static float CalcAccurateRopeLength(ObiRopeBase rope, bool reversed, float maxLength, out Vector3 unstretchedEndPosition)
        {
            //OBI's Rope length estimation is WAY out and can in some cases cause jumpsoul to detach
            //  Only used in game runtime

            float totalLength = 0.0f;
            // Holds the length up to the previous particle, so the segment that crosses maxLength
            // can be interpolated.
            float previousTotalLength = 0.0f;
            bool reachedMaxLength = false;
            unstretchedEndPosition = Vector3.zero;

            Vector3 previousPosition = Vector3.zero;
            List<ObiStructuralElement> allElements = rope.elements;
            for (int i = 0; i < allElements.Count; i++)
            {
                // Mirrors the index when reversed. With 5 elements, i = 0 reads element 4.
                int idx = reversed ? allElements.Count - i - 1 : i;

                ObiStructuralElement element = allElements[idx];
                if (element != null)
                {
                    Vector3 position1 = rope.GetParticlePosition(ObiUtils.GetSolverIndex(rope, element.particle1));

                    // The first particle has no predecessor, so the zero previousPosition is never
                    // measured against. A null element is skipped without moving previousPosition,
                    // so the gap is bridged by a single straight segment.
                    if(i > 0)
                        totalLength += (position1 - previousPosition).magnitude;

                    if (!reachedMaxLength && totalLength >= maxLength)
                    {
                        reachedMaxLength = true;

                        // The fraction of the crossing segment still needed. In the example,
                        // remainder 0.5 over a segment of 1 gives blend 0.5, which lerps from x =
                        // 1 to x = 1.5.
                        float remainder = maxLength - previousTotalLength;
                        float blend = remainder / (totalLength - previousTotalLength);
                        unstretchedEndPosition = Vector3.Lerp(previousPosition, position1, blend);
                    }

                    previousTotalLength = totalLength;

                    previousPosition = position1;

                    //keep updating the result as we always want the last one hit in this case
                    if (!reachedMaxLength)
                    {
                        // Until the cutoff, the result tracks the newest particle. After it, the
                        // interpolated point stays fixed.
                        unstretchedEndPosition = previousPosition;
                    }
                }
            }

            return totalLength;
        }

        /// <summary>
        /// The reference direction is the first non-zero flat direction found, and it is never
        /// updated, so every later element is compared against that one. tetherPoint is set before
        /// the angle test. On a break it therefore holds the walk-order start of the turning
        /// element: particle1 going forwards, particle2 reversed. Without a break it ends at the
        /// last element visited. An empty element list leaves it at zero.
        /// </summary>
        public static void SearchForTetherPoint(ObiRopeBase rope, bool reversed, out Vector3 tetherPoint)
        {
            //We assume the user has set the rope up correctly so it is straighlty pointing in the direction of our dangle, when they have it
            //  taught and fit against a ledge.
            //  We do a run through and test the flat directions of the elements to ensure they are not altering too much, since the rope is so flexible.
            //  We continue until an element turns 30 degrees or more away from the first direction found, and keep the last point reached before that.
            //  Only used in game runtime

            tetherPoint = Vector3.zero;

            bool hasFound = false;
            Vector3 previousDirection = Vector3.zero;
            List<ObiStructuralElement> allElements = rope.elements;
            for (int i = 0; i < allElements.Count; i++)
            {
                int idx = reversed ? allElements.Count - i - 1 : i;

                ObiStructuralElement element = allElements[idx];
                if (element != null)
                {
                    Vector3 position1 = rope.GetParticlePosition(ObiUtils.GetSolverIndex(rope, element.particle1));
                    Vector3 position2 = rope.GetParticlePosition(ObiUtils.GetSolverIndex(rope, element.particle2));

                    tetherPoint = reversed ? position2 : position1;

                    Vector3 direction = position2 - position1;
                    direction.y = 0.0f;
                    
                    // A vertical element flattens to zero. It skips the angle test but still moves
                    // tetherPoint.
                    if (direction != Vector3.zero)
                    {
                        direction.Normalize();

                        if (hasFound)
                        {
                            // The absolute signed angle means turns of 30 degrees or more in
                            // either direction stop the walk.
                            if (Mathf.Abs(Vector3.SignedAngle(direction, previousDirection, Vector3.up)) >= 30.0f)
                                break;
                        }
                        else
                        {
                            hasFound = true;
                            previousDirection = direction;
                        }
                    }
                }
            }
        }
    }

}
