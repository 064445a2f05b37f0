/*
 * Gathers the `GameProgressionReloadPoint` components under this object into a cached list and
 * looks them up by developer name or by scene. Name lookup reuses the cache. Scene lookups and the
 * debug listing rescan the children on every call. Name lookup also keeps one reload point
 * component on the app manager singleton's object. It fills that component from the initial scene
 * or from the linear scene list when no child matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class GameProgressionDefinition : MonoBehaviour
    {
        public string debugName = "";

        /// <summary>
        /// Not serialized, so it starts null after load and the first `GetReloadPoints` call fills
        /// it.
        /// </summary>
        [NonSerialized] private List<GameProgressionReloadPoint> _cachedPoints;

        /// <summary>
        /// Returns the cached list itself, not a copy, so a caller that changes it changes the
        /// cache. Passing `force` rescans the children into a new list.
        /// </summary>
        public List<GameProgressionReloadPoint> GetReloadPoints(bool force = false)
        {
            if (_cachedPoints == null || force)
            {
                _cachedPoints = new List<GameProgressionReloadPoint>();
                _cachedPoints.AddRange(GetComponentsInChildren<GameProgressionReloadPoint>());
            }

            return _cachedPoints;
        }

        /// <summary>
        /// Rescans, then returns a separate copy that callers may change freely.
        /// </summary>
        public List<GameProgressionReloadPoint> DebugGetAllJumpStageNames()
        {
            List<GameProgressionReloadPoint> reloadPoints = new List<GameProgressionReloadPoint>();

            GetReloadPoints(true);
            if (_cachedPoints != null)
                reloadPoints.AddRange(_cachedPoints);

            return reloadPoints;
        }

        /// <summary>
        /// Resolution order: a null or empty name gives the singleton point set to the initial
        /// scene. Otherwise a child whose `developerName` matches wins. Failing that, a
        /// linear-scene entry whose `SceneName` matches fills the singleton point. Anything else
        /// gives null. The singleton point is one shared component overwritten by each call, so an
        /// earlier result can change.
        /// </summary>
        public GameProgressionReloadPoint FindReloadPoint(string developerName)
        {
            // NOTE: this is looking for the reloadepoint or atleast creating it if it wants the first scene

            GetReloadPoints(false);

            // The component is fetched or added before the name is examined, so it exists on the
            // singleton even when null is returned.
            GameProgressionReloadPoint point = AppManagerSomerville.singleton.GetComponent<GameProgressionReloadPoint>();
            
            if (point == null)
            {
                point = AppManagerSomerville.singleton.gameObject.AddComponent<GameProgressionReloadPoint>();
            }

            if (_cachedPoints != null)
            {
                if (string.IsNullOrEmpty(developerName))
                {
                    point.mainScene = AppManagerSomerville.MasterGameDefinition.currentSettings.initialGameScene.mainSceneFile;
                    return point;
                }

                // Children are checked before the scene list, so an authored point overrides the
                // generated one for the same name.
                for (int i = 0; i < _cachedPoints.Count; ++i)
                {
                    GameProgressionReloadPoint check = _cachedPoints[i];
                    if (developerName.Equals(check.developerName))
                    {
                        return check;
                    }
                }

                for (int i = 0; i < AppManagerSomerville.MasterGameDefinition.currentSettings.LinearSceneArray.Count; ++i)
                {
                    SceneDefinition scene = AppManagerSomerville.MasterGameDefinition.currentSettings.LinearSceneArray[i];
                    if (scene.mainSceneFile.SceneName.Equals(developerName))
                    {
                        point.mainScene = scene.mainSceneFile;
                        // Fills the shared point from the matching scene and flags it as generated
                        // rather than authored.
                        point.IsEditorGeneratedReloadPoint = true;
                        point.developerName = scene.mainSceneFile.SceneName;
                        return point;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first match in `GetComponentsInChildren` order. The `point &amp;&amp;` test
        /// skips components that Unity reports as destroyed.
        /// </summary>
        public GameProgressionReloadPoint FindReloadPoint(StreamableScene scene)
        {
            GetReloadPoints(true);

            if (_cachedPoints != null)
            {
                for (int i = 0; i < _cachedPoints.Count; ++i)
                {
                    GameProgressionReloadPoint point = _cachedPoints[i];
                    if (point && point.mainScene == scene)
                    {
                        return point;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same match as the single-result lookup, but collects every hit and returns an empty list
        /// when none match.
        /// </summary>
        public List<GameProgressionReloadPoint> FindAllReloadPointsForScene(StreamableScene scene)
        {
            List<GameProgressionReloadPoint> foundPoints = new List<GameProgressionReloadPoint>();

            GetReloadPoints(true);

            if (_cachedPoints != null)
            {
                for (int i = 0; i < _cachedPoints.Count; ++i)
                {
                    GameProgressionReloadPoint point = _cachedPoints[i];
                    if (point && point.mainScene == scene)
                    {
                        foundPoints.Add(point);
                    }
                }
            }

            return foundPoints;
        }
    }
}
