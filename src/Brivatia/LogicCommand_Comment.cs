/*
 * An editor note in a command list. Running it finishes at once and does nothing.
 */
using UnityEngine;

namespace brivatia {
    public class LogicCommand_Comment : LogicCommand_Action {
        [Multiline]
        public string text;

        public override bool DoneExecuting() {
            return true;
        }
    }
}
