/*
 * Citizens with this controller get the mage_ice_walk job when they need work.
 */
namespace Assets.NavCitizens.CityManager.Citizen
{
    public class MageIceController : CitizenController
    {
        protected override void GetAJob()
        {
            CreateJob("mage_ice_walk");
        }
    }
}
