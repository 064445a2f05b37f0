namespace brivatia
{
    /// <summary>
    /// Singleton registry of all IKTouchableBase instances that have registered; the feature detector
    /// of an on-foot character offers its hands to each of them.
    /// </summary>
    public class IKTouchableManager : RegisteredObjectManagerSingleton<IKTouchableBase>
    {

    }
}
