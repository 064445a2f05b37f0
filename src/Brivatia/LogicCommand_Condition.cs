/*
 * Base class for conditions. EndState is overridden to do nothing when the state ends.
 */
namespace brivatia
{
    public abstract class LogicCommand_Condition : LogicCommand
    {
        public override void EndState()
        {
        }
    }
}
