// Stand-in for the Unity engine's physics body, animator, audio and asset types: plain holders of
// their state. There is no physics, skinning or mixing; an AudioSource keeps what it was asked to
// play so that the host can show it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }

    public enum FontStyle { Normal, Bold }

    public enum HumanBodyBones { Spine }

    public class Sprite : Object
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }
    }

    public class Animator : Component
    {
        private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();

        /// <summary>
        /// A simple string hash, not Unity's. Its numbers agree only with other calls into this
        /// stub.
        /// </summary>
        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char c in name) hash = hash * 31 + c;
            return hash;
        }

        public void SetFloat(int id, float value) => m_floats[id] = value;
        public float GetFloat(int id) => m_floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetBool(int id, bool value) => m_bools[id] = value;
        public bool GetBool(int id) => m_bools.TryGetValue(id, out bool v) && v;
    }

    public sealed class AudioClip : Object
    {
        private float[] m_data;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, m_data = new float[lengthSamples * channels] };

        public bool SetData(float[] data, int offsetSamples)
        {
            System.Array.Copy(data, 0, m_data, offsetSamples, System.Math.Min(data.Length, m_data.Length - offsetSamples));
            return true;
        }
    }

    public class AudioSource : Component
    {
        // What PlayOneShot was given, oldest first.
        public readonly List<(AudioClip clip, float volume)> Played = new List<(AudioClip, float)>();

        public float spatialBlend { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>
        /// Only records the clip and the volume. Unlike Unity, nothing is played.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) => Played.Add((clip, volumeScale));
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
