/*
 * A carry item that, when released inside the destination zone, hides itself and shows endItem; rb
 * must be assigned, since its position is read here without a check.
 */
using UnityEngine;

namespace brivatia {
    public class CarryItemDestination : CarryItem
    {
        [SerializeField] ZoneBase destination = default;
        [SerializeField] GameObject endItem = default;

        public override void Release()
        {
            base.Release();

            if (destination.IsInside(rb.transform.position))
            {
                gameObject.SetActive(false);
                endItem.SetActive(true);
            }
        }
    }
}
