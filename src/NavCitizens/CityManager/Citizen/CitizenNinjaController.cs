/*
 * Ninja citizens also get the mage_ice_walk job when they need work.
 */
namespace Assets.NavCitizens.CityManager.Citizen
{
    public class CitizenNinjaController : CitizenController
    {
        protected override void GetAJob()
        {
            CreateJob("mage_ice_walk");
        }
    }
}
