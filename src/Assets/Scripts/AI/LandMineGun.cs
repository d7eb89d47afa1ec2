/*
 * Weapon type that adds nothing to the Weapon base class.
 */
using UnityEngine;

public class LandMineGun : Weapon {
}
