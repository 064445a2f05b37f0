// Stands in for the Timeline package (UnityEngine.Timeline.ITimeControl): a component a control track drives in
// time; nothing drives it here.
namespace UnityEngine.Timeline
{
    public interface ITimeControl
    {
        void SetTime(double time);
        void OnControlTimeStart();
        void OnControlTimeStop();
    }
}
