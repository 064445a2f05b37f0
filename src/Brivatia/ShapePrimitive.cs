/*
 * Base component for trigger shapes: it registers itself with the ShapePrimitive registry, holds
 * string tags and debug colours, and supplies defaults that subclasses override. The base IsInside
 * always returns false but records the tested position and advances a timer that MakeDebugColor
 * uses to pulse alpha. Several geometry queries throw NotImplementedException unless overridden.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Shapes/ShapePrimitive")]
    public class ShapePrimitive : RegisteredObject
    {
        public List<string> tags = new List<string>();
        public enum eTriggerType
        {
            Custom,
            MainPlayerRoot,
            MainPlayerCentreOfMass,
            /// <summary>
            /// Triggered by an entity given by reference or asset tag; only a ShapeCollection, which
            /// is handed the object, can test it, so a lone primitive reports false.
            /// </summary>
            EntityAssetTagId,
        }

        /// <summary>
        /// debugAnimPeriod is the period passed to Utils.Oscillate; debugFlashAlphaRange sets how
        /// far the alpha pulses below 1.
        /// </summary>
        const float debugAnimPeriod = 1.0f;
        const float debugDisabledAlpha = 0.05f;
        const float debugFlashAlphaRange = 0.75f;
        public GizmoDrawing debugGizmo;

        public Color debugInsideDetectedColour = Color.red;
        public Color debugNotInsideColour = Color.white;

        bool debugShowLastDataValid = false;
        Vector3 debugShowLastData = Vector3.zero;
        float debugAnimTimer = 0;

        public bool debugShowWasInside { get; set; }
        public bool debugDotWireframeLines { get; set; }
        
        public ZoneBase ownedByZone { get; set; }

        public override bool DoRegister(bool register)
        {
            return RegisteredObjectManagerSingleton<ShapePrimitive>.Register(this, register);
        }
        /// <summary>
        /// Non-debug calls record the position, clear debugShowWasInside and advance debugAnimTimer
        /// by the frame time, which MakeDebugColor reads; debug calls leave that state untouched.
        /// </summary>
        public virtual bool IsInside(Vector3 position, bool isDebug = false)
        {
            if (isDebug == false)
            {
                debugShowLastDataValid = true;
                debugShowLastData = position;
                debugShowWasInside = false;
                debugAnimTimer += Time.deltaTime;
            }

            return false;
        }

        public virtual bool IsInsideIgnoreY(Vector3 position, bool isDebug = false)
        {
            return IsInside(position, isDebug);
        }

        /// <summary>
        /// Only the two player options are tested, against the player's world position or centre of
        /// mass; Custom, EntityAssetTagId and a missing player all give false.
        /// </summary>
        public virtual bool IsTriggeredBy( eTriggerType option)
        {

            switch (option)
            {

                case eTriggerType.MainPlayerRoot:
                    {
                        return AppManagerSomerville.Helper_PlayerEntity ? IsInside(AppManagerSomerville.Helper_PlayerEntity.WorldPosition) : false;
                    }
                case eTriggerType.MainPlayerCentreOfMass:
                    {
                        return AppManagerSomerville.Helper_PlayerEntity ? IsInside(AppManagerSomerville.Helper_PlayerEntity.CentreOfMass) : false;
                    }
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Returns the position itself when it is inside; for an outside position the base throws,
        /// so a subclass must override this to answer from outside.
        /// </summary>
        public virtual Vector3 GetClosestPoint(Vector3 position)
        {
            if (IsInside(position) == true)
                return position;
            else
                throw new System.NotImplementedException();
        }

        public virtual Vector3 GetClosestPointClampedToBoundary(Vector3 position)
        {
            throw new System.NotImplementedException();
        }

        public virtual float GetClosestDistanceToPerimeter(Vector3 position)
        {
            throw new System.NotImplementedException();
        }

        public virtual Vector3 Center()
        {
            return transform.position;
        }

        public virtual Vector3 GetNormal(Vector3 position)
        {
            return (position - transform.position).normalized;
        }



        public virtual void GetBoundryWorldPositions(ref Vector3 upperRight, ref Vector3 upperLeft, ref Vector3 lowerRight, ref Vector3 lowerLeft, bool XZ = true)
        {
            throw new System.NotImplementedException();
        }
        public virtual Bounds GetWorldSpaceBounds()
        {
            throw new System.NotImplementedException();
        }

        public virtual bool IntersectRay(Ray ray, out float distance)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Tests from both sides: this shape's closest point to the other's origin must lie inside
        /// the other, or the reverse. With the base GetClosestPoint this throws unless the tested
        /// origin already lies inside.
        /// </summary>
        public virtual bool Overlaps(ShapePrimitive shape)
        {
            var closestPosition = GetClosestPoint(shape.transform.position);
            if (shape.IsInside(closestPosition))
                return true;
            var closestPosition2 = shape.GetClosestPoint(transform.position);
            if (IsInside(closestPosition2))
                return true;
            return false;
        }
        /// <summary>
        /// Only a shape owned by a CameraZoneBase changes, taking that zone's blend colour as its
        /// not-inside colour.
        /// </summary>
        public virtual void DoDebugDrawShape(Color colour)
        {

            if (ownedByZone == null || (ownedByZone as CameraZoneBase) == null)
                return;
            CameraZoneBase zone = ownedByZone as CameraZoneBase;

            debugNotInsideColour = zone.BlendCameraVolumesColour;
        }

        /// <summary>
        /// Alpha stays 1 until a non-debug IsInside call; afterwards the first line maps an
        /// oscillator value v to (v + 1) / 2 and the second maps a to 0.25 + 0.75a, so a = 0 gives
        /// 0.25 and a = 1 gives 1.
        /// </summary>
        public Color MakeDebugColor(Color input)
        {
            float alpha = 1.0f;
            if (debugShowLastDataValid == true)
            {
                alpha = (Utils.Oscillate(debugAnimTimer, debugAnimPeriod) + 1) * 0.5f;
                alpha = alpha * debugFlashAlphaRange + (1.0f - debugFlashAlphaRange);
            }
            return Utils.MakeColor(input, alpha);
        }

        public bool HasTag(string tag)
        {
            return tags.Contains(tag);
        }
        /// <summary>
        /// The parameter hides the tags field, so each entry of the argument is looked up in the
        /// field; an empty argument returns false.
        /// </summary>
        public bool HasTag(List<string> tags)
        {
            for (int i = 0; i < tags.Count; i++)
            {
                if (HasTag(tags[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Measures this shape's position in the facing transform's frame; distanceInto is half the
        /// local Z scale minus the forward offset, so a scale of 10 and an offset of 2 give
        /// distanceInto 3 and distanceFromEnd 7.
        /// </summary>
        public void GetLocalPosition(Transform facing, out float distanceInto, out float right, out float up, out float distanceFromEnd)
        {
            Vector3 relativePos = transform.position - facing.position;
            relativePos = Quaternion.Inverse(facing.rotation) * relativePos;

            distanceInto = transform.localScale.z * 0.5f - relativePos.z;
            distanceFromEnd = transform.localScale.z - distanceInto;
            right = relativePos.x;
            up = relativePos.y;
        }
    }
}
