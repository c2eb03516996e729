/*
 * Displays one reward of a starter pack. Init scales and tilts the cell, then picks how to draw
 * the reward: a booster widget first, else a shop prefab with a small resource icon, else a large
 * hero icon, leaving both icons hidden for anything else. It also toggles a light effect and a
 * bonus caption. The parent dialog sets IsAditionalItem, replays particles with ResetParticles
 * during its staggered reveal, and moves the item between grids with OnChangeOrientation.
 */
using Assets.game.logger;
using Assets.game.modelsView.content;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;
using Assets.game.views.Boosters;
using Assets.game.views.rewards;
using UnityEngine;

namespace Assets.game.views.Dialogs.starterPackView
{
    public class UiStarterPackItem : MonoBehaviour
    {
        public UIWidget Root;
        public GameObject PrefabPlacer;
        public UISprite MainIcon;
        public UISprite ResourceIcon;
        public UILabel Text;
        public GameObject LightObject;
        public UILabel BonusText;
        public Animation Animation;

        /// <summary>
        /// Set by the dialog before Init; decides which grid the item joins when the layout is
        /// vertical.
        /// </summary>
        public bool IsAditionalItem { get; set; }

        public void Init(StateManager stateManager, RewardView rewardView, assets.framework.models.rewards.Reward reward, Vector2 scaleFactor, bool showLight = false, bool showBonus = false, int rotate = 0)
        {
            // Scales the current size and truncates to whole pixels, e.g. a 150 by 151 root with
            // factor (1, 1.1) becomes 150 by 166; calling Init again would scale the already
            // scaled size.
            var currentWidth = Root.width * scaleFactor.x;
            var currentHeight = Root.height * scaleFactor.y;
            Root.width = (int)(currentWidth);
            Root.height = (int)(currentHeight);

            // Both icons start hidden; only the matching branch below turns one on.
            MainIcon.enabled = false;
            ResourceIcon.enabled = false;

            // Only the z angle, in degrees, is driven by rotate; the dialog passes its layout's
            // Rotate only for the last reward and 0 otherwise.
            gameObject.transform.localRotation = Quaternion.Euler(new Vector3(gameObject.transform.localRotation.x, gameObject.transform.localRotation.y, rotate));

            if (!string.IsNullOrEmpty(rewardView.BoosterId))
            {
                var boosterView = stateManager.Views.Match3View.BoosterMatch3View[rewardView.BoosterId];
                var boosterViewObject = stateManager.Display.AddChild(PrefabPlacer, "BoosterViewObject")
                  .GetComponent<BoosterViewObject>();
                boosterViewObject.SetBooster(stateManager, boosterView, 0);
                boosterViewObject.OverlayIcon.enabled = false;

                // Boosters show their amount with a leading asterisk, e.g. 3 becomes *3.
                Text.text = "*" + rewardView.Amount;
            }
            else if (!string.IsNullOrEmpty(rewardView.ShopPrefab))
            {
                var obj = stateManager.Display.AddChild(PrefabPlacer, rewardView.ShopPrefab, false);
                // Particles in the spawned prefab are started explicitly right after it is added.
                var particleSystems = obj.GetComponentsInChildren<ParticleSystem>();
                foreach (var particleSystem in particleSystems)
                {
                    particleSystem.Play();
                }

                Text.text = rewardView.Amount.ToString();
                var contentView = stateManager.Views.ContentsView[rewardView.IconSmall];
                var atlas = stateManager.Display.LoadAtlas(contentView);
                ResourceIcon.enabled = true;
                ResourceIcon.atlas = atlas;
                ResourceIcon.spriteName = contentView.Sprite;
                // Resizes the sprite to its source size in the atlas.
                ResourceIcon.MakePixelPerfect();
            }
            else if (reward is framework.models.heroes.HeroReward)
            {
                var contentView = stateManager.Views.ContentsView[rewardView.IconLarge];
                var atlas = stateManager.Display.LoadAtlas(contentView);
                MainIcon.enabled = true;
                MainIcon.atlas = atlas;
                MainIcon.spriteName = contentView.Sprite;
                // Hero rewards show a fixed localized caption instead of an amount.
                Text.text = Localization.Get("ui-hero");
            }


            if (showLight)
            {
                LightObject.SetActive(true);
                var particleSystems = LightObject.GetComponentsInChildren<ParticleSystem>();
                foreach (var particleSystem in particleSystems)
                {
                    particleSystem.Play();
                }
            }
            else
            {
                LightObject.SetActive(false);
            }

            BonusText.text = Localization.Get("ui-starterpack_bonus") + "!";
            // The caption text is always set; only its visibility depends on showBonus.
            BonusText.enabled = showBonus;
        }

        /// <summary>
        /// Restarts every particle system under PrefabPlacer; the dialog calls this when it
        /// reactivates the item during the reveal.
        /// </summary>
        public void ResetParticles()
        {
            var particleSystems = PrefabPlacer.GetComponentsInChildren<ParticleSystem>();
            foreach (var particleSystem in particleSystems)
            {
                particleSystem.Play();
            }
        }

        public void OnChangeOrientation(Transform parent)
        {
            // Reparents while keeping the local position, rotation and scale, so the item lays out
            // relative to its new grid.
            transform.SetParent(parent, false);
        }
    }
}
