/*
 * Builds a Target body from the CreateBody override during Awake, passes each vehicle assignment
 * on to it, and marks it dead on destroy.
 */
using UnityEngine;

public class BasicComponent : MonoBehaviour {
	public Transform trans;
	Vehicle m_vehicle;
	public Vehicle vehicle
	{
		get
		{
			return m_vehicle;
		}
			
		set 
		{
			m_vehicle = value;
			body.vehicle = value;
		}
	}
	public Target body{get;protected set;}
	protected virtual Target CreateBody()
	{
		return null;
	}
	protected virtual void Awake ()
	{
		trans = transform;
		body = CreateBody();
		body.trans = trans;
		body.Awake();
	}
	protected virtual void OnDestroy()
	{
		body.IsDead = true;
	}


}
