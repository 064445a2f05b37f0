// Stands in for the Unity engine (UnityEngine.AudioSource): settings and play state kept; no sound is played,
// so a started clip never runs out.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool playing;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool isPlaying { get { return playing && clip != null; } }

        public void Play()
        {
            playing = true;
        }
    }
}
