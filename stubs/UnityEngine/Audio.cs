// Stand-in for Unity's audio (UnityEngine.AudioSource, AudioClip, AudioListener): nothing is heard.

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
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
