/*
 * Builds a popup for a collected resource from named parameters: an optional particle burst
 * textured with a content icon, an info widget showing either the collected icon or a booster
 * view, and an amount label. Init prepares everything hidden or idle. Animate then writes
 * "+amount", plays the "FX_CollectedResources" clip, and starts the particles only if Init
 * prepared them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.game.stateManager;
using Assets.game.views.Boosters;
using Assets.game.modelsView.content;
using Assets.game.views.Builder.Buildings.HUD;
using Assets.game.modelsView.match3.boosters_match3;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation
{
    public class CollectedResourcesAnimationView : AnimationView
    {
        public ParticleSystem Particles;
        public Material Material;
        public GameObject CollectedResouresPlacer;

        protected UiCollectedResourceInfo _collectedResouresInfo;
        protected int _amount = 0;
        protected bool _isNeedParticles = false;

        protected BoosterMatch3View _boosterView;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);

            string icon = GetParam<string>("icon");
            string collectedIcon = GetParam<string>("collected_icon");
            _amount = GetParam<int>("amount");

            // booster_view is optional, so it is read only when the key is present and otherwise
            // stays null.
            if (parameters.ContainsKey("booster_view"))
            {
                _boosterView = GetParam<BoosterMatch3View>("booster_view");
            }

            // Particles are prepared only when the icon is non-empty and known to the content
            // registry; otherwise _isNeedParticles stays false and Animate never turns them on.
            if (!string.IsNullOrEmpty(icon) && stateManager.Views.ContentsView.Exist(icon))
            {
                var contentView = (ContentView)_stateManager.Views.ContentsView[icon];
                // The value returned by the loader is used directly as the texture, and the
                // completion callback does nothing.
                Texture texture = AssetLib.AssetManager.LoadAsset(contentView.Texture, contentView.Path, contentView.Extension, contentView.Source, typeof(Texture), (obj) =>
                    {
                    }) as Texture;
                // A copy of Material is made so that setting the texture changes only this
                // effect's particles.
                Particles.GetComponent<Renderer>().material = new Material(Material);
                Particles.GetComponent<Renderer>().material.mainTexture = texture;

                // Kept inactive until Animate starts the burst.
                Particles.gameObject.SetActive(false);
                _isNeedParticles = true;
            }
            _collectedResouresInfo = _stateManager.Display.AddChild(CollectedResouresPlacer, "CollectedResourceInfo").GetComponent<UiCollectedResourceInfo>();
            // When no icon is given, the icon widget is disabled instead of being left with an
            // empty sprite.
            if (!string.IsNullOrEmpty(icon))
            {
                var contentCollected = (ContentView)_stateManager.Views.ContentsView[collectedIcon];
                UIAtlas atlas = stateManager.Display.LoadAtlas(contentCollected);
                _collectedResouresInfo.Icon.atlas = atlas;
                _collectedResouresInfo.Icon.spriteName = contentCollected.Sprite;
                _collectedResouresInfo.Icon.MakePixelPerfect();
            }
            else
            {
                _collectedResouresInfo.Icon.enabled = false;
            }

            // With a booster, its view is shown in BoosterPlacer and the amount label is hidden.
            // Animate still writes the text, but it stays invisible.
            if (_boosterView != null)
            {
                var boosterView = _stateManager.Display.AddChild(_collectedResouresInfo.BoosterPlacer, "BoosterViewObject").GetComponent<BoosterViewObject>();
                boosterView.SetBooster(_stateManager, _boosterView);
                boosterView.OverlayIcon.enabled = false;
                _collectedResouresInfo.Label.enabled = false;
            }
        }

        protected override IEnumerator Animate()
        {
            // Example: an amount of 1500 shows as "+" followed by GameHelper.GetDigitString's
            // output for 1500, with a thin space (U+2009) passed as its separator argument.
            _collectedResouresInfo.Label.text = "+" + GameHelper.GetDigitString(_amount, "\u2009");

            _animation.Play("FX_CollectedResources");
            if (_isNeedParticles)
            {
                Particles.gameObject.SetActive(true);
                Particles.Play();
            }
            // The coroutine ends right after starting the clip and particles, and those then run
            // on their own.
            yield break;
        }
    }
}
