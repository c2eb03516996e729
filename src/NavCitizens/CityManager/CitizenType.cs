/*
 * Enumerates citizen kinds: civilian, guard, six numbered heroes, builder, crab and chicken.
 */
namespace Assets.NavCitizens.CityManager
{
    public enum CitizenType
    {
        Civilian,
        Guard,
        Hero0,
        Hero1,
        Hero2,
        Hero3,
        Hero4,
        Hero5,
        Builder,
        Crab,
        Chicken
    }
}
