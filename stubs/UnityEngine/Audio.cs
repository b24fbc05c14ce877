// Stand-in for the Unity engine: AudioClip, AudioSource (plays for the clip's length, silently), AudioMixer and a Microphone device giving a tone.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (ReferenceEquals(this, Microphone.clip)) Microphone.Fill();
            for (int i = 0; i < data.Length && this.data.Length > 0; i++) data[i] = this.data[(offsetSamples * channels + i) % this.data.Length];
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length && this.data.Length > 0; i++) this.data[(offsetSamples * channels + i) % this.data.Length] = data[i];
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        float started = float.NegativeInfinity;
        public AudioClip clip;
        public bool isPlaying => clip != null && gameObject.activeInHierarchy && Time.time - started < clip.length;
        public void Play() { started = Time.time; }
    }

    public static class Microphone
    {
        internal static AudioClip clip;
        static bool loop;
        static float started;
        static int written;

        /// <summary>
        /// Always the same single device name, unlike Unity, which lists the machine's real
        /// recording devices.
        /// </summary>
        public static string[] devices => new[] { "Built-in Microphone" };

        /// <summary>
        /// deviceName is ignored here, while Unity records from the named device, or from the
        /// default one for null.
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            Microphone.loop = loop;
            started = Time.time;
            written = 0;
            return clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
        }


        public static int GetPosition(string deviceName)
        {
            Fill();
            return clip == null ? 0 : written % clip.samples;
        }

        // Records the tone (440 Hz) up to the current time; a recording without loop stops when the clip is full.
        internal static void Fill()
        {
            if (clip == null) return;
            int now = (int)((Time.time - started) * clip.frequency);
            if (!loop && now >= clip.samples) now = clip.samples;
            if (now - written > clip.samples) written = now - clip.samples;
            float[] part = new float[Math.Max(0, now - written)];
            for (int i = 0; i < part.Length; i++) part[i] = 0.25f * (float)Math.Sin(2 * Math.PI * 440 * (written + i) / clip.frequency);
            clip.SetData(part, written % clip.samples);
            written = now;
            if (!loop && written >= clip.samples) clip = null;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Any name is stored and gives true, unlike Unity, which returns false for a name the
        /// mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
