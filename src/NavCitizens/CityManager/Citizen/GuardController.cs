/*
 * Guards take the guard_enemy_walk job when IsEnemy is set, and guard_walk otherwise.
 */
namespace Assets.NavCitizens.CityManager.Citizen
{
    public class GuardController : CitizenController
    {
        protected override void GetAJob()
        {
            CreateJob(IsEnemy ? "guard_enemy_walk" : "guard_walk");
        }
    }
}
