/*
 * Asks the GDK helpers to unlock achievement "1", then shows a progress message in the output
 * text.
 */
using Microsoft.Xbox.Gdk;
using UnityEngine;
using UnityEngine.UI;

public class UnlockAchievementSampleLogic : MonoBehaviour
{
    public Text output;

    public void UnlockAchievement()
    {
        Microsoft.Xbox.Gdk.Helpers.UnlockAchievement("1");
        output.text = "Unlocking achievement...";
    }
}
