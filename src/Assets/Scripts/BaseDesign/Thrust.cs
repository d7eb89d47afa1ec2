/*
 * A ship engine that adds its force and rotation force to the ship's totals while it is
 * unobstructed. While super mode is active it also pushes the ship forward every physics step,
 * scaled by the size of its combined square. Every state change sets the vehicle's refresh flag,
 * so the totals are rebuilt on a later update.
 */
using UnityEngine;

public class Thrust : Device
{
    [Datasource]
    public float force = 400;
    [Datasource]
    public float rotForce = 4000;
    [Datasource]
    public float superForce = 800;
    [Datasource]
    public float superRotForce = 8000;

    public override void CaculateEffectToVehicle()
    {
        base.CaculateEffectToVehicle();
        Ship ship = vehicle as Ship;
        if (ship && boolObstructed == false)
        {
            // Adds to the ship's running totals; the refresh flag set by the overrides below is
            // what causes these totals to be rebuilt.
            ship.finalForce += force;
            ship.finalRotForce += rotForce;
        }
    }
    public override void Super()
    {
        base.Super();
        //refrush on next frame for all thrust
        vehicle.needRefreshDeviceAffect = true;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        if (IsSuper && vehicle is Ship)
        {
            Ship ship = vehicle as Ship;
            if (ship && !boolObstructed)
            {
                if (combineInfor != null)
                    ship.rigid.AddForce(combineInfor.deviceList.Count * superForce * ship.trans.forward * Time.fixedDeltaTime);
                else
                    ship.rigid.AddForce(superForce * ship.trans.forward * Time.fixedDeltaTime);
            }
        }
    }
    protected override void EndSuper()
    {
        base.EndSuper();
        //refrush on next frame for all thrust
        vehicle.needRefreshDeviceAffect = true;
    }

    public override void OnAddToVehicle()
    {
        base.OnAddToVehicle();
        //refrush on next frame for all thrust
        vehicle.needRefreshDeviceAffect = true;
    }
    public override void OnRemoveFromVehible()
    {
        base.OnRemoveFromVehible();
        //refrush on next frame for all thrust
        vehicle.needRefreshDeviceAffect = true;
    }
    public override void Obstruct(bool b)
    {
        base.Obstruct(b);
        //refrush on next frame for all thrust
        vehicle.needRefreshDeviceAffect = true;
    }
}
