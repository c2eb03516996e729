/*
 * Lists two citizen actions, Die and Hide, as plain enum values.
 */
namespace Assets.NavCitizens.CityManager.Citizen
{
    public enum CitizenAction
    {
        Die,
        Hide
    }
}
