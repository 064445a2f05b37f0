using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    //originally implemented just to query levels, but might be useful to keep as a working example
    public class RecursiveThing
    {
        //walk the whole tree and count them
        public int CountFamilyValue()
        {
            // Each node's value is added before its children's. myChildren must not be null, so a
            // leaf needs an empty array.
            int ourValue = this.myValue;
            foreach (RecursiveThing child in myChildren)
            {
                ourValue += child.CountFamilyValue();
            }

            return ourValue;
        }

        //collect the whole tree along with the depth of each item
        private void FindAllChildren(int depth, ref List<RecursiveThing> childrenFound, ref List<int> childrensDepth)
        {
            // Pre-order: a node is added before its children. childrensDepth stays parallel to
            // childrenFound, index for index.
            childrenFound.Add(this);
            childrensDepth.Add(depth);

            foreach (RecursiveThing child in myChildren)
            {
                child.FindAllChildren(depth + 1, ref childrenFound, ref childrensDepth);
            }
        }

        public int myValue;
        public RecursiveThing myParent;
        public RecursiveThing[] myChildren;
    }
}
