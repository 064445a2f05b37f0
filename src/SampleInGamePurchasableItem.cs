/*
 * Exposes UI Text fields for an item's title, price and ownership, plus a public Purchase entry
 * point.
 */
using UnityEngine;
using UnityEngine.UI;
using Microsoft.Xbox.Gdk;
using GdkHelper = Microsoft.Xbox.Gdk.Helpers;

public class SampleInGamePurchasableItem : MonoBehaviour
{
    public Text titleUIElement;
    public Text priceUIElement;
    public Text ownedUIElement;

    public void Purchase()
    {
    }
}
