/*
 * Fills a building info dialog from the "buildingTemplate" and "building" parameters and view data
 * for builder map "0". Init sets the title, level and description text. It places a background
 * prefab and the level's building content. It then adds stat rows to StatsGrid in this order: hit
 * points, then production rate and stored amount when the building has a renewable reward, then
 * storage capacity when its storage price resolves to a limited resource, then any per-level
 * special stats. Each row is added to _statsList, and the list's current count gives the next row
 * its "StatItemN" name. After the rows are laid out, an Ok button is created that hides the
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using assets.framework.core.factories;
using Assets.framework.models.buildings;
using Assets.framework.models.buildings.levels;
using Assets.framework.models.map;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.resources.renewableResources.dynamicRenewableResource;
using assets.framework.models.resources.resources;
using assets.framework.models.rewards;
using Assets.game.Components;
using Assets.game.modelsView.buildings;
using Assets.game.modelsView.content;
using Assets.game.modelsView.map;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using Assets.game.views.Builder;
using Assets.game.views.Builder.Buildings;
using Assets.game.views.rewards;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.views.Builder
{
	public class UiBuildingInfoView : UiDialogController
	{
		public GameObject Root;
		public GameObject BuildingItemPlacer;
		public GameObject OkButtonPlacer;
		public UISprite ItemSprite;
		public UILabel LevelLabel;
		public UILabel InfoLabel;
		public UIGrid StatsGrid;

		private GameObject _buildingItemView;

		/// <summary>
		/// Holds the stat rows in the order they were added; its Count is the index used in each
		/// new row's name.
		/// </summary>
		private readonly List<UiBuildingInfoItemView> _statsList = new List<UiBuildingInfoItemView>();

		#region Init

		protected override void Init()
		{
			base.Init();

			// Both parameters default to null and are dereferenced right away, so whoever opens
			// the dialog must supply both.
			var buildingTemplate = GetParam("buildingTemplate", (BuildingTemplate)null);
			var building = GetParam("building", (Building)null);

			var buildingTemplateView = StateManager.Views.BuilderMapsView["0"].BuildingsView[buildingTemplate.Id];

			HeadLabel.text = Localization.Get(buildingTemplateView.Name);
			// Level ids are zero-based numeric strings, so the displayed number is one higher; for
			// example, id "2" shows as level 3.
			LevelLabel.text = Localization.Get("ui-level") + " " + (int.Parse(building.Level.Id) + 1);
			InfoLabel.text = Localization.Get(buildingTemplateView.Description);
			

			// This background is used when the template view gives no InfoBackgroundPrefab of its
			// own.
			var prefab = "UIBuildingUpgrade_Building_1x1";
			if (!string.IsNullOrEmpty(buildingTemplateView.InfoBackgroundPrefab))
				prefab = buildingTemplateView.InfoBackgroundPrefab;
			StateManager.Display.AddChild(BuildingItemPlacer, prefab);
			// The level content is added after the background, under the same placer, and the
			// returned object is kept in _buildingItemView.
			_buildingItemView = StateManager.Display.AddChild(BuildingItemPlacer, buildingTemplateView.LevelsView[building.Level.Id].Content);
			_buildingItemView.GetComponent<UiBuildingView>().UnlockedViewItemPrepare(10);

			var hp = StateManager.Display.AddChild(StatsGrid.gameObject, "UiBuildingInfoProgressBarItemView");
			// _statsList is still empty here, so the hit-point row is named StatItem0.
			hp.name = "StatItem" + _statsList.Count;
			var hpInfoItemView = hp.GetComponent<UiBuildingInfoItemView>();			
			var contentView = StateManager.Views.ContentsView["icon_info_hp"];
			hpInfoItemView.ItemSprite.atlas = StateManager.Display.LoadAtlas(contentView);
			hpInfoItemView.ItemSprite.spriteName = contentView.Sprite;

			hpInfoItemView.TitleLabel.text = Localization.Get("info-hp");


			// A level without a Match3Element falls back to its Match3ElementTrigger. The same
			// fallback is applied to the top level below.
			var currentElement = buildingTemplateView.LevelsView[building.Level.Id].Match3Element;
			if (string.IsNullOrEmpty(currentElement))
				currentElement = buildingTemplateView.LevelsView[building.Level.Id].Match3ElementTrigger;
			
			// Levels are looked up by consecutive index strings starting at "0", so four levels
			// give a top key of "3".
			var maxLevelIndex = buildingTemplateView.LevelsView.Count()-1;
			var maxElement = buildingTemplateView.LevelsView[maxLevelIndex.ToString()].Match3Element;
			if (string.IsNullOrEmpty(maxElement))
				maxElement = buildingTemplateView.LevelsView[maxLevelIndex.ToString()].Match3ElementTrigger;

			// The top level's hp serves as the bar's maximum.
			var maxHp = StateManager.Views.Match3View.ElementsView[maxElement].Hp;

			int hpBuilding;
			// An illusion shows the hp of the highest-level placed building it mirrors. If no such
			// building exists, GetElementForIllusion returns null and the illusion's own current
			// element is used.
			if (buildingTemplateView.Category == "illusion")
			{
				var illElement = GetElementForIllusion(StateManager.Player.BuilderMaps, buildingTemplateView) ?? currentElement;

				hpBuilding = StateManager.Views.Match3View.ElementsView[illElement].Hp;
			}
			else
				hpBuilding = StateManager.Views.Match3View.ElementsView[currentElement].Hp;

			hpInfoItemView.AmountLabel.text = hpBuilding.ToString();			
			// SetBarAmount takes the maximum first and the current value second, here the
			// top-level hp and this building's hp.
			hp.GetComponent<UiBuildingInfoProgressBarItemView>().SetBarAmount(maxHp, hpBuilding); 

			_statsList.Add(hpInfoItemView);

			var dynamicRenewableResourceReward = building.DynamicRenewableResource.Reward;

			// An empty reward type means the building produces nothing, so both the production row
			// and the stored-amount row are skipped.
			if (dynamicRenewableResourceReward.Type != string.Empty)
			{
				// The factory builds the reward view that matches the reward type; its IconAmount
				// and IconStored pick the icons for the two rows.
				var setAmountRewardView =
					(SetAmountRewardView)
					FactoryManager.Instance.Build<StateManager, SetAmountReward>(typeof (SetAmountRewardView),
					                                                             dynamicRenewableResourceReward.Type,
					                                                             StateManager,
					                                                             dynamicRenewableResourceReward);

				var contentViewAmount = StateManager.Views.ContentsView[setAmountRewardView.IconAmount];
				var makes = StateManager.Display.AddChild(StatsGrid.gameObject, "UiBuildingInfoProgressBarItemView");
				makes.name = "StatItem" + _statsList.Count;
				var makesInfoItemView = makes.GetComponent<UiBuildingInfoItemView>();
				makesInfoItemView.ItemSprite.atlas = StateManager.Display.LoadAtlas(contentViewAmount);
				makesInfoItemView.ItemSprite.spriteName = contentViewAmount.Sprite;

				makesInfoItemView.TitleLabel.text = Localization.Get("info-makes");
				// Dividing the recovery step by the recovery time gives units per second, and
				// multiplying by 3600 gives units per hour. For example, a step of 5 over a time
				// of 60 is about 0.083 per second, shown as 300 per hour. The float casts prevent
				// integer division.
				var amountProcent = (float) building.DynamicRenewableResource.LevelResource.RecoveryStep /
				                    (float)building.DynamicRenewableResource.LevelResource.RecoveryTime;
				makesInfoItemView.AmountLabel.text = ((int)(amountProcent * 3600)) + " " + Localization.Get("info-per_hour");
				makesInfoItemView.AmountAddLabel.text = string.Empty;

				// The top level's hourly rate is the bar's maximum, so a building already at the
				// top level shows a full bar.
				var levelInfoMax = building.DynamicRenewableResource.GetLevelInfo(maxLevelIndex.ToString());
				var amountProcentMax = (float)levelInfoMax.RecoveryStep / (float)levelInfoMax.RecoveryTime;
				
				makes.GetComponent<UiBuildingInfoProgressBarItemView>().SetBarAmount((int)(amountProcentMax * 3600), (int)(amountProcent * 3600));

				_statsList.Add(makesInfoItemView);

				// The stored-amount row appears only when the level has a nonzero maximum and
				// something is currently stored.
				if(building.DynamicRenewableResource.LevelResource.RenewableMaximum != 0 && building.DynamicRenewableResource.Amount != 0)
				{
					
					var capacity = StateManager.Display.AddChild(StatsGrid.gameObject, "UiBuildingInfoProgressBarItemView");
					capacity.name = "StatItem" + _statsList.Count;
					
					var capacityInfoItemView = capacity.GetComponent<UiBuildingInfoItemView>();
					var contentViewStored = StateManager.Views.ContentsView[setAmountRewardView.IconStored];
					capacityInfoItemView.ItemSprite.atlas = StateManager.Display.LoadAtlas(contentViewStored);
					capacityInfoItemView.ItemSprite.spriteName = contentViewStored.Sprite;

					capacityInfoItemView.TitleLabel.text = Localization.Get("info-capacity");
					capacityInfoItemView.AmountLabel.text = building.DynamicRenewableResource.Amount + " " +
															Localization.Get("ui-of") + " " + building.DynamicRenewableResource.LevelResource.RenewableMaximum;
					capacityInfoItemView.AmountAddLabel.text = string.Empty;
					capacity.GetComponent<UiBuildingInfoProgressBarItemView>().SetBarAmount(building.DynamicRenewableResource.LevelResource.RenewableMaximum, building.DynamicRenewableResource.Amount);
					_statsList.Add(capacityInfoItemView);
				}
				
			}

			// The storage row depends on StorageEffectPrice having a path. That price is read as a
			// ResourcePrice to get its base amount.
			if(building.Level.StorageEffectPrice.Path != null)
			{
			
			ResourcePrice resPrice = (ResourcePrice) building.Level.StorageEffectPrice;
			LimitedResource storageLimRes = building.Level.StorageEffectPrice.Path.PathResult.GetObject<LimitedResource>();

			// A path that does not resolve to a LimitedResource adds no storage row.
			if (storageLimRes != null)
			{
				var iconStoredStorage = StateManager.Views.LimitedResourcesView[storageLimRes.Id].IconStored;
				var contentViewStored = StateManager.Views.ContentsView[iconStoredStorage];

				// The price's amount is evaluated with the player's Randoms to give the base
				// capacity shown as the maximum.
				var storageMaximumBase = resPrice.Amount.Number(StateManager.Player.Randoms);
				var curStoreLimResource = StateManager.Player.LimitedResources[storageLimRes.Id];

				// This is the player's fill fraction, Amount divided by (Boost plus Maximum). The
				// float cast in the denominator makes it a float division. For example, 50 of a
				// maximum of 200 with no boost gives 0.25.
				var storagePercent = curStoreLimResource.Amount/
				              (curStoreLimResource.Boost + (float)curStoreLimResource.Maximum);
				
				// The base capacity is scaled by the fill fraction and truncated. With a base of
				// 400 and a fraction of 0.25, the result is 100, shown as "100 of 400".
				var storageMaximum = (int)(storageMaximumBase * storagePercent);

				// The row is skipped when the base is zero or the scaled value truncates to zero.
				if (storageMaximumBase != 0 && storageMaximum != 0)
				{
					var capacity = StateManager.Display.AddChild(StatsGrid.gameObject, "UiBuildingInfoProgressBarItemView");
					capacity.name = "StatItem" + _statsList.Count;
					var capacityInfoItemView = capacity.GetComponent<UiBuildingInfoItemView>();
					capacityInfoItemView.ItemSprite.atlas = StateManager.Display.LoadAtlas(contentViewStored);
					capacityInfoItemView.ItemSprite.spriteName = contentViewStored.Sprite;

					capacityInfoItemView.TitleLabel.text = Localization.Get("info-capacity");					
					capacity.GetComponent<UiBuildingInfoProgressBarItemView>().SetBarAmount(storageMaximumBase, storageMaximum);

					capacityInfoItemView.AmountLabel.text = storageMaximum + " " + Localization.Get("ui-of") + " " + storageMaximumBase;
					capacityInfoItemView.AmountAddLabel.text = string.Empty;

					_statsList.Add(capacityInfoItemView);
				}
			}
			}
			

			var buildingViews = buildingTemplateView.LevelsView[building.Level.Id];
			
			var levelStatsView = buildingViews.LevelStatsView;
			if (levelStatsView != null)
			{
				// Each special stat adds one row. Its Icon is a content key, and its Type and
				// Description are localization keys for the title and the value text.
				foreach (var stat in levelStatsView)
				{
					var special = StateManager.Display.AddChild(StatsGrid.gameObject, "UiBuildingSpecialInfoItemView");
					special.name = "StatItem" + _statsList.Count;

					var specialInfoItemView = special.GetComponent<UiBuildingInfoItemView>();
					var contentView2 = StateManager.Views.ContentsView[stat.Value.Icon];
					specialInfoItemView.ItemSprite.atlas = StateManager.Display.LoadAtlas(contentView2);
					specialInfoItemView.ItemSprite.spriteName = contentView2.Sprite;

					specialInfoItemView.TitleLabel.text = Localization.Get(stat.Value.Type);
					specialInfoItemView.AmountLabel.text = Localization.Get(stat.Value.Description);
					_statsList.Add(specialInfoItemView);
				}
			}

			
			// The grid is repositioned only after all rows exist, so it lays them out once in
			// their final order.
			StatsGrid.Reposition();
			

			var button = OkButtonPlacer.GetComponent<ButtonPlacer>();			
			// The button prefab name is built from the placer's ButtonSize and ButtonType.
			var buttonObject = StateManager.Display.AddChild(OkButtonPlacer, "button_" + button.ButtonSize + "_" + button.ButtonType);
			var buttonController = buttonObject.GetComponent<UiButtonTextController>();
			buttonController.Init(StateManager, button);
			buttonController.TextLabel.text = "Ok";
			// Pressing the button only hides the dialog; no other action is bound here.
			UIEventListener.Get(buttonObject).onClickCustom += (go) => Hide();
		}

		#endregion
		public void SetIsActive()
		{
			gameObject.SetActive(true);
		}
		public void SetIsNotActive()
		{
			gameObject.SetActive(false);
		}
		/// <summary>
		/// Returns "&lt;illusionId&gt;_&lt;highest level&gt;" among placed buildings of the
		/// template this illusion is for, or null if none exist; Init then takes the illusion's own
		/// level element.
		/// </summary>
		private string GetElementForIllusion(BuilderMaps builderMaps, BuildingView buildingTemplateViewIllusion)
		{
			// A value of -1 means no matching building has been found yet, so any real level id of
			// 0 or higher replaces it.
			var curLevelNumber = -1;
			var buildingViews = StateManager.Views.BuilderMapsView["0"];
			// Only buildings on map "0" are scanned. Each template's collection holds the placed
			// instances of that template.
			foreach (var buildingTemplate in builderMaps["0"].Buildings)
			{
				var buildingTemplateView = buildingViews.BuildingsView[buildingTemplate.Key];
				var collection = buildingTemplate.Value.GetCollection();
				foreach (var collect in collection)
				{
					var buildingModel = (Building)collect.Value;
					// A building counts when its template id equals the illusion's IllusionFor,
					// and the highest int-parsed level among those buildings is kept.
					if (buildingTemplateView.Id == buildingTemplateViewIllusion.IllusionFor
						&& int.Parse(buildingModel.Level.Id) > curLevelNumber)
						curLevelNumber = int.Parse(buildingModel.Level.Id);
				}
			}
			if(curLevelNumber == -1)
				return null;

			return buildingTemplateViewIllusion.Id + "_" + curLevelNumber;
		}
	}
}
