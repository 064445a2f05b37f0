/*
 * A component set to run in edit mode that only declares inspector settings: a scene name, an
 * activation flag, a base-scene flag, a snapshot flag and two GameObject lists, plus a private
 * GameObject-to-bool dictionary and a last-state flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [ExecuteInEditMode]
    public class EditorSceneSetup : MonoBehaviour
    {
        public string sceneName = "";
        [Header("Set this to activate this scene")]
        public bool activeInEditor = false;
        [Header("Do we want to load a base scene too?")]
        public bool useScene = false;
        [Header("Set this to force the component to snapshot the current settings for objects we mention")]
        public bool forceResetOriginalStatus = false;
        [Header("Add objects we want to force on and off when this is activeInEditor")]
        public List<GameObject> enabledList;
        public List<GameObject> disabledList;
  
        Dictionary<GameObject, bool> originalStates = new Dictionary<GameObject, bool>();

        bool lastState = false;
    }
}
