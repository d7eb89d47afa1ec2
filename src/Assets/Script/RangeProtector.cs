/*
 * Shields its vehicle by absorbing enemy bullets that enter a box in front of it, paying each
 * bullet's attack out of an energy pool. CaculateState sizes the indicator box and refills energy,
 * OnTrigger drains energy and shuts the shield off at zero, and FixedUpdate shows a tinted
 * indicator for a second after a hit and otherwise regenerates, rebooting once energy passes
 * rebootCost.
 */
using UnityEngine;

public class RangeProtector : Device ,TriggerReciever{
	[DatasourceAttribute]
	public float recoverRate=30;
	[DatasourceAttribute]
	public float superRecoverRate=90;
	[DatasourceAttribute]
	public float maxEnergy=500;
	[DatasourceAttribute]
	public float rebootCost=100;
	[DatasourceAttribute]
	public float width=5;
	[DatasourceAttribute]
	public float length=1;
	[DatasourceAttribute]
	public float height=2;
	private bool boolShutDown=false;
	public float energy;
	public Transform rangeIndicator;
	float indicatorDamageTime;
	float indicatorDamageTimeLen=1;
	Renderer indicatorRender;
	Material indicatorMaterial;
	PosShake shake;
	float finalMaxEnergy;
	protected override void Awake ()
	{
		base.Awake ();
		indicatorRender=rangeIndicator.renderer;
		indicatorMaterial=indicatorRender.material;
		shake=indicatorRender.GetComponent<PosShake>();
	}
	public override void CaculateState ()
	{
		base.CaculateState ();
		// Box footprint in local x/z: width 5 and length 1 give x -2.5..2.5 and z 1.5..2.5, so the
		// indicator sits at (0, height/2-1, 2) with scale (5, 2, 1).
		var rect=new Rect();
		rect.xMin=-width/2;
		rect.xMax=width/2;
		rect.yMin=1.5f;
		rect.yMax=1.5f+length;
		finalMaxEnergy=maxEnergy;
		if(combineInfor!=null)
		{
			finalMaxEnergy*=combineInfor.deviceList.Count*1.5f;
		}
		energy=finalMaxEnergy;
		rangeIndicator.localPosition=new Vector3(rect.center.x,height/2-1,rect.center.y);
		rangeIndicator.localScale=new Vector3(rect.width,height,rect.height);
	}
	public virtual void OnTrigger(Collider c)
	{
		if(boolObstructed||boolShutDown)
			return;
		var b=c.GetComponent<Bullet>();
		if(b==null)
		{
			Debug.LogError(c);
			return;
		}
		// Friendly bullets pass untouched; enemy ones are consumed even when the hit pushes energy
		// below zero.
		if(b.vehicle.team!=vehicle.team)
		{
			energy-=b.attack;
			if(energy<=0)
			{
				boolShutDown=true;
				indicatorRender.enabled=false;
			}
			shake.Shake(b.trans.forward);
			indicatorDamageTime=Time.time;
			b.OnDie(body);
		}
	}
	public virtual void OnTriggerLeave(Collider c)
	{
	}
	public override void Obstruct(bool b)
	{
		base.Obstruct(b);
		indicatorRender.enabled=false;
	}
	protected override void FixedUpdate ()
	{
		base.FixedUpdate ();
		if(boolObstructed)
			return;
		// Energy does not regenerate during the one-second hit window; shut down at -20 with
		// recoverRate 30, it needs 4 more seconds to pass 100.
		if(Time.time-indicatorDamageTime<indicatorDamageTimeLen)
		{
			indicatorRender.enabled=true;
			indicatorMaterial.color=Color.Lerp(Color.red,Color.blue,energy/finalMaxEnergy);
		}
		else
		{
			indicatorRender.enabled=false;
			energy+=(IsSuper?superRecoverRate:recoverRate)*Time.fixedDeltaTime;
			if(boolShutDown&&energy>rebootCost)
			{
				boolShutDown=false;
			}
			energy=Mathf.Min(energy,finalMaxEnergy);
		}
	}
	public override void Super ()
	{
		base.Super ();
		energy=finalMaxEnergy;
	}
}
