/*
 * Rejects any event that has already passed this filter since the last Update, so each distinct
 * event gets through at most once between clears. Init builds the remembered list and Update
 * empties it.
 */
using System.Collections.Generic;
using UnityEngine;
using AK.Wwise;

namespace brivatia
{
    [CreateAssetMenu(fileName = "AlreadyPlayedThisFrameAudioEventFilterData", menuName = "Audio/Event Filters/Already Played This Frame")]
    public class AlreadyPlayedThisFrameAudioEventFilterData : AudioEventFilterData
    {

        [System.NonSerialized] private List<Event> eventsPlayed;

        public override void Init(AudioObject audioObject)
        {
            base.Init(audioObject);
            // eventsToRemember sets only the starting capacity. The list still grows past it,
            // because nothing here trims it.
            this.eventsPlayed = new List<Event>(this.eventsToRemember);
        }

        public override void Update()
        {
            this.eventsPlayed.Clear();
        }

        public override bool CanPlayEvent(Event eventToPlay)
        {
            // A repeat before the next Update returns false without being added again, so the list
            // holds each event only once.
            if (this.eventsPlayed.Contains(eventToPlay))
                return false;

            this.eventsPlayed.Add(eventToPlay);
            return true;
        }
    }
}
