/*
 * Unity component exposing a parameterless PlayStateSound method for other code to call.
 */
using UnityEngine;

namespace Assets.NavCitizens.CityManager.Citizen
{
    public class GlobalMapObjSoundPlay : MonoBehaviour
    {
        public void PlayStateSound()
        {
        }
    }
}
