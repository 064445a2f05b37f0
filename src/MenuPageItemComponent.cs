/*
 * Base input handler for a menu item: returning true stops later components from seeing the input,
 * and the default handles nothing.
 */
using UnityEngine;

public class MenuPageItemComponent : MonoBehaviour
{
    public virtual bool OnInput(MenuPageItem owningItem, MenuInput input)
    {
        return false;
    }
}
