/*
 * Melee device type that adds nothing to MeleeDevice.
 */
using UnityEngine;

public class HammerMelee : MeleeDevice {
}
