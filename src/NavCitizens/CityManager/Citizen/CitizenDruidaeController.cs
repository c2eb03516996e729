/*
 * Citizen whose GetAJob always assigns mage_ice_walk, skipping panic, building and random choice.
 */
using UnityEngine;

namespace Assets.NavCitizens.CityManager.Citizen
{
    public class CitizenDruidaeController : CitizenController
    {
        protected override void GetAJob()
        {
            CreateJob("mage_ice_walk");
        }
    }
}
