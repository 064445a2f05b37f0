/*
 * Registry singleton for TargetBase objects, with no behaviour of its own.
 */
namespace brivatia
{
    public class TargetManager : RegisteredObjectManagerSingleton<TargetBase>
    {

    }
}
