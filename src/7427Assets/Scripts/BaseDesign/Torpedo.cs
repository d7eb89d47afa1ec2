public class Torpedo : Weapon
{

}
