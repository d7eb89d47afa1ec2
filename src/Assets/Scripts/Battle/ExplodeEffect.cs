using UnityEngine;

public class ExplodeEffect : MonoBehaviour {
	ParticleSystem[] particles;

	public GameObject gameObj;
	public float lifeTime = 0.5f;

	void Awake(){
		gameObj = gameObject;
		particles = GetComponentsInChildren<ParticleSystem>();
	}

	public void Emit(int num){
		for (int i = 0; i < particles.Length; i++) {
			particles[i].Emit(num);
		}
	}
}
