/*
 * One square in a battle preview grid. Its two sprites are switched independently: one for the
 * cell itself and one for a mark.
 */
using UnityEngine;

namespace Assets.game.views.Map.BattlePreview
{
    public class BattlePreviewCell : MonoBehaviour
    {
        public UISprite CellSprite;
        public UISprite MarckSprite;

        public void ActiveCell(bool active)
        {
            CellSprite.enabled = active;
        }

        public void ActiveMark(bool active)
        {
            MarckSprite.enabled = active;
        }
    }
}
