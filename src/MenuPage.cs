/*
 * A menu page whose visibility follows wantedOn, a lerped value targeted at 1 to open and 0 to
 * close. Input is accepted only once both the current value and the target are exactly 1, and the
 * GameObject deactivates once both reach 0. OnInitialise must run before Update because it creates
 * the item list. Up and down move a clamped selection, and any other input goes to the selected
 * item.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuPage : MonoBehaviour
{
    private List<MenuPageItem> items;


    public LerpableValue wantedOn;

    /// <summary>
    /// Starts at 0, the first item in hierarchy order.
    /// </summary>
    private int currentItemIndex;

    public virtual void OnInitialise()
    {
        items = new List<MenuPageItem>();
        // Includes inactive children; hierarchy order becomes navigation order.
        MenuPageItem[] itemsInChildren = GetComponentsInChildren<MenuPageItem>(true);
        foreach(MenuPageItem myItem in itemsInChildren)
        {
            items.Add(myItem);
            myItem.OnInitialise(this);
        }
    }

    public virtual void OnRequestOpen()
    {
        wantedOn.TargetValue = 1.0f;

        gameObject.SetActive(true);
    }

    public virtual void OnRequestClose()
    {
        wantedOn.TargetValue = 0.0f;
    }

    public bool IsFullyActive
    {
        get
        {
            return wantedOn.currentValue == 1.0f && wantedOn.TargetValue == 1.0f;
        }
    }

    private void Update()
    {
        if(wantedOn.currentValue == 0.0f && wantedOn.TargetValue == 0.0f)
        {
            // Once deactivated, Update stops running, so reopening depends on OnRequestOpen
            // calling SetActive(true).
            gameObject.SetActive(false);
            return;
        }

        float elapsed = Time.deltaTime;

        for(int i=0; i<items.Count; ++i)
        {
            items[i].OnUpdate(elapsed, i == currentItemIndex);
        }
    }

    public virtual void OnInput(MenuInput input)
    {
        if(!IsFullyActive)
        {
            return;
        }
        if(input.up || input.down)
        {
            currentItemIndex += input.up ? -1 : 1;
            // Example: with 3 items, up at 0 stays at 0 and down at 2 stays at 2; with no items
            // the range check below still blocks any item access.
            currentItemIndex = Mathf.Clamp(currentItemIndex, 0, items.Count - 1);
        }

        else
        {
            // Left, right and trigger go only to the selected item.
            if(currentItemIndex >= 0 && currentItemIndex < items.Count)
            {
                items[currentItemIndex].OnInput(input);
            }
        }
    }

    public int FindItem(MenuPageItem item)
    {
        for(int i=0; i<items.Count; ++i)
        {
            if(item == items[i])
            {
                return i;
            }
        }
        // -1 means not found, which TrySelectItem ignores.
        return -1;
    }

    public void TrySelectItem(MenuPageItem item)
    {
        int index = FindItem(item);
        if(index >= 0)
        {
            currentItemIndex = index;
        }
    }
}
