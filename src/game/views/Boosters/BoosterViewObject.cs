/*
 * Renders one booster slot from NGUI sprites. SetBooster fills the background and icon from
 * content views, SetLockedBooster shows a lock icon, Reset undoes a stored depth shift and clears
 * sprite names, and ChangeOrientation moves the slot under another placer. Only the depth passed
 * to SetBooster is remembered for Reset.
 */
using UnityEngine;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;

namespace Assets.game.views.Boosters
{
    public class BoosterViewObject : MonoBehaviour
    {
        public UISprite Icon;
        public UISprite Frame;
        public UISprite Background;
        public UISprite OverlayIcon;
        public GameObject Root;
        public bool IsSmall;

        private int _depth;
        private StateManager _stateManager;






        public void SetBooster(StateManager stateManager, BoosterMatch3View boosterView, int depth = 0)
        {
            _stateManager = stateManager;
            _depth = depth;

            string spriteName;

            // A booster with no Fon keeps whatever background sprite and color the slot already
            // had.
            if (!string.IsNullOrEmpty(boosterView.Fon))
            {
                var color = stateManager.Views.Match3View.BoosterColorView[boosterView.Fon];

                var fon = stateManager.Views.ContentsView["booster_back"];
                // The atlas is reloaded only when the assigned atlas's name differs from the
                // content's atlas, so an atlas that is already assigned is reused.
                if (Background.atlas == null || Background.atlas.name != fon.Atlas)
                {
                    Background.atlas = stateManager.Display.LoadAtlas(fon);
                }

                spriteName = fon.Sprite;
                // Small slots use a sprite variant whose name ends in "_Small".
                spriteName += IsSmall ? "_Small" : string.Empty;

                Background.spriteName = spriteName;
                Background.color = color.Color;
            }

            var icon = stateManager.Views.ContentsView[boosterView.Icon];
            if (Icon.atlas == null || Icon.atlas.name != icon.Atlas)
            {
                Icon.atlas = stateManager.Display.LoadAtlas(icon);
            }
            Icon.enabled = true;

            spriteName = icon.Sprite;
            spriteName += IsSmall ? "_Small" : string.Empty;
            Icon.spriteName = spriteName;
            Icon.MakePixelPerfect();

            // Reset passes the negated depth to the same call, so it undoes only the latest shift
            // stored here.
            if (_depth != 0)
                _stateManager.Display.SetDepthRecursively(transform, _depth);
        }


        /// <summary>
        /// This depth is not stored in _depth, so Reset does not undo its shift.
        /// </summary>
        public void SetLockedBooster(StateManager stateManager, int depth = 0)
        {
            Icon.enabled = true;
            Frame.enabled = true;
            Background.enabled = true;
            OverlayIcon.enabled = false;

            var icon = stateManager.Views.ContentsView["booster_lock"];
            UIAtlas atlas = stateManager.Display.LoadAtlas(icon);
            Icon.atlas = atlas;
            Icon.enabled = true;
            Icon.spriteName = icon.Sprite;

            if (depth != 0)
                stateManager.Display.SetDepthRecursively(transform, depth);
        }


        public void Reset()
        {
            if (_depth != 0)
                _stateManager.Display.SetDepthRecursively(transform, -1*_depth);
            _depth = 0;
            Icon.spriteName = string.Empty;
            Background.spriteName = string.Empty;
        }


        public void ChangeOrientation(GameObject newPlacer)
        {
            // Resets the local position and scale after reparenting, so the slot sits at the new
            // placer's origin at unit scale.
            transform.parent = newPlacer.transform;
            transform.localPosition = UnityEngine.Vector3.zero;
            transform.localScale = UnityEngine.Vector3.one;
        }
    }
}
