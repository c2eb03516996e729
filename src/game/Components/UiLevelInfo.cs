/*
 * Holds scene references to the score, best score and turn labels; Awake is empty.
 */
using Assets.game.views.Field;
using UnityEngine;

namespace Assets.game.Components
{
    public class UiLevelInfo : MonoBehaviour
    {
        public UILabel ScoreLabel;
        public UILabel BestScoreLabel;
        public UILabel TurnLabel;

        private void Awake()
        {
        }
    }
}
