/*
 * Fills one reward result entry. For a booster reward it hides the plain icon and spawns a small
 * booster object under the placer; otherwise it sets the icon from the content table and hides the
 * placer. The amount label is set last in both cases.
 */
using Assets.AssetLib;
using Assets.game.modelsView.content;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;
using Assets.game.views.Boosters;
using Assets.game.views.rewards.results;
using UnityEngine;

namespace Assets.game.views.ResourcesView
{
  public class CommonResourceRewardResultView : MonoBehaviour
  {
    public UILabel Amount;
    public UISprite Icon;
    public GameObject ResourcePrefabPlacer;

    public void Init(StateManager stateManager, RewardResultView rewardResultView)
    {
      string str = rewardResultView.Amount.ToString();
      if (!string.IsNullOrEmpty(rewardResultView.BoosterId))
      {
        // Booster amounts get a leading asterisk, so an amount of 3 shows as *3.
        str = "*" + str;
        this.Icon.gameObject.SetActive(false);
        BoosterMatch3View boosterMatch3View = stateManager.Views.Match3View.BoosterMatch3View[rewardResultView.BoosterId];
        // The booster object is added as a child of ResourcePrefabPlacer, so the placer stays
        // active in this branch and is hidden only in the other.
        BoosterViewObject component = stateManager.Display.AddChild(this.ResourcePrefabPlacer, "BoosterViewObjectSmall", true, false, null).GetComponent<BoosterViewObject>();
        component.SetBooster(stateManager, boosterMatch3View, 50);
        // The spawned object's overlay icon is switched off.
        component.OverlayIcon.enabled = false;
      }
      else
      {
        // The reward's Icon is a key into the content table, which supplies the atlas and sprite
        // name.
        ContentView contentView = stateManager.Views.ContentsView[rewardResultView.Icon];
        UIAtlas atlas = stateManager.Display.LoadAtlas(contentView);
        this.Icon.atlas = atlas;
        this.Icon.spriteName = contentView.Sprite;
        this.ResourcePrefabPlacer.SetActive(false);
      }
      this.Amount.text = str;
    }
  }
}
