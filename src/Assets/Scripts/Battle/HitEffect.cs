using UnityEngine;

public class HitEffect : PosShake {
	float damageTime;
	bool boolDamage = false;
	Renderer[] renders;

	protected override void Start ()
	{
		base.Start ();
		renders = GetComponentsInChildren<Renderer>(true);
	}

	public void Shake(Vector3 force, float colorRate){
		Shake(force);
		damageTime = param.damageTimeLen + Time.time;
		boolDamage = true;
		Color color = Color.Lerp(Color.red, Color.blue, colorRate);
		foreach (Renderer render in renders) {
			render.material.SetColor(param.addColor_shader, color);
		}
	}

	public override void Reset ()
	{
		base.Reset ();
		boolDamage = false;
		if(renders != null){
			foreach (Renderer render in renders) {
				render.material.SetColor(param.addColor_shader, Color.black);
			}
		}
	}
	
	protected override void FixedUpdate ()
	{
		base.FixedUpdate();
		if(boolDamage && Time.time > damageTime) {
			boolDamage = false;
			foreach (Renderer render in renders) {
				render.material.SetColor(param.addColor_shader, Color.black);
			}
		}
	}
}
