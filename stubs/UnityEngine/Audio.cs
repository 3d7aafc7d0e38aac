// Stand-in for Unity's AudioSource, AudioClip and AudioListener (no sound is made).
namespace UnityEngine
{
    public sealed partial class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public sealed partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Stays playing until Stop; Unity stops a clip that is not looping once it has ended.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        /// <summary>
        /// Does nothing; Unity makes a temporary game object that plays the clip and then destroys
        /// it.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
        }
    }

    public sealed partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
