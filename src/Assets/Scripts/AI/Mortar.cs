using UnityEngine;

/// <summary>
/// Weapon type that adds nothing to the Weapon base class.
/// </summary>
public class Mortar : Weapon {
}
