using UnityEngine;

public class AudioManager : MonoBehaviour {

	public static AudioManager Instance { get; private set; }

	public AudioClip buttonClick;

	AudioSource source;

	void Awake() {
		Instance = this;
		source = gameObject.AddComponent<AudioSource>();
	}

	public void PlayOneShot(AudioClip clip) {
		source.PlayOneShot(clip);
	}

	public void PlayOneShotAt(AudioClip clip, Vector3 pos) {
		AudioSource.PlayClipAtPoint(clip, pos);
	}
}
