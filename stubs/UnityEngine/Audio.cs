// Stand-in for Unity's audio (UnityEngine.AudioSource, AudioClip, AudioListener): nothing is heard.

namespace UnityEngine
{
    // Made only by Create, as in Unity; its length comes from its samples.
    public class AudioClip : Object
    {
        AudioClip() { }
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) { Debug.Log("[audio] would play " + clip.name); }

        // As Unity does: a temporary object with its own source, gone when the clip has played.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            go.AddComponent<AudioSource>();
            Object.Destroy(go, clip != null ? clip.length : 0);
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1;
    }
}
