using System;
using UnityEngine;

[Serializable]
public class NormalTarget : Target{
	public override Vector3 GetPos(){
		return trans.position;
	}
	
	public override bool Hit(float point, Target attacker){
		base.Hit (point, attacker);
		if(IsDead){
			return false;
		}
		if(device && device.combineInfor != null && device.combineInfor.core != device) {
			return device.combineInfor.core.body.Hit(point, attacker);
		}
		point /= defence;
		Health -= point;
		lastHitTime = Time.time;
		if(Health <= 0 && attacker != null && attacker.vehicle && attacker.vehicle.CanChangeOtherData(this.vehicle)) {
			var chunkData = vehicle.chunk.GetData(device.posX - Chunk.FixedMin, device.posZ - Chunk.FixedMin);
			chunkData.device = Device.noneDevice;
			vehicle.DynamicChangeDataAt(device.posX - Chunk.FixedMin, device.posZ - Chunk.FixedMin, chunkData, false);
			vehicle.NotifyChangeData(device.posX - Chunk.FixedMin, device.posZ - Chunk.FixedMin, chunkData);
		}
		if(onHit != null){
			return onHit(point, attacker);
		}
		else {
			return true;
		}
	}
}
