// Stand-in for Unity's audio: clips, sources that record what they were asked to play, and the
// mixer group a source is routed to. No sound is made.
namespace UnityEngine
{
    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        /// <summary>Clips played at a point, newest last.</summary>
        public static List<AudioClip> PlayedAtPoint { get; } = new();

        public List<AudioClip> PlayedOneShots { get; private set; } = new();
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public void PlayOneShot(AudioClip clip, float volumeScale) => PlayedOneShots.Add(clip);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) => PlayedAtPoint.Add(clip);

        internal override Component CloneComponent()
        {
            var copy = (AudioSource)base.CloneComponent();
            copy.PlayedOneShots = new();
            return copy;
        }
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixerGroup : Object { }
}
