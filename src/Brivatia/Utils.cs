using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// General helpers: value mapping and smoothing, angles, lines and boxes, floor probes, animator
    /// queries, screen rects and small object housekeeping.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Probe settings for DetectFloor: the ray starts startUpOffset above the position and
        /// reaches maxSearchDepth below it.
        /// </summary>
        public class DetectFloorData
        {
            public float startUpOffset;
            public float maxSearchDepth;
            public int layerMask;

            public DetectFloorData(float startUpOffset, float maxSearchDepth, int layerMask)
            {
                this.startUpOffset = startUpOffset;
                this.maxSearchDepth = maxSearchDepth;
                this.layerMask = layerMask;
            }
        }

        static readonly Stack<Color> gizmoColours = new Stack<Color>();
        static Texture2D plainWhiteTexture;

        #region Objects

        /// <summary>
        /// Sets the object active only when its own active state differs; returns true when it
        /// changed. A null object is left alone.
        /// </summary>
        public static bool EnsureActive(this GameObject go, bool value)
        {
            if (go == null || go.activeSelf == value)
            {
                return false;
            }
            go.SetActive(value);
            return true;
        }

        /// <summary>
        /// UnityUtils.AddRichTextColourTag as an extension on the text.
        /// </summary>
        public static string AddRichTextColourTag(this string mainText, Color colour)
        {
            return UnityUtils.AddRichTextColourTag(mainText, colour);
        }

        /// <summary>
        /// EnsureActive for a GameObject or for the GameObject of a component.
        /// </summary>
        public static bool EnsureActive(UnityEngine.Object target, bool activeIn)
        {
            GameObject go = target as GameObject;
            if (go == null)
            {
                Component component = target as Component;
                if (component != null)
                {
                    go = component.gameObject;
                }
            }
            return EnsureActive(go, activeIn);
        }

        /// <summary>
        /// Destroys every child of the object (immediately outside play mode).
        /// </summary>
        public static void DestroyChildGameObjects(GameObject parent)
        {
            if (parent == null)
            {
                return;
            }
            Transform parentTransform = parent.transform;
            for (int i = parentTransform.childCount - 1; i >= 0; --i)
            {
                GameObject child = parentTransform.GetChild(i).gameObject;
                if (Application.isPlaying)
                {
                    UnityEngine.Object.Destroy(child);
                }
                else
                {
                    UnityEngine.Object.DestroyImmediate(child);
                }
            }
        }

        /// <summary>
        /// Appends " [id]" (or " [label: id]") to the object's name, replacing a bracketed suffix
        /// added before. An empty id removes the suffix.
        /// </summary>
        public static void TryUpdateNameWithId(GameObject go, string id, string label = null)
        {
            if (go == null)
            {
                return;
            }
            string baseName = go.name ?? string.Empty;
            int bracket = baseName.LastIndexOf(" [", StringComparison.Ordinal);
            if (bracket >= 0 && baseName.EndsWith("]", StringComparison.Ordinal))
            {
                baseName = baseName.Substring(0, bracket);
            }
            string newName = baseName;
            if (!string.IsNullOrEmpty(id))
            {
                newName += string.IsNullOrEmpty(label) ? " [" + id + "]" : " [" + label + ": " + id + "]";
            }
            if (go.name != newName)
            {
                go.name = newName;
            }
        }

        /// <summary>
        /// Index of the lowest layer set in the mask, or 0 for an empty mask.
        /// </summary>
        public static int GetLayerIndexFromMask(int mask)
        {
            for (int i = 0; i < 32; ++i)
            {
                if ((mask & (1 << i)) != 0)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Writes the text to the file, creating its folder when needed.
        /// </summary>
        public static void CreateTextFile(string filename, string text)
        {
            string folder = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(filename, text);
        }

        /// <summary>
        /// Removes one element from the array, shrinking it by one.
        /// </summary>
        public static void RemoveAt<T>(ref T[] array, int index)
        {
            if (array == null || index < 0 || index >= array.Length)
            {
                return;
            }
            T[] result = new T[array.Length - 1];
            Array.Copy(array, 0, result, 0, index);
            Array.Copy(array, index + 1, result, index, array.Length - index - 1);
            array = result;
        }

        /// <summary>
        /// A random index in 0..count-1 that differs from last whenever count is above 1.
        /// </summary>
        public static int ChooseRandomOptionButNotSameAsLast(int count, int last)
        {
            if (count <= 1)
            {
                return 0;
            }
            if (last < 0 || last >= count)
            {
                return UnityEngine.Random.Range(0, count);
            }
            int pick = UnityEngine.Random.Range(0, count - 1);
            return pick >= last ? pick + 1 : pick;
        }

        /// <summary>
        /// Seconds as "m:ss", or "h:mm:ss" from an hour on.
        /// </summary>
        public static string MakeTimeString(int totalSeconds)
        {
            if (totalSeconds < 0)
            {
                totalSeconds = 0;
            }
            int hours = totalSeconds / 3600;
            int minutes = (totalSeconds / 60) % 60;
            int seconds = totalSeconds % 60;
            return hours > 0
                ? string.Format("{0}:{1:00}:{2:00}", hours, minutes, seconds)
                : string.Format("{0}:{1:00}", minutes, seconds);
        }

        #endregion

        #region Values

        /// <summary>
        /// Maps value from the range a..b onto c..d, clamped to c..d. Either range may run
        /// backwards.
        /// </summary>
        public static float RangeToRange(this float value, float a, float b, float c, float d)
        {
            if (a == b)
            {
                return value < a ? c : d;
            }
            float t = Mathf.Clamp01((value - a) / (b - a));
            return c + (d - c) * t;
        }

        /// <summary>
        /// RangeToRange onto an int range, rounded to the nearest int.
        /// </summary>
        public static int RangeToRangeInt(float value, float a, float b, int c, int d)
        {
            return Mathf.RoundToInt(RangeToRange(value, a, b, c, d));
        }

        /// <summary>
        /// Moves current toward target by at most step, without passing it.
        /// </summary>
        public static float ApproachPerFrame(this float current, float target, float step)
        {
            return ApproachPerFrame(current, target, step, step);
        }

        /// <summary>
        /// Moves current toward target by at most upStep when rising and downStep when falling,
        /// without passing it.
        /// </summary>
        public static float ApproachPerFrame(this float current, float target, float upStep, float downStep)
        {
            if (current < target)
            {
                return Mathf.Min(current + Mathf.Abs(upStep), target);
            }
            if (current > target)
            {
                return Mathf.Max(current - Mathf.Abs(downStep), target);
            }
            return target;
        }

        /// <summary>
        /// Rounds value to the nearest multiple of step; a zero step leaves it as is.
        /// </summary>
        public static float Snap(float value, float step)
        {
            if (step == 0f)
            {
                return value;
            }
            return Mathf.Round(value / step) * step;
        }

        /// <summary>
        /// A sine wave of the given period, -1..1, starting at 0.
        /// </summary>
        public static float Oscillate(float time, float period)
        {
            if (period == 0f)
            {
                return 0f;
            }
            return Mathf.Sin(time / period * Mathf.PI * 2f);
        }

        /// <summary>
        /// Oscillate mapped onto 0..1, starting at 0.5.
        /// </summary>
        public static float Oscillate01(float time, float period)
        {
            return Oscillate(time, period) * 0.5f + 0.5f;
        }

        /// <summary>
        /// Rises from 0 to 1 and falls back to 0 once per period, smoothly at both ends.
        /// </summary>
        public static float UpAndDown(float time, float period)
        {
            if (period == 0f)
            {
                return 0f;
            }
            return 0.5f - 0.5f * Mathf.Cos(time / period * Mathf.PI * 2f);
        }

        /// <summary>
        /// The phase of time within a repeating period, 0 up to but not including 1.
        /// </summary>
        public static float Animate(float time, float period)
        {
            if (period == 0f)
            {
                return 0f;
            }
            return Mathf.Repeat(time / period, 1f);
        }

        /// <summary>
        /// Eases 0..1 with zero speed at both ends (smoothstep).
        /// </summary>
        public static float SmoothStartEnd(float t)
        {
            t = Mathf.Clamp01(t);
            return t * t * (3f - 2f * t);
        }

        /// <summary>
        /// A jump's height over 0..1: a parabola from 0 up to 1 at the middle and back to 0.
        /// </summary>
        public static float JumpCurve(float t)
        {
            t = Mathf.Clamp01(t);
            return 4f * t * (1f - t);
        }

        /// <summary>
        /// A blink that starts slow and speeds up as timer approaches period; true while the blink
        /// is in its off half.
        /// </summary>
        public static bool SlowToFastBlink(float timer, float period)
        {
            if (period <= 0f)
            {
                return false;
            }
            float t = Mathf.Clamp01(timer / period);
            float cycles = 8f * t * t;
            return Mathf.Repeat(cycles, 1f) >= 0.5f;
        }

        #endregion

        #region Angles

        /// <summary>
        /// The angle wrapped into -180 up to but not including 180 degrees.
        /// </summary>
        public static float NormaliseDegrees180(float degrees)
        {
            return Mathf.Repeat(degrees + 180f, 360f) - 180f;
        }

        /// <summary>
        /// The angle wrapped into 0 up to but not including 360 degrees.
        /// </summary>
        public static float NormaliseDegrees360(float degrees)
        {
            return Mathf.Repeat(degrees, 360f);
        }

        /// <summary>
        /// The shortest signed turn in degrees from one yaw to another, -180..180.
        /// </summary>
        public static float GetMinimumTurn(float fromDegrees, float toDegrees)
        {
            return Mathf.DeltaAngle(fromDegrees, toDegrees);
        }

        /// <summary>
        /// The yaw of a direction on the ground plane, in degrees (0 along +Z, 90 along +X).
        /// </summary>
        public static float CalcAngleXZ(Vector3 direction)
        {
            return Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// A rotation about world up that faces the direction's ground-plane heading; yaw gets
        /// that heading in degrees.
        /// </summary>
        public static Quaternion CalcYawRotation(Vector3 direction, out float yaw)
        {
            yaw = CalcAngleXZ(direction);
            return Quaternion.AngleAxis(yaw, Vector3.up);
        }

        /// <summary>
        /// Picks whichever of the path's two facings (pathYaw or pathYaw + 180) is nearer yaw, so
        /// a 2D character stays on the path axis.
        /// </summary>
        public static float AlignTo2dPath(float yaw, float pathYaw)
        {
            float reverseYaw = pathYaw + 180f;
            return Mathf.Abs(Mathf.DeltaAngle(yaw, pathYaw)) <= Mathf.Abs(Mathf.DeltaAngle(yaw, reverseYaw))
                ? NormaliseDegrees360(pathYaw)
                : NormaliseDegrees360(reverseYaw);
        }

        /// <summary>
        /// True when the two directions, flattened onto the ground plane, are less than maxAngle
        /// degrees apart.
        /// </summary>
        public static bool IsFacingDirectionFlat(Vector3 direction, Vector3 facing, float maxAngle)
        {
            direction.y = 0f;
            facing.y = 0f;
            return Vector3.Angle(direction, facing) < maxAngle;
        }

        /// <summary>
        /// The pitch of the floor along a yaw, in degrees: positive uphill, negative downhill, 0 on
        /// flat ground.
        /// </summary>
        public static float CalcLocalFloorPitch(float yaw, Vector3 floorNormal)
        {
            float yawRadians = yaw * Mathf.Deg2Rad;
            Vector3 forward = new Vector3(Mathf.Sin(yawRadians), 0f, Mathf.Cos(yawRadians));
            return Mathf.Atan2(-Vector3.Dot(floorNormal, forward), floorNormal.y) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// The yaw of a position around an item, in the item's own frame, in degrees (-180..180,
        /// 0 in front).
        /// </summary>
        public static float CalcInteractionAngle(Vector3 position, Transform item)
        {
            Vector3 local = item.InverseTransformPoint(position);
            return Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Which of an item's four sides a position is on: 0 front, 1 right, 2 back, 3 left, each
        /// side spanning 90 degrees.
        /// </summary>
        public static int CalcInteractionSide(Vector3 position, Transform item)
        {
            int side = Mathf.RoundToInt(CalcInteractionAngle(position, item) / 90f);
            return ((side % 4) + 4) % 4;
        }

        #endregion

        #region Vectors and lines

        /// <summary>
        /// The squared length of the vector, of its ground-plane part when ignoreY is set.
        /// </summary>
        public static float SquareMagnitudeVector3(Vector3 vector, bool ignoreY)
        {
            if (ignoreY)
            {
                vector.y = 0f;
            }
            return vector.sqrMagnitude;
        }

        /// <summary>
        /// True when every axis of a and b differs by no more than range.
        /// </summary>
        public static bool CheckAllAxisWithinRange(Vector3 a, Vector3 b, float range)
        {
            return Mathf.Abs(a.x - b.x) <= range && Mathf.Abs(a.y - b.y) <= range && Mathf.Abs(a.z - b.z) <= range;
        }

        /// <summary>
        /// Index of the axis with the largest absolute component: 0 x, 1 y, 2 z.
        /// </summary>
        public static int GetMajorAxis(Vector3 vector)
        {
            float x = Mathf.Abs(vector.x);
            float y = Mathf.Abs(vector.y);
            float z = Mathf.Abs(vector.z);
            if (x >= y && x >= z)
            {
                return 0;
            }
            return y >= z ? 1 : 2;
        }

        /// <summary>
        /// Rounds each axis to the nearest millimetre, dropping float noise from a position.
        /// </summary>
        public static Vector3 RemoveStandardJitter(Vector3 position)
        {
            return new Vector3(
                Mathf.Round(position.x * 1000f) / 1000f,
                Mathf.Round(position.y * 1000f) / 1000f,
                Mathf.Round(position.z * 1000f) / 1000f);
        }

        /// <summary>
        /// The point on the line through a and b nearest to point; with clampToSegment it stays
        /// between a and b.
        /// </summary>
        public static Vector3 NearestPointOnLine(Vector3 a, Vector3 b, Vector3 point, bool clampToSegment = true)
        {
            Vector3 ab = b - a;
            float lengthSqr = ab.sqrMagnitude;
            if (lengthSqr == 0f)
            {
                return a;
            }
            float t = Vector3.Dot(point - a, ab) / lengthSqr;
            if (clampToSegment)
            {
                t = Mathf.Clamp01(t);
            }
            return a + ab * t;
        }

        /// <summary>
        /// The point on the ground-plane line through linePoint along direction nearest to
        /// target, keeping linePoint's height.
        /// </summary>
        public static Vector3 AlignToFlatAxis(Vector3 linePoint, Vector3 direction, Vector3 target)
        {
            direction.y = 0f;
            float lengthSqr = direction.sqrMagnitude;
            if (lengthSqr == 0f)
            {
                return linePoint;
            }
            Vector3 toTarget = target - linePoint;
            toTarget.y = 0f;
            float t = Vector3.Dot(toTarget, direction) / lengthSqr;
            return linePoint + direction * t;
        }

        /// <summary>
        /// Intersects the lines a1-a2 and b1-b2 on the XZ plane (or XY when xz is false). With
        /// limitToSegments both segments must be crossed. On success result gets the two plane
        /// coordinates of the crossing and keeps its third.
        /// </summary>
        public static bool FixedSizeLineIntersection(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2, ref Vector3 result, bool xz, bool limitToSegments)
        {
            Vector2 p1 = xz ? new Vector2(a1.x, a1.z) : new Vector2(a1.x, a1.y);
            Vector2 p2 = xz ? new Vector2(a2.x, a2.z) : new Vector2(a2.x, a2.y);
            Vector2 q1 = xz ? new Vector2(b1.x, b1.z) : new Vector2(b1.x, b1.y);
            Vector2 q2 = xz ? new Vector2(b2.x, b2.z) : new Vector2(b2.x, b2.y);
            if (!IntersectLines(p1, p2, q1, q2, limitToSegments, out Vector2 crossing))
            {
                return false;
            }
            result.x = crossing.x;
            if (xz)
            {
                result.z = crossing.y;
            }
            else
            {
                result.y = crossing.y;
            }
            return true;
        }

        /// <summary>
        /// True when the segments a1-a2 and b1-b2 cross; intersection gets the crossing point.
        /// </summary>
        public static bool FixedSizeLineIntersection(out Vector2 intersection, Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
        {
            return IntersectLines(a1, a2, b1, b2, true, out intersection);
        }

        static bool IntersectLines(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, bool limitToSegments, out Vector2 intersection)
        {
            intersection = Vector2.zero;
            Vector2 r = a2 - a1;
            Vector2 s = b2 - b1;
            float denominator = r.x * s.y - r.y * s.x;
            if (denominator == 0f)
            {
                return false;
            }
            Vector2 qp = b1 - a1;
            float t = (qp.x * s.y - qp.y * s.x) / denominator;
            float u = (qp.x * r.y - qp.y * r.x) / denominator;
            if (limitToSegments && (t < 0f || t > 1f || u < 0f || u > 1f))
            {
                return false;
            }
            intersection = a1 + r * t;
            return true;
        }

        #endregion

        #region Boxes

        /// <summary>
        /// True when the point lies inside the transform's box: its unit cube, scaled, rotated and
        /// placed by the transform.
        /// </summary>
        public static bool PointInOBB(Vector3 point, Transform box)
        {
            Vector3 local = box.InverseTransformPoint(point);
            return Mathf.Abs(local.x) <= 0.5f && Mathf.Abs(local.y) <= 0.5f && Mathf.Abs(local.z) <= 0.5f;
        }

        /// <summary>
        /// True when the point lies inside the box of the given centre, rotation and full size;
        /// closestPoint gets the nearest point of the box (the point itself when inside).
        /// </summary>
        public static bool PointInOBB(Vector3 point, Vector3 centre, Quaternion rotation, Vector3 size, out Vector3 closestPoint)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - centre);
            Vector3 half = size * 0.5f;
            Vector3 clamped = new Vector3(
                Mathf.Clamp(local.x, -Mathf.Abs(half.x), Mathf.Abs(half.x)),
                Mathf.Clamp(local.y, -Mathf.Abs(half.y), Mathf.Abs(half.y)),
                Mathf.Clamp(local.z, -Mathf.Abs(half.z), Mathf.Abs(half.z)));
            closestPoint = centre + rotation * clamped;
            return clamped == local;
        }

        /// <summary>
        /// Separating-axis test of two transforms' boxes (each its unit cube, scaled and placed by
        /// the transform): true when they overlap.
        /// </summary>
        public static bool SAT_OBBvsOBB_OverlapTest(Transform a, Transform b)
        {
            Vector3[] axesA = { a.rotation * Vector3.right, a.rotation * Vector3.up, a.rotation * Vector3.forward };
            Vector3[] axesB = { b.rotation * Vector3.right, b.rotation * Vector3.up, b.rotation * Vector3.forward };
            Vector3 halfA = AbsVector(a.lossyScale) * 0.5f;
            Vector3 halfB = AbsVector(b.lossyScale) * 0.5f;
            Vector3 offset = b.position - a.position;

            List<Vector3> testAxes = new List<Vector3>(15);
            testAxes.AddRange(axesA);
            testAxes.AddRange(axesB);
            for (int i = 0; i < 3; ++i)
            {
                for (int j = 0; j < 3; ++j)
                {
                    Vector3 cross = Vector3.Cross(axesA[i], axesB[j]);
                    if (cross.sqrMagnitude > 1e-8f)
                    {
                        testAxes.Add(cross);
                    }
                }
            }

            foreach (Vector3 axis in testAxes)
            {
                float projectedA = ProjectedRadius(axesA, halfA, axis);
                float projectedB = ProjectedRadius(axesB, halfB, axis);
                if (Mathf.Abs(Vector3.Dot(offset, axis)) > projectedA + projectedB)
                {
                    return false;
                }
            }
            return true;
        }

        static float ProjectedRadius(Vector3[] axes, Vector3 half, Vector3 axis)
        {
            return half.x * Mathf.Abs(Vector3.Dot(axes[0], axis))
                 + half.y * Mathf.Abs(Vector3.Dot(axes[1], axis))
                 + half.z * Mathf.Abs(Vector3.Dot(axes[2], axis));
        }

        static Vector3 AbsVector(Vector3 v)
        {
            return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
        }

        #endregion

        #region Floor

        /// <summary>
        /// Casts down for the floor under position as set out by data; floorY gets the floor
        /// height, or position.y when nothing is found.
        /// </summary>
        public static bool DetectFloor(Vector3 position, out float floorY, DetectFloorData data)
        {
            floorY = position.y;
            if (data == null)
            {
                return false;
            }
            Vector3 origin = position + Vector3.up * data.startUpOffset;
            if (Physics.Raycast(origin, Vector3.down, out RaycastHit hit, data.startUpOffset + data.maxSearchDepth, data.layerMask))
            {
                floorY = hit.point.y;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Casts straight down from position up to searchDepth; groundPoint gets the hit, or
        /// position when nothing is found.
        /// </summary>
        public static bool DetectGroundHeightRayCast(Vector3 position, float searchDepth, int layerMask, out Vector3 groundPoint)
        {
            groundPoint = position;
            if (Physics.Raycast(position, Vector3.down, out RaycastHit hit, searchDepth, layerMask))
            {
                groundPoint = hit.point;
                return true;
            }
            return false;
        }

        #endregion

        #region Animator

        /// <summary>
        /// True when the layer's current state carries the tag.
        /// </summary>
        public static bool CheckAnimatorTag(Animator animator, int layerIndex, string tag)
        {
            if (animator == null)
            {
                return false;
            }
            return animator.GetCurrentAnimatorStateInfo(layerIndex).IsTag(tag);
        }

        /// <summary>
        /// True when the layer's current state has the name; with ignoreWhenInTransition a layer in
        /// transition never counts.
        /// </summary>
        public static bool IsAnimatorInState(Animator animator, int layerIndex, string stateName, bool ignoreWhenInTransition)
        {
            if (animator == null)
            {
                return false;
            }
            if (ignoreWhenInTransition && animator.IsInTransition(layerIndex))
            {
                return false;
            }
            return animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(stateName);
        }

        #endregion

        #region Transforms and cameras

        /// <summary>
        /// Places a pose (whose own local position and rotation are read) under parent.
        /// </summary>
        public static void CalcTransform(Transform parent, Component pose, out Vector3 position, out Quaternion rotation)
        {
            Transform poseTransform = pose.transform;
            if (parent == null)
            {
                position = poseTransform.localPosition;
                rotation = poseTransform.localRotation;
                return;
            }
            position = parent.TransformPoint(poseTransform.localPosition);
            rotation = parent.rotation * poseTransform.localRotation;
        }

        /// <summary>
        /// The world centre and size of an on-screen display: screenPosition is in viewport units
        /// (0..1), screenSize a fraction of the view height and depth the distance from the camera.
        /// </summary>
        public static void CalcWorldPositionAndSize(Camera camera, Vector2 screenPosition, float screenSize, float depth, out Vector3 centre, out float size)
        {
            Transform view = camera.transform;
            float halfHeight = depth * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * camera.aspect;
            centre = view.position + view.forward * depth
                + view.right * ((screenPosition.x * 2f - 1f) * halfWidth)
                + view.up * ((screenPosition.y * 2f - 1f) * halfHeight);
            size = 2f * halfHeight * screenSize;
        }

        /// <summary>
        /// Point index of a sunflower (golden-angle) spiral of totalSteps points, spread to a
        /// radius of distanceMultiplier.
        /// </summary>
        public static Vector2 CalcSunflower(int index, int totalSteps, float distanceMultiplier)
        {
            float goldenAngle = Mathf.PI * (3f - Mathf.Sqrt(5f));
            float radius = totalSteps > 0 ? Mathf.Sqrt((float)index / totalSteps) * distanceMultiplier : 0f;
            float angle = index * goldenAngle;
            return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
        }

        #endregion

        #region Screen rects

        /// <summary>
        /// Screen height over width.
        /// </summary>
        public static float ScreenAspectY()
        {
            return Screen.width > 0 ? (float)Screen.height / Screen.width : 1f;
        }

        /// <summary>
        /// Screen width over height.
        /// </summary>
        public static float ScreenAspectX()
        {
            return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
        }

        /// <summary>
        /// A normalised (0..1) rect scaled to pixels.
        /// </summary>
        public static Rect ConvertToScreenRect(Rect rect)
        {
            return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        }

        /// <summary>
        /// A centred rect (x, y at its centre) turned into a corner rect.
        /// </summary>
        public static Rect ConvertFromCentredRect(Rect rect)
        {
            return new Rect(rect.x - rect.width * 0.5f, rect.y - rect.height * 0.5f, rect.width, rect.height);
        }

        /// <summary>
        /// A corner rect turned into a centred rect (x, y at its centre).
        /// </summary>
        public static Rect ConvertToCentredRect(Rect rect)
        {
            return new Rect(rect.x + rect.width * 0.5f, rect.y + rect.height * 0.5f, rect.width, rect.height);
        }

        /// <summary>
        /// Cell x, y of a gridWidth by gridHeight split of a corner rect.
        /// </summary>
        public static Rect ConvertToGridRect(Rect rect, int gridWidth, int gridHeight, int x, int y)
        {
            float cellWidth = gridWidth > 0 ? rect.width / gridWidth : rect.width;
            float cellHeight = gridHeight > 0 ? rect.height / gridHeight : rect.height;
            return new Rect(rect.x + cellWidth * x, rect.y + cellHeight * y, cellWidth, cellHeight);
        }

        /// <summary>
        /// A centred rect given in 0..1 of the container, placed in the centred container rect.
        /// </summary>
        public static Rect ConvertToContainedRect(Rect rect, Rect container)
        {
            return new Rect(
                container.x + (rect.x - 0.5f) * container.width,
                container.y + (rect.y - 0.5f) * container.height,
                rect.width * container.width,
                rect.height * container.height);
        }

        #endregion

        #region Debug drawing

        /// <summary>
        /// Returns the colour with its alpha replaced.
        /// </summary>
        public static Color MakeColor(this Color colour, float alpha)
        {
            return new Color(colour.r, colour.g, colour.b, alpha);
        }

        /// <summary>
        /// Sets the gizmo colour, keeping the previous one for PopGizmoColour.
        /// </summary>
        public static void PushGizmoColour(Color colour)
        {
            gizmoColours.Push(Gizmos.color);
            Gizmos.color = colour;
        }

        /// <summary>
        /// Restores the gizmo colour saved by the matching PushGizmoColour.
        /// </summary>
        public static void PopGizmoColour()
        {
            if (gizmoColours.Count > 0)
            {
                Gizmos.color = gizmoColours.Pop();
            }
        }

        /// <summary>
        /// An IMGUI box filled with the background colour, with the text over it in the text
        /// colour.
        /// </summary>
        public static void OnGUI_DebugDrawTextBox(Rect rect, string text, Color backgroundColour, Color textColour)
        {
            if (plainWhiteTexture == null)
            {
                plainWhiteTexture = new Texture2D(1, 1);
                plainWhiteTexture.SetPixel(0, 0, Color.white);
                plainWhiteTexture.Apply();
            }
            GUI.DrawTexture(rect, plainWhiteTexture, ScaleMode.StretchToFill, true, 0, backgroundColour, 0, 0);
            Color oldContent = GUI.contentColor;
            GUI.contentColor = textColour;
            GUI.Label(rect, text);
            GUI.contentColor = oldContent;
        }

        #endregion
    }
}
