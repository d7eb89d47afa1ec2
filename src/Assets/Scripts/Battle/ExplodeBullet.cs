using UnityEngine;

public class ExplodeBullet : ThrowBullet {

	protected override bool Attack(Target target, Vector3 pos){
		if(target.vehicle.team == this.vehicle.team){
			OnDie(body);
			recycleTimer = Time.time;
			return true;
		}

		var vehicle = target.vehicle;
		var device = target.device;

		if(vehicle && device) {

			for (int i = device.posX - 1; i < device.posX +2; i++) {
				for (int j = device.posZ - 1; j < device.posZ +2; j++) {
					ExplodeDamage(vehicle.chunk, i, j, device.cube.height);
				}
			}

			OnDie(body);
			return true;
		}
		else {
			return base.Attack (target, pos);
		}
	}

	void ExplodeDamage(Chunk chunk, int x, int z, int minHeight){
		var cube = chunk.GetLocalPos(x, z);
		if(cube == null){
			return;
		}
		if(cube.height < minHeight) {
			return;
		}
		if(cube.topDevice){
			cube.topDevice.body.Hit(attack, body);
		}
		else {
			cube.Hit(attack, body);
		}
	}
}
