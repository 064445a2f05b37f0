/*
 * Empty asset type; EventManager uses each asset's name as the event's key.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "EventData", menuName = "Events/CreateEvent", order = 1)]
public class EventData : ScriptableObject
{
    
}
