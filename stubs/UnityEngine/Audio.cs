// Stand-in for Unity's audio and video: AudioSource, AudioClip, UnityEngine.Audio (AudioMixer, AudioMixerGroup)
// and UnityEngine.Video (VideoPlayer, VideoClip). They keep what is set on them and play nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    // length: a placeholder clip lasts one second unless the host sets another length.
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    // A non-looping clip stops playing clip.length seconds of simulated time after Play.
    public class AudioSource : Behaviour
    {
        [System.NonSerialized] bool playing;
        [System.NonSerialized] double startTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying
        {
            get { return playing && clip != null && (loop || Engine.time < startTime + clip.length - 1e-9); }
        }

        public void Play()
        {
            playing = true;
            startTime = Engine.time;
        }

        public void Pause() { playing = false; }

        public void Stop() { playing = false; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
    }

    // A group always belongs to a mixer.
    public class AudioMixerGroup : Object
    {
        AudioMixer mixer;

        public AudioMixer audioMixer { get { return mixer ?? (mixer = new AudioMixer()); } set { mixer = value; } }
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object { }

    public class VideoPlayer : Behaviour
    {
        public VideoClip clip { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }

        public void Stop() { isPlaying = false; }
    }
}
