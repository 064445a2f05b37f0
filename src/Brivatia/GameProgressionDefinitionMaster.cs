/*
 * Holds the game's progress sections in play order, plus exclusive marker groups and extra
 * markers, and answers questions about them. EntireProgress builds a list of every marker
 * reachable from the sections' reload points, the exclusive groups and the editor list, with each
 * marker listed once. It builds that list only once and keeps it until OnValidate clears it.
 * Reload point queries walk the definitions in list order, so a point's place in that walk is its
 * place in the game. OnProgressSetCheckExclusivity takes a marker and unsets, through the given
 * status, every other marker that shares an exclusive group with it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class GameProgressionDefinitionMaster : MonoBehaviour
    {
        [Header ("This lists the progress sections in game order")]
        public List<GameProgressionDefinition> definitions;

        [Header ("Add exclusive progress groups here")]
        public List<GameProgressionExclusiveGroup> exclusiveGroups;

        [Header ("If you have progress that isn't used in reload scenes but you want to use it in the favourites editor then add it here")]
        public List<GameProgressionMarker> addToEditorList;

        void OnValidate ()
        {
            // Clearing the cache makes the next EntireProgress read rebuild from the edited lists,
            // so markers added in the inspector show up in FindProgressNamed.
            cachedEntireProgress = null;
        }

        #region Gather all progress Helpers

        /// <summary>
        /// Null means not built yet. AddUniqueItem writes straight into this field, so it only
        /// works while EntireProgress has the list allocated.
        /// </summary>
        List<GameProgressionMarker> cachedEntireProgress = null;

        public List<GameProgressionMarker> EntireProgress
        {
            get
            {
                if (cachedEntireProgress == null)
                {
                    // This list must exist before AddUniqueItems runs, because AddUniqueItem adds
                    // to this field directly.
                    cachedEntireProgress = new List<GameProgressionMarker> ();

                    foreach (var d in definitions)
                    {
                        {
                            // This call passes true, while every other query in this class passes
                            // false. What the flag changes is decided inside
                            // GameProgressionDefinition.
                            var reloadPoints = d.GetReloadPoints (true);

                            foreach (var r in reloadPoints)
                            {
                                AddUniqueItems (r.markersAlreadySet);
                            }
                        }
                    }

                    // Markers are inserted in this order: section markers, then group markers,
                    // then the editor list. A marker found again later keeps its first position.
                    foreach (var g in exclusiveGroups)
                    {
                        AddUniqueItems (g.group);
                    }

                    AddUniqueItems (addToEditorList);
                }

                return cachedEntireProgress;
            }
        }

        /// <summary>
        /// A linear search by Unity object name that returns the first match in EntireProgress
        /// order, or null if none matches. If two markers are both named "X", the one inserted
        /// earlier wins.
        /// </summary>
        public GameProgressionMarker FindProgressNamed (string name)
        {
            var entireProgress = EntireProgress;
            for (var i = 0; i < entireProgress.Count; i++)
            {
                if (name.Equals (entireProgress[i].name))
                {
                    return entireProgress[i];
                }
            }

            return null;
        }

        void AddUniqueItem (GameProgressionMarker item)
        {
            // Null entries in inspector lists are skipped. Contains keeps each marker once, so a
            // marker that is in both a reload point and a group is listed once.
            if (item != null)
            {
                if (!cachedEntireProgress.Contains (item))
                {
                    cachedEntireProgress.Add (item);
                }
            }
        }

        void AddUniqueItems (List<GameProgressionMarker> markers)
        {
            foreach (var m in markers)
            {
                AddUniqueItem (m);
            }
        }
        #endregion

        #region Reload point gathering and helpers

        /// <summary>
        /// Joins each definition's reload points in definition order. Nothing is removed, so a
        /// point returned by two definitions appears twice.
        /// </summary>
        public List<GameProgressionReloadPoint> GatherAllReloadPoints ()
        {
            var allReloadPoints = new List<GameProgressionReloadPoint> ();

            foreach (var d in definitions)
            {
                allReloadPoints.AddRange (d.GetReloadPoints (false));
            }

            return allReloadPoints;
        }

        /// <summary>
        /// Returns the ordered prefix ending at reloadPoint. Example: with definitions A [a1, a2]
        /// and B [b1], passing b1 gives [a1, a2, b1], and passing a1 gives [a1].
        /// </summary>
        public List<GameProgressionReloadPoint> FindAllReloadPointsUpToAndIncluding (GameProgressionReloadPoint reloadPoint)
        {
            var matchedPoints = new List<GameProgressionReloadPoint> ();
            if (reloadPoint)
            {
                for (var definitionCounter = 0; definitionCounter < definitions.Count; definitionCounter++)
                {
                    var reloadPoints = definitions[definitionCounter].GetReloadPoints (false);
                    for (var reloadPointCounter = 0; reloadPointCounter < reloadPoints.Count; reloadPointCounter++)
                    {
                        var rp = reloadPoints[reloadPointCounter];

                        matchedPoints.Add (rp);

                        if (rp == reloadPoint)
                        {
                            return matchedPoints;
                        }
                    }
                }
            }

            // Reached only when reloadPoint is null or was never matched. Clearing drops the
            // points gathered so far, so the caller gets an empty list rather than every point.
            matchedPoints.Clear ();

            return matchedPoints;
        }
        #endregion

        #region Progress Markers and Exclusion Groups

        /// <summary>
        /// Example: for group [M1, M2, M3] and marker M2, M1 and M3 are unset. If the marker is in
        /// several groups, each group is cleared. If it is in no group, nothing happens.
        /// </summary>
        public void OnProgressSetCheckExclusivity (MasterGameStatus status, GameProgressionMarker marker)
        {
            foreach (var g in exclusiveGroups)
            {
                if (g.group.Contains (marker))
                {
                    foreach (var go in g.group)
                    {
                        if (go != marker)
                        {
                            status.UnsetGameProgress (go);
                        }
                    }
                }
            }
        }

        #endregion

        #region Helper methods

        public GameProgressionReloadPoint FindNamedReloadPoint (string reloadPointName)
        {
            for (var definitionCounter = 0; definitionCounter < definitions.Count; definitionCounter++)
            {
                var def = definitions[definitionCounter];
                def.GetReloadPoints (false);
                var found = def.FindReloadPoint (reloadPointName);
                // The first definition in list order that finds the name supplies the result, so a
                // name found in two definitions resolves to the earlier one.
                if (found)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Is this reload point before or after another reload point
        /// -1 means reloadPointName is before [compareTo]
        /// 1 means reloadPointName is after [compareTo]
        /// 0 means reloadPointName is the same as [compareTo]
        /// </summary>
        /// <param name="reloadPointName"></param>
        /// <param name="compareTo"></param>
        /// <returns></returns>
        public int CompareReloadPointsPositions (string reloadPointName, string compareTo)
        {
            // A null or empty name counts as before compareTo and returns -1 without logging.
            if (string.IsNullOrEmpty (reloadPointName))
            {
                return -1;
            }

            for (var definitionCounter = 0; definitionCounter < definitions.Count; definitionCounter++)
            {
                var def = definitions[definitionCounter];
                def.GetReloadPoints (false);
                var foundReloadPoint = def.FindReloadPoint (reloadPointName);
                if (foundReloadPoint)
                {
                    // The name is resolved in the earliest definition that has it, and the
                    // comparison is handed to the overload that takes the resolved point.
                    return CompareReloadPointsPositions (foundReloadPoint, compareTo);
                }
            }

            // An unknown name logs an error and returns 0, which is also the value for the same
            // position, so callers cannot tell the two apart by the result alone.
            Debug.LogError ("Reload Point not found: " + reloadPointName);
            return 0;
        }

        /// <summary>
        /// Is this reload point before or after another reload point
        /// -1 means reloadPoint is before [compareTo]
        /// 1 means reloadPoint is after [compareTo]
        /// 0 means reloadPoint is the same as [compareTo]
        /// </summary>
        /// <param name="reloadPoint"></param>
        /// <param name="compareTo"></param>
        /// <returns></returns>
        public int CompareReloadPointsPositions (GameProgressionReloadPoint reloadPoint, string compareTo)
        {
            // Definitions that come before the one holding compareTo only record whether
            // reloadPoint appeared in them. At compareTo's definition, the result is 0 if it is
            // the same object, -1 if reloadPoint was seen earlier, and otherwise whichever comes
            // first in that list decides. Example: with A [a1, a2] and B [b1], a2 compared to b1
            // gives -1, and b1 compared to a1 gives 1.
            if (reloadPoint)
            {
                var reloadPointSeen = false;
                for (var definitionCounter = 0; definitionCounter < definitions.Count; definitionCounter++)
                {
                    var def = definitions[definitionCounter];
                    var reloadPoints = def.GetReloadPoints (false);
                    var foundReloadPoint = def.FindReloadPoint (compareTo);
                    if (foundReloadPoint)
                    {
                        if (reloadPoint == foundReloadPoint)
                        {
                            return 0;
                        }

                        if (reloadPointSeen)
                        {
                            return -1;
                        }

                        // If reloadPoint is not in this list and was not seen earlier, the scan
                        // reaches foundReloadPoint first and returns 1. So a point not met in
                        // earlier definitions counts as after compareTo.
                        for (var reloadPointCounter = 0; reloadPointCounter < reloadPoints.Count; reloadPointCounter++)
                        {
                            var r = reloadPoints[reloadPointCounter];
                            if (r == reloadPoint)
                            {
                                return -1;
                            }

                            if (r == foundReloadPoint)
                            {
                                return 1;
                            }
                        }
                    }
                    else if (reloadPoints.Contains (reloadPoint))
                    {
                        reloadPointSeen = true;
                    }
                }
            }

            // Reached when reloadPoint is null or no definition finds compareTo.
            Debug.LogError ("Reload Points not found: " + reloadPoint + " and " + compareTo);

            return 0;
        }
        #endregion
    }
}
