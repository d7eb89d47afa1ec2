// Stand-in for Unity's audio (UnityEngine.AudioSource, AudioClip, AudioListener): they hold their values and
// playing state in game time; nothing is heard.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop, playOnAwake = true;
        bool playing;
        double playStamp;

        public bool isPlaying => playing && clip != null && (loop || (Time.timeDouble - playStamp) * pitch < clip.length);

        public void Play()
        {
            playing = true;
            playStamp = Time.timeDouble;
        }

        public void Stop() => playing = false;

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1);
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        // As Unity does: a temporary object with its own source, gone when the clip has played.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1);

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip != null ? clip.length : 0);
        }

        internal override void OnEngineEnable() { if (playOnAwake && clip != null) Play(); }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1;
    }
}
