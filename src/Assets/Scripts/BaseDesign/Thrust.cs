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
        Ship Ship = vehicle as Ship;
        if (Ship && boolObstructed == false)
        {
            float f = force;
            float rotf = rotForce;

            Ship.finalForce += f;
            Ship.finalRotForce += rotf;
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
            Ship Ship = vehicle as Ship;
            if (Ship && !boolObstructed)
            {
                if (combineInfor != null)
                    Ship.rigid.AddForce(combineInfor.deviceList.Count * superForce * Ship.trans.forward * Time.fixedDeltaTime);
                else
                    Ship.rigid.AddForce(superForce * Ship.trans.forward * Time.fixedDeltaTime);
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
