/*
 * Holds a citizen type and an air count for spawning.
 */
namespace Assets.NavCitizens.CityManager
{
    public class SpawnCitizenParameter
    {
        public SpawnCitizenParameter()
        {
        }

        public CitizenType CitizenType { get; set; }

        public int AirCount { get; set; }
    }
}
