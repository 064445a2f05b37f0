/*
 * Saves a screenshot named Screentest at twice the screen resolution when Space is pressed.
 */
using UnityEngine;

public class TakeScreenshot : MonoBehaviour
{
    void Start()
    {
        
    }
    
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            ScreenCapture.CaptureScreenshot("Screentest", 2);
        }
    }
}
