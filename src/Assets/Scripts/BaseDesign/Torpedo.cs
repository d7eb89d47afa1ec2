/// <summary>
/// Declares no members, so all its state and behavior come from Weapon.
/// </summary>
public class Torpedo : Weapon
{

}
