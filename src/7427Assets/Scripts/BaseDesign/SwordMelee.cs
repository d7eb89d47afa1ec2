public class SwordMelee : MeleeDevice
{

}
