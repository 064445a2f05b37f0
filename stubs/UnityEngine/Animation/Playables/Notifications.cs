// Stands in for the Unity engine (UnityEngine.Playables.INotification, INotificationReceiver): a notification sent
// from a playable to the receivers on the bound object.
namespace UnityEngine.Playables
{
    public interface INotification
    {
        PropertyName id { get; }
    }

    public interface INotificationReceiver
    {
        void OnNotify(Playable origin, INotification notification, object context);
    }
}
