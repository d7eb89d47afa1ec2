using UnityEngine;

/// <summary>
/// 部件的触发范围（子物体上的触发碰撞体）进出时的回调
/// </summary>
public interface TriggerReciever
{
	void OnTrigger(Collider c);
	void OnTriggerLeave(Collider c);
}

/// <summary>
/// 挂在触发碰撞体上，把触发事件交给父物体上的TriggerReciever
/// </summary>
public class TriggerSender : MonoBehaviour
{
	TriggerReciever reciever;

	void Awake()
	{
		reciever = GetComponentInParent(typeof(TriggerReciever)) as TriggerReciever;
	}

	void OnTriggerEnter(Collider c)
	{
		reciever.OnTrigger(c);
	}

	void OnTriggerExit(Collider c)
	{
		reciever.OnTriggerLeave(c);
	}
}
