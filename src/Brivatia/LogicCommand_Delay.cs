/*
 * A condition that passes once delay seconds of frame time have built up.
 */
namespace brivatia
{
    public class LogicCommand_Delay : LogicCommand_Condition
    {
        public float delay = 1.0f;
        
        private float timer;

        public override bool DoneExecuting()
        {
            timer += UnityEngine.Time.deltaTime;
            bool _done =  timer >= delay;
            if (_done)
            {
                // Cleared on success, so the same command times a fresh delay when it runs again.
                timer = 0;
            }
            return _done;
        }

		public override void Reset() {
			timer = 0;
		}

        public override string DebugTextInfo()
        {
            return "Wait " + delay.ToString() + " seconds";
        }
    }
}
