/*
 * A charge item with no behaviour of its own; it acts exactly like RedChargeItem.
 */
using UnityEngine;

namespace brivatia
{
    public class RedChargeItemRope : RedChargeItem
    {

    }
}
