/*
 * Resamples a PathBase into a dense list of points evenly spaced in spline time, and records the
 * cumulative straight-line distance at each point so positions can be looked up by distance
 * travelled. GenerateRuntimePathData must run first. It fills three parallel sample lists through
 * CreateStraights, then stores the end directions and the source node count that the lookups rely
 * on. FindPointAtLinearDistance walks the cumulative distances and interpolates between two
 * samples, and extrapolates along the end directions beyond either end. FindPositionAlong snaps a
 * world position to its nearest sample and uses that sample's distance to find a look-ahead target
 * further along.
 */
using System.Collections.Generic;

namespace brivatia
{
    public class PathRuntimeData
    {
        /// <summary>
        /// These three lists are parallel: index i holds the spline time, the cumulative distance
        /// from the first sample, and the position of the same sample.
        /// </summary>
        private List<float> sampleTimes = new List<float>();
        private List<float> sampleDistances = new List<float>();
        private List<UnityEngine.Vector3> samplePoints = new List<UnityEngine.Vector3>();

        /// <summary>
        /// The start vector points from the first sample toward the second.
        /// FindPointAtLinearDistance multiplies it by a non-positive distance, so the result
        /// extends backwards off the start.
        /// </summary>
        private UnityEngine.Vector3 startBackDirection = UnityEngine.Vector3.back, endForwardDirection = UnityEngine.Vector3.forward;

        // if 0.1f then 10 sample points permeter. Which may be a bit overkill I think for fairly straight sections. Maybe think about higher values / fewer points
        private float distanceStep;
        /// <summary>
        /// Node count of the source path, used to map a sample's spline time back to the index of
        /// the path node before it.
        /// </summary>
        private int originalTotalPathNodes;

        public float TotalDistance { get; protected set; }
        /// <summary>
        /// Sum of the straight segment lengths between samples. Every distance lookup here is
        /// measured against this sum, not against the spline's own length.
        /// </summary>
        public float TotalSampleDistance { get; protected set; }

        public void GenerateRuntimePathData(PathBase path, float _distanceStep = 0.1f)
        {
            distanceStep = _distanceStep;
            CreateStraights(path);
            // Fewer than two samples cannot define a direction, so the existing end directions are
            // kept.
            if (samplePoints.Count >= 2)
            {
                startBackDirection = (samplePoints[1] - samplePoints[0]).normalized;
                var last = samplePoints.Count - 1;
                endForwardDirection = (samplePoints[last] - samplePoints[last - 1]).normalized;
            }
            originalTotalPathNodes = path.TotalNodes;
        }

        private void CreateStraights(PathBase path)
        {
            sampleTimes.Clear();
            sampleDistances.Clear();
            samplePoints.Clear();

            // getting length from splines for us right now is slow - so this needs to be watched once it's working
            int numPoints = (int)(path.SplineDistance(0, 1) / distanceStep); // How many

            float distance = 0;
            // The loop runs numPoints + 1 times, so samples at time 0 and time 1 are both
            // included.
            for (int i = 0; i < numPoints + 1; i++)
            {
                // now compute the path distance along the spline ... because we sample along each spline by time not distance along spline
                float time = (float)i / numPoints; // equal weight along each spline
                UnityEngine.Vector3 position, direction;
                path.CalcPositionAndDirection(time, out position, out direction);

                sampleTimes.Add(time);
                samplePoints.Add(position);

                // The first sample gets distance 0, and each later entry adds a non-negative
                // length, so sampleDistances never decreases.
                if (i > 0)
                {
                    float dist = (samplePoints[i] - samplePoints[i - 1]).magnitude;
                    distance += dist;
                }
                sampleDistances.Add(distance);
            }
            TotalSampleDistance = distance;
        }

        /// <summary>
        /// Linear scan for the sample nearest to position, comparing squared distances. A maxRange
        /// of 0 means unlimited; otherwise farther samples are skipped. Returns -1 when no sample
        /// qualifies, and on a tie the earlier index wins.
        /// </summary>
        private int FindClosestStraightNode(UnityEngine.Vector3 position, float maxRange = 0)
        {
            float currentClosestSqrMag = 0;
            int currentClosestIndex = -1;
            var maxRangeSquared = maxRange * maxRange;

            for (int i = 0; i < samplePoints.Count; i++)
            {
                var sqrMag = (samplePoints[i] - position).sqrMagnitude;
                if (currentClosestIndex == -1 || sqrMag < currentClosestSqrMag)
                {
                    if (maxRange == 0 || sqrMag <= maxRangeSquared)
                    {
                        currentClosestSqrMag = sqrMag;
                        currentClosestIndex = i;
                    }
                }
            }
            return currentClosestIndex;
        }

        /// <summary>
        /// Pairs the nearest sample with a neighbour: the following sample at the start, the
        /// preceding one at the end, and otherwise whichever adjacent sample lies closer to the
        /// main sample, with ties going to the following one.
        /// </summary>
        private bool FindClosestStraightNodes(UnityEngine.Vector3 position, out int mainNodeIndex, out int nextNodeIndex, float maxRange = 0)
        {
            mainNodeIndex = FindClosestStraightNode(position, maxRange);
            if (mainNodeIndex != -1)
            {
                // which neighbouring node is closer - use that as next, otherwise you have to juggle positioning between two again
                int nextNodeDirection = 0;
                if (mainNodeIndex == 0)
                {
                    nextNodeDirection = 1;
                }
                else if (mainNodeIndex == (samplePoints.Count - 1))
                {
                    nextNodeDirection = -1;
                }
                else
                {
                    // check is either main+1 ot main-1 closer and move accordingly
                    var sqrMagMinusDirection = (samplePoints[mainNodeIndex] - samplePoints[mainNodeIndex - 1]).sqrMagnitude;
                    var sqrMagPlusDirection = (samplePoints[mainNodeIndex] - samplePoints[mainNodeIndex + 1]).sqrMagnitude;
                    nextNodeDirection = sqrMagMinusDirection < sqrMagPlusDirection ? -1 : 1;
                }
                nextNodeIndex = mainNodeIndex + nextNodeDirection;

                return true;
            }
            mainNodeIndex = nextNodeIndex = -1;
            return false;
        }


        /// <summary>
        /// Converts a distance along the sampled polyline into a world position and an index into
        /// the original path's nodes. Distances at or beyond either end are extrapolated in a
        /// straight line along the end directions. Within range, the first sample whose cumulative
        /// distance reaches the target ends the segment to interpolate in.
        /// </summary>
        public bool FindPointAtLinearDistance(float distance, out UnityEngine.Vector3 position, out int previousPathNodeIndex)
        {
            if (distance <= 0)
            {
                // project off the start
                previousPathNodeIndex = 0;
                // For example, distance -2 places the point 2 units behind the first sample, on
                // the side away from the second sample.
                position = startBackDirection * distance + samplePoints[0];
                return true;
            }
            if (distance >= TotalSampleDistance)
            {
                // project off the end
                previousPathNodeIndex = originalTotalPathNodes - 1;
                position = endForwardDirection * (distance - TotalSampleDistance) + samplePoints[samplePoints.Count - 1];
                return true;
            }

            int nodeIndex = -1;

            for (int i = 0; i < sampleDistances.Count; i++)
            {
                if (distance <= sampleDistances[i])
                {
                    nodeIndex = i;
                    break;
                }
            }

            // we project off our own internal paths here - we don't have all the path up diractions and handling of the user available in this class really
            // so we just project it ourselves using code

            if (nodeIndex != -1)
            {
                if (nodeIndex > 0)
                {
                    var distanceFrom = sampleDistances[nodeIndex - 1];
                    var distanceTo = sampleDistances[nodeIndex];
                    // The search guarantees distance exceeds distanceFrom, so the divisor is
                    // positive. For example, samples at 1.0 and 1.2 with distance 1.05 give 0.05 /
                    // 0.2 = 0.25, a quarter of the way from the earlier sample.
                    var linearDistance = (distance - distanceFrom) / (distanceTo - distanceFrom);
                    position = (samplePoints[nodeIndex] - samplePoints[nodeIndex - 1]) * linearDistance + samplePoints[nodeIndex - 1];
                }
                else
                {
                    position = samplePoints[nodeIndex];
                }
                // Scales the segment-end sample's time to the node range and truncates. With 5
                // nodes and time 0.6 this gives (int)(4 * 0.6) = 2.
                previousPathNodeIndex = (int)((originalTotalPathNodes - 1) * sampleTimes[nodeIndex]);
                return true;
            }
            else
            {
                previousPathNodeIndex = 0;
                position = UnityEngine.Vector3.zero;
                return false;
            }
        }


        /// <summary>
        /// The nearest sample is used, not an interpolated projection, so the distance along the
        /// path moves in steps of the sample spacing. Both lookups write the node index, so the
        /// value returned belongs to the look-ahead target. A negative look-ahead works through the
        /// start extrapolation.
        /// </summary>
        public bool FindPositionAlong(UnityEngine.Vector3 myPosition, float lookAheadDistance, out UnityEngine.Vector3 nearestPoint, out UnityEngine.Vector3 targetAhead, out float distanceAhead, out int originalPreviousPathNodeIndex)
        {
            var mainStraightNodeIndex = FindClosestStraightNode(myPosition);
            if (mainStraightNodeIndex != -1)
            {
                var myDistanceAlongPath = sampleDistances[mainStraightNodeIndex];
                if (FindPointAtLinearDistance(myDistanceAlongPath, out nearestPoint, out originalPreviousPathNodeIndex))
                {
                    distanceAhead = myDistanceAlongPath + lookAheadDistance;
                    return FindPointAtLinearDistance(distanceAhead, out targetAhead, out originalPreviousPathNodeIndex);
                }
            }
            originalPreviousPathNodeIndex = 0;
            distanceAhead = 0;
            nearestPoint = targetAhead = UnityEngine.Vector3.zero;
            return false;
        }

    }
}
