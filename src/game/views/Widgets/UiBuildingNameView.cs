/*
 * Holds references to a building's name and level labels.
 */
namespace Assets.game.views.Widgets
{
    using UnityEngine;

    public class UiBuildingNameView : MonoBehaviour
    {
        public UILabel NameLabel;
        public UILabel LevelLabel;
    }
}
