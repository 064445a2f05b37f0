/*
 * Clones each mood prefab under this transform when the owner is initialised and tracks the
 * current mood by index. Every update ticks all moods and tells only the current one it is active.
 * RequestNewMood switches by matching names, and GetDebugInfo lists the moods with the current one
 * in angle brackets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class EntityComponentMoodManager : EntityComponent
    {
        [Header("Add available moods here, first mood being the default mood to start in")]
        public List<EntityMoodMode> moodPrefabs = null;
        /// <summary>
        /// Starts at 0, so the first prefab is the starting mood; OnReset does not change it.
        /// </summary>
        int currentMoodindex = 0;

        List<EntityMoodMode> moods = new List<EntityMoodMode>();
        public override void OnOwnerInitialised(EntityBase _owner)
        {
            moods.Clear();
            {
                foreach (EntityMoodMode e in this.moodPrefabs)
                {
                    EntityMoodMode mood = UnityEngine.Object.Instantiate(e, this.transform);
                    // Copying the prefab's name drops Unity's clone suffix, which RequestNewMood
                    // relies on to match by name.
                    mood.name = e.name;
                    mood.SetOwner(this.owner);
                    mood.OnReset();
                    moods.Add(mood);
                }
            }
        }
        public override void OnReset()
        {
            foreach (EntityMoodMode e in moods)
            {
                e.OnReset();
            }
        }
        public override void OnUpdate(float elapsed)
        {
            int count = moods.Count;
            for (int i = 0; i < count; i++)
            {
                EntityMoodMode e = moods[i];

                if (e != null)
                {
                    e.OnUpdate(elapsed, this.currentMoodindex == i);
                }
            }
        }
        public void RequestNewMood(EntityMoodMode mood)
        {
            int count = moods.Count;
            for (int i = 0; i < count; i++)
            {
                // A mood with no name match leaves the current index unchanged; with duplicate
                // names the first match wins.
                if (moods[i].name.Equals(mood.name))
                {
                    this.currentMoodindex = i;
                    break;
                }
            }
        }
        public string GetDebugInfo()
        {
            string str = string.Format("Moods[x{0}]", moods.Count);

            int count = moods.Count;
            for (int i = 0; i < count; i++)
            {
                var m = moods[i];
                var name = m.name;
                if (this.currentMoodindex == i) { name = string.Format("<<{0}>>", name); }
                str += string.Format(" : {0}", name);
            }
            return str;
        }

    }
}
