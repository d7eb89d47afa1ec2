/// <summary>
/// Declares no members, so all its state and behavior come from MeleeDevice.
/// </summary>
public class SwordMelee : MeleeDevice
{

}
