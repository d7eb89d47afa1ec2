/*
 * Device that raises its cube's HP per height by addValue, or by superAddValue when super,
 * restores the default on removal, and fully heals the cube when made super.
 */
using UnityEngine;
// 装甲
public class Armor : Device
{
	// 增加装甲 
	bool boolAdd;
	[DatasourceAttribute]
	public float addValue = 400;
	[DatasourceAttribute]
	public float superAddValue = 800;
	protected override Target CreateBody ()
	{
		return new ArmorTarget();
	}

	public override void OnRemoveFromVehible ()
	{
		base.OnRemoveFromVehible ();
		cube.HPPerHeight = Cube.defaultHPPerHeight;
	}
	public override void CaculateState ()
	{
		base.CaculateState ();
		cube.HPPerHeight = Cube.defaultHPPerHeight + (IsSuper?superAddValue:addValue);
	}
	public override void Super ()
	{
		base.Super ();
		cube.Heal(cube.maxHealth);
	}
}
