// Stand-in for Unity's assets, effects, sound, storage and Application: nothing renders or
// sounds; each keeps what it was last told, so that a run can be read.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
    }

    public class Texture2D : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Material : Object
    {
        public Color color;
        public Texture2D mainTexture;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Animator : Component
    {
        public string lastTrigger;
        public bool isPlaying;

        public void SetTrigger(string name)
        {
            lastTrigger = name;
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            isPlaying = true;
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;

        public void Play()
        {
            isPlaying = true;
        }
    }

    public class TrailRenderer : Component
    {
        public void Clear()
        {
        }
    }

    public class AudioSource : Component
    {
        public AudioClip lastPlayedClip;

        public void PlayOneShot(AudioClip clip)
        {
            lastPlayedClip = clip;
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this dictionary while the process runs, unlike Unity, which saves
        /// PlayerPrefs between sessions.
        /// </summary>
        static Dictionary<string, int> values = new Dictionary<string, int>();

        public static int GetInt(string key)
        {
            int value;
            return values.TryGetValue(key, out value) ? value : 0;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static void DeleteAll()
        {
            values.Clear();
        }
    }

    public static class Application
    {
        public static string openedUrl;

        public static void OpenURL(string url)
        {
            // Only records the URL, where Unity opens it.
            openedUrl = url;
        }
    }
}
