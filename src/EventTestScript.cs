/*
 * On Start, creates a runtime event named "TestEvent1", registers two logging methods with no
 * sender, and fires the event. The two messages are logged in the order the methods were
 * registered.
 */
using UnityEngine;

public class EventTestScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        EventData ed = EventManager.CreateEventData("TestEvent1");
        EventManager.AddEventListener(ed, ExampleFunc1);
        EventManager.AddEventListener(ed, ExampleFunc2);
        // No listener is tied to this object, so only the combined any-sender delegate under key 0
        // runs.
        EventManager.FireEvent(gameObject, ed);
    }

    void ExampleFunc1()
    {
        Debug.Log("Executing ExampleFunc1()");
    }

    void ExampleFunc2()
    {
        Debug.Log("Executing ExampleFunc2()");
    }
}
