/*
 * Contract for running behaviours and stopping them, all at once or only those of one
 * AIControlBox.
 */
namespace brivatia
{
    public interface AIControllable {
        bool IsRunning();
        void StopAllBehaviours();
        bool IsBoxRunning(AIControlBox controlBox);
        void StopBehavioursFromBox(AIControlBox controlBox);
    }
}
