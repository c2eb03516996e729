/*
 * Engineer citizens get the engineer_walk job each time they need work.
 */
namespace Assets.NavCitizens.CityManager.Citizen
{
    public class EngineerController : CitizenController
    {
        protected override void GetAJob()
        {
            CreateJob("engineer_walk");
        }
    }
}
