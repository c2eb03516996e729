/*
 * Builds the PvP battle's side panel: the moves counter, the opponent's avatar and name, one item
 * per lootable resource, the win rating reward and the defeat rating penalty. Init picks the
 * orientation layout first, because every child is added under a placer of that layout. It then
 * fills the panel and subscribes to the field's building-destroyed animation. Destroyed buildings
 * raise the battle's crushed percentages, using building counts that LoadOpponentResources
 * gathers. Resource changes reported by the items are forwarded through OnResourcesChanged, and
 * OnChangeOrientation moves every created child into the placers of the newly chosen layout.
 */
using Assets.framework.models.buildings;
using Assets.framework.models.pvp_maps;
using Assets.framework.models.social_connect;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.modelsView.characters;
using Assets.game.stateManager;
using Assets.game.views.Field;
using Assets.game.views.Orientation;
using Assets.game.views.Widgets.UIPointsView;
using Assets.game.views.Widgets.UiPvpResourceView;
using assets.framework.models.resources.staticResources;
using UnityEngine;

namespace Assets.game.views.Widgets
{
    public class UiPvpLootView : MonoBehaviour
    {
        /// <summary>
        /// There are three layouts; Current points at the one whose root is active.
        /// </summary>
        public UiPvpLootViewOrientationController Portrait;
        public UiPvpLootViewOrientationController Landscape;
        public UiPvpLootViewOrientationController LandscapeIpad;
        protected UiPvpLootViewOrientationController Current;
        /// <summary>
        /// Raised with a resource id and an amount whenever one of the loot items reports a change.
        /// </summary>
        public System.Action<string, int> OnResourcesChanged;
        private StateManager _stateManager;
        private PvpBattle _battle;
        private FieldView _fieldView;
        /// <summary>
        /// Building instances in the opponent's map that have a match-3 task. LoadOpponentResources
        /// counts them in total and separately for gold and food storages, and BuildingDestoyed
        /// divides 100 by these counts.
        /// </summary>
        private int _buildingsAmount;
        private int _storageGoldAmount;
        private int _storageFoodAmount;

        /// <summary>
        /// Loot and defeat items are kept so that OnChangeOrientation can move them into the new
        /// layout's placers.
        /// </summary>
        private readonly System.Collections.Generic.List<UiPvpLootViewItem> _lootList = new System.Collections.Generic.List<UiPvpLootViewItem>();
        private readonly System.Collections.Generic.List<UiPvpLootViewItem> _defeatList = new System.Collections.Generic.List<UiPvpLootViewItem>();
        private UiMoveView _moveView;
        private UiAvatarView _avatarView;
        private UiPointsView _pointsView;

        /// <summary>
        /// SetOrientation must run first, because Current supplies the placer for every child added
        /// below.
        /// </summary>
        public void Init(StateManager stateManager, PvpBattle PvpBattle, FieldView field)
        {
            SetOrientation();
            _stateManager = stateManager;
            _battle = PvpBattle;
            _fieldView = field;

            _moveView = _stateManager.Display.AddChild(Current.MoveObjectPlacer, ScreenInfo.IsMobile ? "UiMovesView_Mobile" : "UiMovesView", true).GetComponent<UiMoveView>();
            _moveView.Init(_stateManager, _fieldView.Model, _fieldView);

            // Only mobile gets the points view with progress. Its portrait panel is tinted with
            // the background's task panel color and its landscape panel with the default color.
            if (ScreenInfo.IsMobile)
            {
                _pointsView = _stateManager.Display.AddChild(Current.MoveObjectPlacer, "UiPointsWithProgressView_Mobile").GetComponent<UiPointsView>();
                _pointsView.InitPvp(_stateManager, _fieldView);

                SetPanelColors(Portrait, _fieldView.BackgroundView.PanelTaskColor);
                SetPanelColors(Landscape, _fieldView.BackgroundView.PanelTaskColorDefault);
            }

            _avatarView = _stateManager.Display.AddChild(Current.AvatarPlacer, "ui_avatar_view", true).GetComponent<UiAvatarView>();
            _avatarView.Init(_stateManager, 60, 60);
            // Cleared first, because the real name is filled in later from the character data or
            // from the user lookup callback.
            Current.AvatarName.text = string.Empty;
            // A fake opponent has its avatar and name in the local character views. A real
            // opponent is looked up by id and filled in by OnUserLoaded.
            if (_battle.FakeFriend)
            {
                CharacterInit();
            }
            else
            {
                _stateManager.AllUsers.Get(PvpBattle.OpponentId, OnUserLoaded);
            }

            // The subscription comes after LoadOpponentResources, so the building counts are set
            // before any destroy event divides by them.
            LoadOpponentResources();
            _fieldView.AnimateDestroyBuildingAction += BuildingDestoyed;
        }

        /// <summary>
        /// Background and gradient take the field background's shared panel colors; the enemy, loot
        /// and defeat backgrounds take the given color.
        /// </summary>
        private void SetPanelColors(UiPvpLootViewOrientationController panel, Color32 color)
        { 
            panel.BackgroundSprite.color = _fieldView.BackgroundView.PanelMainColor;
            panel.GradientSprite.color = _fieldView.BackgroundView.PanelGradientColor;
            panel.EnemyBackgroundSprite.color = color;
            panel.LootBackgroundSprite.color = color;
            panel.DefeatBackground.color = color;
        }

        private void SetOrientation()
        {
            if (Current != null)
            {
                Current.Root.SetActive(false);
            }

            // Horizontal mobile screens use Landscape, horizontal non-mobile screens use
            // LandscapeIpad, and vertical screens use Portrait. The previous root was turned off
            // above, so only one layout shows.
            Current = ScreenInfo.IsHorizontal ? (ScreenInfo.IsMobile ? Landscape : LandscapeIpad) : Portrait;
            Current.Root.SetActive(true);
        }

        private void CharacterInit()
        {
            BattleCharacterView enemy = _stateManager.Views.CharactersView.BattleCharacters[_battle.OpponentId];
            if (_avatarView != null)
            {
                _avatarView.Load(_stateManager.Display.ResourcesImageUrl + enemy.AvatarPath);
            }

            Current.AvatarName.text = Localization.Get(enemy.Name);
        }

        /// <summary>
        /// A null result leaves the avatar unloaded and the name empty.
        /// </summary>
        private void OnUserLoaded(SocialConnect socialConnect)
        {
            if (socialConnect == null)
            {
                return;
            }

            if (_avatarView != null)
            {
                _avatarView.Load(socialConnect.SocialInfo.PhotUrl);
            }

            if (Current.AvatarName != null)
            {
                Current.AvatarName.text = socialConnect.SocialInfo.Name;
            }
        }

        /// <summary>
        /// Each destroyed building adds ceil(100 / count) to the matching percentage, capped at
        /// 100. With 3 buildings, each adds ceil(33.3) = 34, so the third reaches 102 and is
        /// clamped to 100. With 2 gold storages, each adds 50 to the gold percentage.
        /// </summary>
        private void BuildingDestoyed(BuildingElementBase building)
        {
            if (building.BaseElement == "storage_gold")
            {
                _battle.StorageGoldPercentCrushed += (int)System.Math.Ceiling(100f / _storageGoldAmount);
                if (_battle.StorageGoldPercentCrushed > 100)
                {
                    _battle.StorageGoldPercentCrushed = 100;
                }
            }

            if (building.BaseElement == "storage_food")
            {
                _battle.StorageFoodPercentCrushed += (int)System.Math.Ceiling(100f / _storageFoodAmount);
                if (_battle.StorageFoodPercentCrushed > 100)
                {
                    _battle.StorageFoodPercentCrushed = 100;
                }
            }

            _battle.PercentCrushed += (int)System.Math.Ceiling(100f / _buildingsAmount);
            if (_battle.PercentCrushed > 100)
            {
                _battle.PercentCrushed = 100;
            }
        }

        /// <summary>
        /// Creates the loot items, the win reward item and the defeat penalty item, then counts the
        /// opponent's buildings for the crushed percentages.
        /// </summary>
        private void LoadOpponentResources()
        {
            var index = 0;
            // Only reward keys whose limited resource has a positive amount get an item, and that
            // item shows its amount with a plus sign.
            foreach (var resource in _battle.PvpRewards)
            {
                var resource1 = _battle.LimitedResources[resource.Key];
                if (resource1.Amount > 0)
                {
                    var resourceView = _stateManager.Views.LimitedResourcesView[resource.Key];
                    var ui = _stateManager.Display.AddChild(Current.ResourcePlacer.gameObject, "UIPVP_LootView_Item", true);
                    var item = ui.GetComponent<UiPvpLootViewItem>();
                    _lootList.Add(item);

                    index++;
                    // Prefixes a running number to the object name, so the items get distinct
                    // names in creation order: 1, 2, 3 in front of the prefab name.
                    item.gameObject.name = index + item.gameObject.name;
                    item.Init(_stateManager, _battle, resource1.Amount, resource1.Id, resourceView, _fieldView, "+");
                    item.OnResourceChanged += ChangedResources;
                }
            }

            var reward = _battle.WinRewardPvp;
            // The win reward's static resource id is resolved through the reward path. The same id
            // and view are reused for the defeat item.
            var rewardId = reward.Reward.PinReward().PathResult.GetResult<StaticResource>().Id;
            var winResourceView = _stateManager.Views.StaticResourcesView[rewardId];
            var uiReward = _stateManager.Display.AddChild(Current.ResourcePlacer.gameObject, "UIPVP_LootView_Item", true);
            var itemReward = uiReward.GetComponent<UiPvpLootViewItem>();

            _lootList.Add(itemReward);

            // During the tutorial, the shown reward comes from the tutorial player's pvp value
            // instead of the battle's start rating reward.
            var amount = _battle.StartRatingReward;
            if (_stateManager.TutorialDirector.IsEnabled)
            {
                amount = _stateManager.Views.TutorialsView["0"].TutorialPlayer.GetInt("pvp");
            }

            itemReward.Init(_stateManager, _battle, amount, rewardId, winResourceView, _fieldView, "+");

            // Runs after all loot items are added, so they are laid out together.
            Current.ResourcePlacer.Reposition();
            var uiRatingPenalty = _stateManager.Display.AddChild(Current.RewardRatingPenaltyPlacer, "UIPVP_LootView_Item", true);

            var itemDefeat = uiRatingPenalty.GetComponent<UiPvpLootViewItem>();
            _defeatList.Add(itemDefeat);

            itemDefeat.Init(_stateManager, _battle, _battle.StartRatingPrice, rewardId, winResourceView, _fieldView, "-");

            // During the tutorial the penalty is shown as 0, even though the item was set up with
            // the battle's start rating price.
            if (_stateManager.TutorialDirector.IsEnabled)
            {
                itemDefeat.SetAmountString("0");
            }

            // On non-mobile layouts, when no rating is at stake on defeat, the penalty row is
            // hidden and the dialog background shrinks to 600.
            if (!ScreenInfo.IsMobile && _battle.StartRatingPrice == 0)
            {
                Current.RewardRatingPenaltyGo.SetActive(false);
                Current.DialogBackground.height = 600;
            }

            // Buildings with no collection, an empty one, or no match-3 task are skipped. Every
            // instance of the rest counts once toward the total, and gold or food storages also
            // count toward their storage count.
            foreach (var building in _battle.BuilderMap.Buildings)
            {
                var buildingView = _stateManager.Views.BuilderMapsView["0"].BuildingsView[building.Value.Id];

                BuildingCollection collection = building.Value.GetCollection();
                if (collection == null || collection.Count == 0 || buildingView.Match3Task == null)
                {
                    continue;
                }

                foreach (var build in collection)
                {
                    if (buildingView.Id == "storage_gold")
                    {
                        _storageGoldAmount++;
                    }

                    if (buildingView.Id == "storage_food")
                    {
                        _storageFoodAmount++;
                    }

                    _buildingsAmount++;
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any player building's level "0" storage effect price resolves to
        /// a limited resource with the given id, and false if none does.
        /// </summary>
        private bool CheckResource(string resourceId)
        {
            foreach (var building in _stateManager.Player.BuilderMaps["0"].Buildings)
            {
                foreach (var buildingItem in building.Value.GetCollection())
                {
                    var item = (Assets.framework.models.buildings.Building)buildingItem.Value;
                    if (building.Value.Levels["0"].StorageEffectPrice.Path != null)
                    {
                        var res = building.Value.Levels["0"].StorageEffectPrice.Path.PathResult.GetObject<assets.framework.models.resources.limitedResources.LimitedResource>();
                        if (res.Id == resourceId)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private void ChangedResources(string type, int amount)
        {
            if (OnResourcesChanged != null)
            {
                OnResourcesChanged(type, amount);
            }
        }

        /// <summary>
        /// From the idle battle state this fires the show trigger, and from the show-phrases state
        /// it fires the hide trigger. In any other state, such as mid-transition, it does nothing.
        /// </summary>
        public void ShowPhrases()
        {
            var animator = GetComponent<Animator>();
            var animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);

            var showPhrasesId = Animator.StringToHash("Base Layer.PvpShowPhrases");
            var idleId = Animator.StringToHash("Base Layer.Idle Battle");
            var showId = Animator.StringToHash("ShowPhrases");
            var hideId = Animator.StringToHash("HidePhrases");

            if (animatorStateInfo.nameHash == idleId)
            {
                animator.SetTrigger(showId);
            }
            else if (animatorStateInfo.nameHash == showPhrasesId)
            {
                animator.SetTrigger(hideId);
            }
        }

        /// <summary>
        /// Reparents the panel, switches layout, then moves the moves view, points view and every
        /// loot and defeat item into the new placers. The resource placer is repositioned once the
        /// loot items are in it.
        /// </summary>
        public void OnChangeOrientation(GameObject parent)
        {
            transform.SetParent(parent.transform, false);
            SetOrientation();

            _moveView.OnChangeOrientation(Current.MoveObjectPlacer);

            if (_pointsView != null)
            {
                _pointsView.OnChangeOrientation(Current.MoveObjectPlacer);
            }

            foreach (var uiPvpLootViewItem in _lootList)
            {
                uiPvpLootViewItem.OnChangeOrientation(Current.ResourcePlacer.gameObject);
            }

            Current.ResourcePlacer.Reposition();

            foreach (var uiPvpLootViewItem in _defeatList)
            {
                uiPvpLootViewItem.OnChangeOrientation(Current.RewardRatingPenaltyPlacer);
            }
        }

        private void OnDestroy()
        {
            // If Init never set a field view, there is no subscription to remove.
            if (_fieldView == null)
            {
                return;
            }

            _fieldView.AnimateDestroyBuildingAction -= BuildingDestoyed;
        }
    }
}
