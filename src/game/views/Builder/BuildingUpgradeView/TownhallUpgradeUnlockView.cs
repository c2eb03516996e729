/*
 * Builds the town hall upgrade panel: an optional extra-buildings reward item, followed by one
 * item for each newly unlocked building and each building level unlocked by the next town hall
 * level. Init stores the state manager and building view and starts the LoadItems coroutine, and
 * that coroutine does all the building. Between stages it waits one frame before adding items,
 * then laying out the table, then wiring the clipped viewport camera. The viewport camera then
 * scrolls to the first item or, when there are few items, is centred with dragging removed.
 * OnDestroy detaches the orientation handler and stops the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using assets.framework.core.factories;
using assets.framework.models.buildings.levels;
using assets.framework.models.rewards;
using Assets.AssetLib;
using Assets.game.modelsView.buildings;
using Assets.game.modelsView.content;
using Assets.game.modelsView.heroes;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using Assets.game.views.Builder.Buildings;
using Assets.game.views.rewards;
using UnityEngine;

namespace Assets.game.views.Builder.BuildingUpgradeView
{
    public class TownhallUpgradeUnlockView : UpgradeUnlockView
    {
        public UIDraggableCamera ViewPortDragCamera;
        public UIViewport ViewPort;
        public Camera ViewPortCamera;
        public UITable UnlocksTable;

        private StateManager _stateManager;
        private UiBuildingView _buildingView;
        /// <summary>
        /// Only building items from FillUnlockedBuildings are tracked here, and the reward item is
        /// not. Its count controls camera placement and whether dragging stays enabled.
        /// </summary>
        private readonly List<GameObject> _items = new List<GameObject>();

        public override void Init(StateManager stateManager, UiBuildingView buildingView)
        {
            _stateManager = stateManager;
            _buildingView = buildingView;

            StartCoroutine(LoadItems());
            // The table is repositioned after every orientation change. OnDestroy must unsubscribe
            // this handler.
            ScreenInfo.OnOrientationChange += OnOrientationChange;
        }

        private void OnOrientationChange()
        {
            UnlocksTable.Reposition();
        }

        private IEnumerator LoadItems()
        {
            var levelId = _buildingView.Building.NextLevelId();
            var level = (Level)_buildingView.Building.Levels.GetChild(levelId);
            var rewardView = (RewardView)FactoryManager.Instance.Build<StateManager, IReward>(typeof(RewardView), level.Reward.Type,
                                                                                              _stateManager, level.Reward);
            var defenceAmount = 0;
            foreach (var view in rewardView.RewardsView)
            {
                // Only limited-resource rewards with the id "buildings" count here. If several
                // match, the last one's amount is used.
                if (view is LimitedResourceRewardView && !string.IsNullOrEmpty(view.ResourceId))
                {
                    if (view.ResourceId == "buildings")
                    {
                        defenceAmount = view.Amount;
                    }
                }
            }
            // A zero amount adds no reward item, so the table then starts with the building items.
            if (defenceAmount != 0)
            {
                var itemDefenceView = NGUITools.AddChild(UnlocksTable.gameObject, _stateManager.Display.LoadPrefab("UIBuildingUpgradeUnlocksItemView"));
                var itemDefenceViewController = itemDefenceView.GetComponent<UiBuildingUpgradeUnlocksItemView>();
                itemDefenceViewController.Init(_stateManager);

                ResourceView resourceView = _stateManager.Views.LimitedResourcesView["buildings"];
                ContentView contentView = _stateManager.Views.ContentsView[resourceView.IconLarge];

                // The icon loads asynchronously, so the sprite stays as the prefab set it until
                // the callback assigns the atlas and sprite name and enables it.
                AssetManager.LoadAsset(contentView.Atlas, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject),
                                       (obj) =>
                                       {
                                           GameObject asset = obj as GameObject;
                                           itemDefenceViewController.ItemSprite.atlas = asset.GetComponent<UIAtlas>();
                                           itemDefenceViewController.ItemSprite.spriteName = contentView.Sprite;
                                           itemDefenceViewController.ItemSprite.enabled = true;
                                       });

                itemDefenceViewController.BackgroundSprite.color = new Color(30.0f / 255, 130.0f / 255, 170.0f / 255,
                                                                             itemDefenceViewController.BackgroundSprite.color.a);
                itemDefenceViewController.Tooltip.SetTitleKey(resourceView.StoreCaptionText);
                itemDefenceViewController.DescriptionLabel.text = "+" + defenceAmount;

                // Each item gets a drag-camera component pointing at the viewport's draggable
                // camera, so dragging an item scrolls the list.
                var dragCamera = itemDefenceViewController.GetComponent<UIDragCamera>() ?? itemDefenceView.AddComponent<UIDragCamera>();
                dragCamera.draggableCamera = ViewPortDragCamera;
            }

            // The frame waits spread item creation over several frames and let the newly added
            // widgets settle before the table is repositioned and the viewport is measured.
            yield return new WaitForEndOfFrame();

            foreach (var unlockedItem in _buildingView.UnlockedNewBuildingsOnUpgrade)
            {
                FillUnlockedBuildings(_stateManager, unlockedItem, "new");
            }

            yield return new WaitForEndOfFrame();

            foreach (var unlockedItem in _buildingView.UnlockedBuildingsOnUpgrade)
            {
                FillUnlockedBuildings(_stateManager, unlockedItem.Key, unlockedItem.Value);
            }

            yield return new WaitForEndOfFrame();
            UnlocksTable.Reposition();

            yield return new WaitForEndOfFrame();
            PrepareViewPort();
        }

        private void PrepareViewPort()
        {
            ViewPort.sourceCamera = _stateManager.Display.UIMainCamera;
            ViewPortCamera.enabled = true;
            ViewPort.enabled = true;
            ViewPortDragCamera.enabled = true;

            // The start position is set only when at least one building item exists, because it
            // reads the first tracked item.
            if (_items.Count > 0)
            {
                SetCameraStartPosition();
            }

            // With fewer than four building items the table is centred, the drag camera is moved
            // to the table's x position and its component is destroyed, so the list can no longer
            // scroll. Setting the field to null afterwards keeps later code from using the
            // destroyed component.
            if (_items.Count < 4)
            {
                UnlocksTable.pivot = UIWidget.Pivot.Center;
                UnlocksTable.Reposition();

                var position = ViewPortDragCamera.transform.position;
                position.x = UnlocksTable.transform.position.x;
                ViewPortDragCamera.transform.position = position;

                Destroy(ViewPortDragCamera);
                ViewPortDragCamera = null;
            }
        }

        private void SetCameraStartPosition()
        {
            var springPosition = ViewPortCamera.GetComponent<SpringPosition>();

            // Disabling the spring stops it from tweening the camera away from the position set
            // below.
            if (springPosition != null)
                springPosition.enabled = false;

            // The viewport size comes from the difference between its corner anchors, and only its
            // absolute width is used.
            var viewportSize = ViewPort.topLeft.localPosition - ViewPort.bottomRight.localPosition;
            var widget = _items[0].GetComponent<UIWidget>();
            // Items without a UIWidget count as 150 units wide, and 40 units of padding are added
            // in either case.
            var widgetWidth = widget == null ? 150 : widget.width;
            widgetWidth += 40;
            // The offset is half the viewport width minus half the padded item width. For an
            // 800-wide viewport and a 150-wide item it is 400 - 95 = 305. Centring the camera on
            // the table's first child and moving it right by that much shows that child near the
            // left edge.
            var offset = (Mathf.Abs(viewportSize.x) / 2) - (widgetWidth / 2f);
            var transform = ViewPortCamera.transform;
            transform.position = UnlocksTable.transform.GetChild(0).position;
            transform.localPosition += Vector3.right * offset;
        }

        private void FillUnlockedBuildings(StateManager stateManager, string unlockedItemKey, string unlockedItemValue)
        {
            BuildingView buildingView = stateManager.Views.BuilderMapsView["0"].BuildingsView[unlockedItemKey];
            int index = 0;
            GameObject unlockedBuildingObj = null;

            // "new" shows the building's level "0" and leaves index at 0. A numeric value shows
            // that level. Any other value loads nothing, so no item is added.
            if (unlockedItemValue == "new")
            {
                unlockedBuildingObj = stateManager.Display.LoadPrefab(buildingView.LevelsView["0"].Content);
            }
            else if (int.TryParse(unlockedItemValue, out index))
            {
                unlockedBuildingObj = stateManager.Display.LoadPrefab(buildingView.LevelsView[index.ToString()].Content);
            }

            if (unlockedBuildingObj != null)
            {
                // A building-specific background prefab is used when one is configured, and
                // otherwise the shared item prefab.
                var unlockedItemGameObj = NGUITools.AddChild(UnlocksTable.gameObject,
                                                             stateManager.Display.LoadPrefab(!string.IsNullOrEmpty(buildingView.InfoUnlocksBackgroundPrefab)
                                                                                                 ? buildingView.InfoUnlocksBackgroundPrefab
                                                                                                 : "UIBuildingUpgradeUnlocksItemView"));

                var uiView = unlockedItemGameObj.GetComponent<UiBuildingUpgradeUnlocksItemView>();

                var obj = NGUITools.AddChild(uiView.ItemPlacer, unlockedBuildingObj);
                obj.GetComponent<UiBuildingView>().UnlockedViewItemPrepare(50);

                if(!string.IsNullOrEmpty(buildingView.InfoUnlocksBackgroundPrefab))
                {
                    // Custom backgrounds move the building model 70 units to the left.
                    obj.transform.localPosition += new Vector3(-70, 0, 0);
                }

                var offsetFromView = buildingView.LevelsView[index.ToString()].InfoViewOffset;
                var offsetCenter = buildingView.LevelsView[index.ToString()].OffsetCenter;

                // The level's offsets apply only when both arrays hold exactly two values.
                // OffsetCenter is scaled by 140 horizontally and 170 vertically and inverted on y.
                // For example, offset (10, 5) with centre (0.5, 0.5) moves the model by (80, -80).
                if(offsetFromView != null && offsetFromView.Length == 2 && offsetCenter != null && offsetCenter.Length == 2)
                {
                    obj.transform.localPosition += new Vector3(offsetFromView[0] + offsetCenter[0]*140, offsetFromView[1] - offsetCenter[1]*170, 0);
                }

                var dragCamera = uiView.GetComponent<UIDragCamera>() ?? unlockedItemGameObj.AddComponent<UIDragCamera>();
                dragCamera.draggableCamera = ViewPortDragCamera;

                uiView.Init(stateManager);
                uiView.Tooltip.SetTitleKey(buildingView.Name);
                uiView.Tooltip.Text = string.Empty;

                // Level 0 and new buildings get the "new" caption. Other levels are shown one
                // higher, so index 3 is displayed as level 4.
                if (unlockedItemValue == "new" || index == 0)
                {
                    uiView.DescriptionLabel.text = Localization.Get("ui-it_new");
                }
                else
                {
                    uiView.DescriptionLabel.text = Localization.Get("ui-lev") + (index + 1);
                }

                // Economics buildings get a green background and every other category gets blue.
                if (buildingView.Category == "economics")
                {
                    uiView.BackgroundSprite.color = new Color(100.0f / 255, 170.0f / 255, 30.0f / 255, uiView.BackgroundSprite.color.a);
                }
                else
                {
                    uiView.BackgroundSprite.color = new Color(30.0f / 255, 130.0f / 255, 170.0f / 255, uiView.BackgroundSprite.color.a);
                }

                // Only items that were actually created are added, so _items reflects what the
                // table shows.
                _items.Add(unlockedItemGameObj);
            }
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the static orientation event from calling into this destroyed
            // view, and stopping coroutines ends LoadItems if it is still running.
            ScreenInfo.OnOrientationChange -= OnOrientationChange;
            StopAllCoroutines();
        }
    }
}
