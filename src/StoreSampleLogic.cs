/*
 * Holds an item prefab reference and a canvas Transform, and exposes ShowDLC as a public entry
 * point.
 */
using UnityEngine;
using Microsoft.Xbox.Gdk;
using GdkHelper = Microsoft.Xbox.Gdk.Helpers;

public class StoreSampleLogic : MonoBehaviour
{
    public GameObject inGamePurchasableItemPrefab;
    public Transform canvasTransform;

    void Start()
    {
    }

    public void ShowDLC()
    {
    }
}
