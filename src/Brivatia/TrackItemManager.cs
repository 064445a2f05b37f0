using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{

    public class TrackItem : MonoBehaviour
    {
        public float avoidanceRadius = 1.0f;

        public Transform optionalParentTransform;

        [HeaderAttribute("If this is attached to an interactable item then connect it here - that way we know who has priority")]

        public CharacterItemInteractionBase owningInteraction;

        [HeaderAttribute("How we are attached to the path")]
        public RestrictToPath restrictToPath;

        // get what should track
        public Transform PositionTracker => (optionalParentTransform) ? optionalParentTransform : this.transform;

        void OnValidate()
        {
            if (restrictToPath == null)
            {
                // The path constraint is filled in automatically from children when left empty.
                restrictToPath = GetComponentInChildren<RestrictToPath>();
            }
        }

        // being used for something
        public bool CanMoveFreely => owningInteraction == null || owningInteraction.IsInUse != true;
    }

    /// <summary>
    /// Keeps active items on a path from overlapping by pushing them apart, starting from the item
    /// in use.
    /// </summary>
    public class TrackItemManager : MonoBehaviour
    {
        // add objects that will be on the track (These objects will be sorted for the successive order of the track) 
        [HeaderAttribute("Assumes items are in track position order - and that this will not change")]
        public List<Object> itemsOnTrack;

        // just an instance of the items queried
        List<TrackItem> allPossibleItems;

        // the path
        public PathBase path;

        public Vector3 itemOrderDirection = Vector3.right;

        List<TrackItem> activeItems = new List<TrackItem>();


        void Initialise()
        {
            allPossibleItems = new List<TrackItem>();

            // resolve item ITEMS
            for (int cc = 0; cc < itemsOnTrack.Count; cc++)
            {
                var ti = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<TrackItem>(itemsOnTrack[cc]);
                if (ti)
                {
                    // add to list of POSSIBLE track items
                    allPossibleItems.Add(ti);
                }
            }
        }

        TrackItem GetActiveItem(int idx)
        {
            if (idx >= 0 && idx < activeItems.Count)
                return activeItems[idx];

            return null;
        }


        void Update()
        {
            if (!AppManagerSomerville.IsGameReady)
                return;

            // The list is resolved again whenever its size differs from itemsOnTrack. If an entry
            // never resolves, this runs every frame.
            if (allPossibleItems == null || allPossibleItems.Count != itemsOnTrack.Count)
                Initialise();


            // for each item, restrict to path 
            activeItems.Clear();
            for (int cc = 0; cc < allPossibleItems.Count; cc++)
            {
                var item = allPossibleItems[cc];
                // Inactive items are dropped, so indices here are positions among active items
                // only. They do not match itemsOnTrack.
                if (item && item.gameObject.activeInHierarchy)
                {
                    activeItems.Add(item);
                }
            }

            // how to manage collisions
            // option 1. we can START at the FIRST ITEM IN USE. We can then work 'backwards' and 'forwards' MAKING SURE that all the collidables are avoiding eachother


            // OPTION 1 - ok so we cycle through every item in HANDS OF ANY TYPE. 
            // we start at the first item in our hands and work INWARDS saying 'if you are intersecting recurse' -> 

            // simple version:
            // calculate first item in hands
            // calculate intersections. 
            // FROM the first item in hands to the clipping item, we mod the position of the item based on + or - direction

            // find the first colliding item base on first
            int firstItemInUse = activeItems.Count / 2;
            for (int cc = 0; cc < activeItems.Count; cc++)
            {
                // get item
                TrackItem item = activeItems[cc];

                // if user has control then set as master item
                if (item && !item.CanMoveFreely)
                {
                    firstItemInUse = cc;
                    break;
                }
            }

            // now process from this item - either pushing forward or backwards until we either hit the start or the end!!!

            // we can return if the item is clipping either the END or THE START
            AlignToMasterItem(firstItemInUse, out var clippedAtStart, out var clippedAtEnd);

            // If pushing clipped the path at one end, a second pass is anchored at that end item
            // so its neighbours are pushed back the other way.
            if (clippedAtStart)
            {
                // try  aling at the end point - so we can push BACK the other way :D
                AlignToMasterItem(0, out var clippedAtStart2, out var clippedAtEnd2);
            }
            else if (clippedAtEnd)
            {
                // try  aling at the end point - so we can push BACK the other way :D
                AlignToMasterItem(activeItems.Count - 1, out var clippedAtStart2, out var clippedAtEnd2);
            }

        }

        // serach forward AND backwards - item order in the list MUST correspond to item order on the path!!!
        void AlignToMasterItem(int master_item_index, out bool clippedAtStart, out bool clippedAtEnd)
        {
            clippedAtStart = false;
            clippedAtEnd = false;

            // serach forward AND backwards - item order in the list MUST correspond to item order on the path!!!
            for (int a = master_item_index, b = master_item_index; a >= 0 || b < activeItems.Count; a--, b++)
            {
                // get two consectutive items
                var itemA = GetActiveItem(a);
                // The item nearer the anchor stays fixed, and its outer neighbour is pushed away
                // from it.
                var itemMaster = GetActiveItem(a - 1);

                if (DoAvoidance(itemMaster, itemA, -itemOrderDirection))
                {
                    // A clip is reported as a start or end clip only when the pushed item is the
                    // first or last active item.
                    if (a - 1 == 0)
                        clippedAtStart = true;
                }

                // repeat for other loop...8)
                itemA = GetActiveItem(b);
                itemMaster = GetActiveItem(b + 1);

                if (DoAvoidance(itemMaster, itemA, itemOrderDirection))
                {
                    // check if we exceed start or end
                    if (b + 1 == activeItems.Count - 1)
                        clippedAtEnd = true;
                }
            }
        }


        /// <summary>
        /// Returns true if avoided and a path clipping was detected
        /// </summary>
        /// <param name="item"></param>
        /// <param name="item_planted"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        bool DoAvoidance(TrackItem item, TrackItem item_planted, Vector3 direction)
        {
            // avoidance 
            if (item && item_planted)
            {
                // Distance is measured between the item transforms, but the push is applied to
                // PositionTracker, which may be a parent.
                var distvec = item_planted.transform.position - item.transform.position;

                // item planted stays in place - item itself may be forced to slide down a spline
                float dist = distvec.magnitude;

                float radiiSum = item_planted.avoidanceRadius + item.avoidanceRadius;
                if (dist < radiiSum)
                {
                    // displace forward
                    float overlapsum = radiiSum - dist;
                    // Moves along the order direction by the overlap. For radii 1 and 1 at a
                    // distance of 1.5, that is 0.5.
                    item.PositionTracker.position += direction * overlapsum;

                    // re-constrain to spline:
                    if (item && item.restrictToPath)
                    {
                        // Snaps the pushed item back onto its path. A clip means the path end
                        // stopped it.
                        item.restrictToPath.DoManualUpdate(out bool updated, out bool clipped);
                        if (clipped)
                        {
                            // cannot resolve - spline clipping
                            // end the loop
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
