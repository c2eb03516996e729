/*
 * Drives one shop entry for a building template: it builds the preview, shows the price and a
 * built-count label, locks the entry behind requirement text, and turns clicks or a horizontal
 * drag into a building placement. Init builds the preview once from level "0" of builder map "0"
 * and stores the starting colours. UpdateView then refreshes price, counter and lock state, and
 * either tints the entry grey or restores the colours through ShowCap. DoOnClicked reads the
 * _locked, _crystalsDialogOpen and _showCaphudText flags. It may open a dialog that calls it
 * again, or it reaches CreateBuilding.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.framework.models.requirement;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.resources.resources;
using Assets.framework.models.buildings;
using Assets.game.modelsView.resources;
using Assets.game.modelsView.content;
using assets.framework.models.buildings.levels;
using assets.framework.models.prices;
using Assets.game.views.Prices;
using Assets.game.views.requirements.requirementStrings;
using assets.framework.core.factories;
using Assets.game.stateManager.display.DialogModel;
using Assets.game.views.Dialogs;
using Assets.game.Components;
using Assets.game.modelsView.buildings;
using Assets.game.modelsView.buildings.levels;
using Assets.game.views.Builder;
using Assets.game.views.Builder.Buildings;
using Assets.game.views.Buttons;

namespace Assets.game.views.Inventory
{
	public class UiShopItemView : UiBaseShopItemView
	{
		public GameObject CapStorageGo;
		public UISprite CapStorageSprite;
		public UILabel CapStorageLabel;
		public UISprite LockedIcon;
		
		public GameObject ArrowGameObject;

		/// <summary>
		/// True while the buy-for-crystals dialog from DoOnClicked is open, so further clicks
		/// return early until the dialog is destroyed.
		/// </summary>
		private bool _crystalsDialogOpen;
		/// <summary>
		/// Set when a horizontal drag starts the spawn coroutine, so later drag events do not start
		/// another one.
		/// </summary>
		private bool _spawnBuildingStarted;
		/// <summary>
		/// Sum of the drag deltas, used by OnDrag to tell a sideways drag from vertical movement.
		/// </summary>
		private Vector2 _currentDragVector;

		/// <summary>
		/// Set by ShowCap when the storage-cap requirement fails, and read at the end of
		/// DoOnClicked to show a warning after the building is created.
		/// </summary>
		private bool _showCaphudText;

		/// <summary>
		/// Colours captured in Init so ShowCap can undo the grey tint that UpdateView applies to
		/// locked entries.
		/// </summary>
		private Color32 _initColorBackground;
		private Color32 _initColorDescrition;
		private Color32 _initColorPriceBack;

		public override void Init(Assets.game.stateManager.StateManager stateManager, BuildingTemplate buildingTemplate, UiBuilderView uiBuilderView, string _paintId = "") {
			base.Init(stateManager, buildingTemplate, uiBuilderView, _paintId);
			this.Animation.enabled = false;
			this._currentDragVector = Vector3.zero;
			// Captured before UpdateView can tint anything, so these are the prefab colours.
			this._initColorBackground = (Color32)this.BackgroundSprite.color;
			this._initColorDescrition = (Color32)this.DescritionLabel.color;
			this._initColorPriceBack = (Color32)this.PriceBack.color;
			
			this.CapStorageGo.SetActive(false);
			UiButtonController uiButtonController = this.GetComponent<UiButtonController>();
			if (uiButtonController != null) {
				uiButtonController.Init(stateManager, null);
			}

			// The preview is always taken from builder map "0" and building level "0", whatever
			// the player's current level.
			var buildingView = stateManager.Views.BuilderMapsView["0"].BuildingsView[BuildingTemplate.Id];
			var levelView = buildingView.LevelsView["0"];

			var itemPlacerChild = this._stateManager.Display.AddChild(this.ItemPlacer,
				levelView.Content, true);

			//	Add lock
			var contentView = _stateManager.Views.ContentsView[buildingView.LockedIcon];
			UIAtlas lockAtlas = this._stateManager.Display.LoadAtlas(contentView);
			LockedIcon.atlas = lockAtlas;
			LockedIcon.spriteName = contentView.Sprite;
			LockedIcon.MakePixelPerfect();
					
			//	Move items
			var iconLocalSizeShift = (int)ItemPlacer.GetComponent<UIWidget>().localSize.y / 2;

			itemPlacerChild.GetComponent<UiBuildingView>().ShopItemPrepare(1.5f);
			NGUITools.SetLayer(itemPlacerChild, LayerMask.NameToLayer("UIDialog"));
			// Moves the preview down by half the ItemPlacer widget height; for a widget 120 units
			// tall the preview drops 60 local units.
			itemPlacerChild.transform.localPosition = new Vector3(itemPlacerChild.transform.localPosition.x,
				itemPlacerChild.transform.localPosition.y - iconLocalSizeShift);
			// Local simulation makes particles follow the preview's transform, so they move with
			// the entry instead of staying behind in world space.
			SetParticlesLocalSimulationSpace(itemPlacerChild);
			
			// Outside mobile, every renderer goes to the Default sorting layer; objects named
			// "Shadow" get order 5 and the rest shift up by 5, so an order of 2 becomes 7.
			if (!ScreenInfo.IsMobile) {
				var renderersList = itemPlacerChild.GetComponentsInChildren<Renderer>(true);
				
				foreach (var layerRecursive in renderersList) {
					layerRecursive.sortingLayerName = "Default";
					layerRecursive.sortingOrder = layerRecursive.gameObject.name == "Shadow" ? 5 : layerRecursive.sortingOrder + 5;
				}
			}	
		}

		public override void UpdateView(bool marked = false, bool locked = false) {
			base.UpdateView(marked, locked);
			LoadPrice();

			// The counter shows the SelectRequirement amount against Limit(), or else the limited
			// resource against Maximum plus Boost: 3 built, maximum 5 and boost 1 gives "3 / 6".
			// With neither requirement the label keeps its old text.
			var selectRequirement = BuildingTemplate.Requirement.GetRequirement<SelectRequirement>() as SelectRequirement;
			if (selectRequirement != null) {
				var sourceLimitedResource = selectRequirement.Path.PathResult.GetResult<LimitedResource>();
				BuiltLabel.text = sourceLimitedResource.Amount + " / " + selectRequirement.Limit();
			}
			else {
				var limitedResourceNotMaximumRequirement =
					BuildingTemplate.Requirement
						.GetRequirement<LimitedResourceNotMaximumRequirement>() as LimitedResourceNotMaximumRequirement;
				if (limitedResourceNotMaximumRequirement != null) {
					var limitedResource = limitedResourceNotMaximumRequirement.Path.PathResult.GetResult<LimitedResource>();
					BuiltLabel.text = limitedResource.Amount + " / " + (limitedResource.Maximum + limitedResource.Boost);					
				}
			}

			var checkLocked = false;

			if (!BuildingTemplate.Requirement.Check()) {
				// Hides the preview only on the change into the locked view; lines below set the
				// final visibility anyway.
				if (!this._lockedView.activeSelf)
					ItemPlacer.SetActive(false);
				this._lockedView.SetActive(true);

				var requirementView = (RequirementStringView) FactoryManager.Instance.Build(typeof(RequirementStringView), BuildingTemplate.Requirement.Id(),
					this._stateManager, BuildingTemplate.Requirement);
				// фильтрация на боевку
				foreach (var requirementStringView in requirementView.RequirementStrings) {
					// Short lock text is chosen by priority: a battle requirement first, then a
					// select requirement, then a limited-resource-not-maximum requirement. The
					// first match wins.
					if (requirementStringView is BattleRequirementStringView) {
						this.LockedLabel.text = requirementStringView.RequirementShortString;
						checkLocked = true;
						break;
					}
				}

				if (!checkLocked)
					foreach (var requirementStringView in requirementView.RequirementStrings) {
						if (requirementStringView is SelectRequirementStringView) {
							this.LockedLabel.text = requirementStringView.RequirementShortString;
							checkLocked = true;
							break;
						}
					}

				if (!checkLocked)
					foreach (var requirementStringView in requirementView.RequirementStrings) {
						if (requirementStringView is LimitedResourceNotMaximumRequirementStringView) {
							this.LockedLabel.text = requirementStringView.RequirementShortString;
							checkLocked = true;
							break;
						}
					}
			}

			// checkLocked is true only when one of those three string types was found, so a
			// failing requirement without any of them still shows the entry as unlocked.
			this._lockedView.SetActive(checkLocked);
			ItemPlacer.SetActive(!checkLocked);
			BuiltLabel.enabled = !checkLocked;
			PriceGo.SetActive(!checkLocked);

			if (!checkLocked) {
				ShowCap();
			}
			else {
				// Grey tint for locked entries; ShowCap restores the saved colours when the entry
				// unlocks.
				this.BackgroundSprite.color = new Color32(200, 200, 180, 255);
				this.DescritionLabel.color = new Color32(150, 150, 150, 255);
				this.PriceBack.color = new Color32(92, 92, 92, 255);
				this.CapStorageGo.SetActive(false);
			}
		}
		private void SetParticlesLocalSimulationSpace(GameObject go)
		{
			var particles = go.GetComponentsInChildren<ParticleSystem>();
			foreach (var particle in particles) {
				particle.simulationSpace = ParticleSystemSimulationSpace.Local;
			}
		}
		
		/// <summary>
		/// Price shown is that of level "0", with the amount resolved through the player's Randoms
		/// and a thin space passed as the digit separator. The icon comes from the resource the
		/// price points to.
		/// </summary>
		private void LoadPrice() {
			var level = BuildingTemplate.Levels["0"];
			var destinationLimitedResource = level.Price.Path.PathResult.GetObject<LimitedResource>();
			PriceLabel.text = GameHelper.GetDigitString(
				((ResourcePrice) level.Price).Amount.Number(_stateManager.Player.Randoms), "\u2009");
			if (!level.Price.Check()) {
				// Red text with a dark red outline marks a price the player cannot pay yet.
				PriceLabel.color = new Color(0.9019608f, 0.078431375f, 0.078431375f, 1f);
				PriceLabel.effectColor = new Color(0.39215687f, 0.039215688f, 0.039215688f, 1f);
			}
			else {
				PriceLabel.color = Color.white;
				PriceLabel.effectColor = new Color32(80, 50, 30, 255);
			}

			var limitedResourceView = this._stateManager.Views.LimitedResourcesView[destinationLimitedResource.Id];
			var contentView = this._stateManager.Views.ContentsView[limitedResourceView.IconMedium];
			UIAtlas atlas = this._stateManager.Display.LoadAtlas(contentView);
			PriceSprite.atlas = atlas;
			PriceSprite.spriteName = contentView.Sprite;
		}
		
		private void ShowCap() {
			this.BackgroundSprite.color = this._initColorBackground;
			this.DescritionLabel.color = this._initColorDescrition;
			this.PriceBack.color = this._initColorPriceBack;
			
			//	Show Cap Storage
			var requirement = this.BuildingTemplate.Requirement.GetRequirement<LimitedResourceRequirement>() as LimitedResourceRequirement;
			if (requirement != null) {
				CapStorageGo.SetActive(true);
				LimitedResource destinationLimitedResource =requirement.Path.PathResult.GetResult<LimitedResource>();
				var limitedResourceView = this._stateManager.Views.LimitedResourcesView[destinationLimitedResource.Id];
				var contentView = this._stateManager.Views.ContentsView[limitedResourceView.IconMedium];
				UIAtlas atlas = this._stateManager.Display.LoadAtlas(contentView);
				CapStorageSprite.atlas = atlas;
				CapStorageSprite.spriteName = contentView.Sprite;
				CapStorageLabel.text = requirement.Amount.ToString();
				if (!requirement.Check()) {
					CapStorageLabel.color = Color.red;
					_showCaphudText = true;
				}
				else {
					CapStorageLabel.color = Color.white;
					_showCaphudText = false;
				}
			}
		}

		/// <summary>
		/// Plays the attention animation and shows the arrow only while the entry is marked;
		/// otherwise both are stopped and hidden.
		/// </summary>
		public void RefreshArrow() {
			Animation.enabled = _marked;
			if (_marked) {
				Animation.Play("Attention_UIShopItemView");
			}
			else {
				Animation.Stop();
			}
			ArrowGameObject.SetActive(_marked);
		}

		/// <summary>
		/// Called with drag deltas on desktop only. Vertical drift beyond 5 units clears the sum,
		/// and a summed x above 40 spawns once. For example, deltas (15,1), (15,2), (15,1) give x
		/// 45 and y 4, which triggers the spawn.
		/// </summary>
		void OnDrag(Vector2 delta) {
			if (ScreenInfo.IsMobile) {
				return;
			}
			this._currentDragVector += delta;
			
			if (this._currentDragVector.y > 5f || this._currentDragVector.y < -5f) {
				this._currentDragVector = Vector2.zero;
				return;
			}

			if (this._currentDragVector.x > 40f && !_spawnBuildingStarted) {
				_spawnBuildingStarted = true;
				StartCoroutine(SpawnUnderMouse());
			}
		}

		private IEnumerator SpawnUnderMouse() {
			// Waits 0.2 seconds before DoOnClicked(true) so the new building attaches to the
			// mouse.
			yield return new WaitForSeconds(0.2f);
			DoOnClicked(true);
		}

		public override void ItemWasClicked() {
			DoOnClicked();
		}

		public override void DoOnClicked(bool lockToMouse = false) {
			// The base runs before the lock check, so locked entries still get its handling.
			base.DoOnClicked();
			if (this._locked)
				return;

			if (_crystalsDialogOpen)
				return;

			var price = this.BuildingTemplate.Levels["0"].Price;
			var price2 = (LimitedResourcePrice) price;
			LimitedResource destinationResource = price2.Resource();

			var limitedResource = (PriceView) FactoryManager.Instance.Build(typeof(PriceView), price2.Type,
				this._stateManager, price2);

			// Stops if the price exceeds storage capacity. With Maximum 1000 and Boost 200 the cap
			// is 1200, so a price of 1500 shows the HUD text and returns.
			if (destinationResource.Maximum + destinationResource.Boost < limitedResource.Amount) {
				_stateManager.Display.ShowHUDText(Localization.Get("ui-price_bigger_capacity"), Color.red, new Vector3(100, 300, 0));
				return;
			}

			Building building;
			
			// With no free construction slot, buildings in map "0" are scanned. The first one
			// under construction, if the template requirement holds, hides the shop and offers a
			// speed-up dialog. Buildings that are almost completed are completed during the scan.
			if (!_stateManager.Player.BuilderMaps["0"].CurrentConstructions.CheckFreeConstruction()) {
				foreach (var builderMapsPair in _stateManager.Player.BuilderMaps["0"].Buildings) {
					foreach (var buildingTemplatePair in builderMapsPair.Value.GetCollection()) {
						building = (Building) buildingTemplatePair.Value;
						if (building.CheckIsUnderConstruction() && BuildingTemplate.Requirement.Check()) {
							this._building = building;
							this._stateManager.Display.CurrentShopView.Hide();

							IDialogModel dialogModel;
							// An unaffordable price gets the combined buy-resource-and-speed-up
							// dialog; otherwise only a crystal speed-up is offered.
							if (!price.Check()) {
								dialogModel = new UiBuyResourceAndSpeedUp(_stateManager, _uiBuilderView,
									this._building, BuildingTemplate, builderMapsPair.Value,
									price as LimitedResourcePrice);
							}
							else {
								dialogModel = new UiConfirmSpeedForCrystals(_stateManager, _uiBuilderView,
									this._building, BuildingTemplate, builderMapsPair.Value);
							}

							var dialogController = _stateManager.Display.ShowDialog("UiSkipRequirement", new Dictionary<string, object> {
								{
									"dialogModel",
									dialogModel
								}
							});
							// On confirm the whole click is replayed with the same lockToMouse, so
							// every check runs again after the slot is freed.
							dialogController.OnConfirmed = isConfirmed => {
								if (isConfirmed) {
									this.DoOnClicked(lockToMouse);
								}
							};

							return;
						}
						
						if (building.CheckAlmostCompleted()) {
							building.Complete();
						}
					}
				}
			}
			
			// An unaffordable price with met requirements opens the buy-for-crystals dialog when
			// capacity allows; either way the click ends here.
			if (!price.Check() && BuildingTemplate.Requirement.Check()) {
				if (destinationResource.Maximum + destinationResource.Boost >= limitedResource.Amount) {
					this._crystalsDialogOpen = true;
					var dialogModel = new UiBuyForCrystalsDialog(this._stateManager, price2);
					UiDialogController dialogController = _stateManager.Display.ShowDialog("UiSkipRequirement", new Dictionary<string, object> {
						{
							"dialogModel",
							dialogModel
						}
					});
					// When the dialog closes the flag is cleared, and the click is retried without
					// lockToMouse only if the price can now be paid.
					dialogController.OnDestroyedDialog += () => {
						this._crystalsDialogOpen = false;
						if (price.Check())
							this.DoOnClicked();
					};
				}

				return;
			}
			
			CreateBuilding(lockToMouse);

			// Tells the tutorial which template was chosen; a template Id of "farm" gives
			// "shop_farm_selected".
			if (_stateManager.TutorialDirector.IsEnabled) {
				_stateManager.TutorialDirector.SkipCondition("shop_" + BuildingTemplate.Id + "_selected");
			}

			// Shown after creation when ShowCap found the storage-cap requirement failing.
			if (_showCaphudText) {
				_stateManager.Display.ShowHUDText(Localization.Get("ui-exceed_maximum_level_defence"), Color.red, new Vector3(100, 300, 0));
			}
		}

		private void CheckUnderConstruction(bool lockToMouse = false) {
			
		}
	}
}
