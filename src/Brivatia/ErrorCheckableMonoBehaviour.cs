using UnityEngine;

namespace brivatia {
	// Derive from this class to be part of the engine error checker that can be activated from
	// the inspector
	public class ErrorCheckableMonoBehaviour : MonoBehaviour {
        // override this to do additional checking and return results
        // info should be set by any logged errors that occurs in all the derived classes
        // but the first non-zero result will be returned...
        public virtual int DebugCheckForErrors( out string info ) {
            // Zero means no errors; a derived class returns non-zero and fills info.
            info = "no errors found";

            return 0;
        }
	}		
}
