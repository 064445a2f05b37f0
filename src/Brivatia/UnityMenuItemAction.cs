/*
 * Adds no members and serves as the common base of the click and slider menu actions.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace brivatia
{
    public class UnityMenuItemAction : UnityMenuItem
    {
        
    }
}
