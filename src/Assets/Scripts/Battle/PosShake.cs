using UnityEngine;

public class PosShake:MonoBehaviour {
	Vector3 shakeVelocity = Vector3.zero;
	Vector3 shakeOff = Vector3.zero;
	protected float shakeTime;
	protected bool boolShake = false;

	Transform trans;

	Vector3 oriPos;

	protected BattlePrefab param;

	protected virtual void Start(){
		param = BattlePrefab.Instance;
		trans = transform;
		oriPos = trans.localPosition;
	}
	
	public void Shake(Vector3 force){
		force = trans.parent.InverseTransformDirection(force);
		force /= trans.lossyScale.x;
		shakeTime = Time.time + param.shakeTimeLen;
		shakeVelocity = force * param.shakeRate;
		boolShake = true;
	}
	
	protected virtual void FixedUpdate(){
		if(boolShake) {
			shakeVelocity -= shakeOff * param.shakeSpring * Time.fixedDeltaTime;
			shakeVelocity *= (1 - param.shakeDamping);
			shakeOff += shakeVelocity * Time.fixedDeltaTime;
			trans.localPosition = oriPos + shakeOff;
			if(Time.time > shakeTime) {
				boolShake = false;
				trans.localPosition = oriPos;
			}
		}
	}

	public virtual void Reset(){
		boolShake = false;
		if(trans) {
			trans.localPosition = oriPos;
		}
	}
}
