/*
 * Adds a vertical mobile layout to the task panel. InitTasks builds the task views under the
 * vertical grid. Each orientation change then moves those same objects between the vertical grid
 * and the base horizontal Grid, shows only the matching root widget and repositions the active
 * grid. Init colours the vertical backgrounds from the field's background palette after base Init
 * has run, and base Init is what calls InitTasks.
 */
using System.Collections.Generic;
using Assets.game.Components;
using Assets.game.match3.model;
using Assets.game.models.tasks;
using Assets.game.stateManager;
using Assets.game.views.Field;
using UnityEngine;

namespace Assets.game.views
{
	public class UiTasksMobileView : UiTasksView
	{
		public UIWidget RootWidgetVertical;
		public GameObject UiTaskScoreViewPrefabMobileVertical;
		public GameObject UiTaskViewPrefabMobileVertical;
		public UISprite BackgroundSpriteVertical;
		public UISprite BackgroundGradientSpriteVertical;
		public UIGrid GridMobileVertical;
		/// <summary>
		/// The task objects created by InitTasks; ChangeOrientation reparents every one of them, so
		/// both layouts share this one set.
		/// </summary>
		private readonly List<GameObject> _tasks = new List<GameObject>();

		public override void Init(StateManager sm, Match3Map model, FieldView fieldView)
		{
			base.Init(sm, model, fieldView);
			BackgroundSpriteVertical.color = FieldView.BackgroundView.PanelMainColor;
			BackgroundGradientSpriteVertical.color = FieldView.BackgroundView.PanelGradientColor;
		}

		public override void OnChangeOrientation(GameObject newPlacer)
		{
			base.OnChangeOrientation(newPlacer);
			ChangeOrientation();
		}

		private void ChangeOrientation()
		{
			// Exactly one of the two roots is active at a time, chosen by ScreenInfo.IsHorizontal.
			RootWidget.gameObject.SetActive(ScreenInfo.IsHorizontal);
			RootWidgetVertical.gameObject.SetActive(!ScreenInfo.IsHorizontal);
			// SetParent with worldPositionStays false keeps each task's local transform, so the
			// Reposition call below lays the tasks out in their new grid.
			foreach (var t in _tasks)
				t.transform.SetParent(
					!ScreenInfo.IsHorizontal
						? GridMobileVertical.transform
						: Grid.transform, false);
			if (ScreenInfo.IsHorizontal)
				Grid.Reposition();
			else
				GridMobileVertical.Reposition();
		}

		protected override void InitTasks()
		{
			// Prefab layers are set to the vertical grid's layer before cloning, so each clone
			// starts on the grid's layer.
			if (UiTaskScoreViewPrefabMobileVertical.layer != GridMobileVertical.gameObject.layer)
				NGUITools.SetLayer(UiTaskScoreViewPrefabMobileVertical, GridMobileVertical.gameObject.layer);
			if (UiTaskViewPrefabMobileVertical.layer != GridMobileVertical.gameObject.layer)
				NGUITools.SetLayer(UiTaskViewPrefabMobileVertical, GridMobileVertical.gameObject.layer);
			foreach (var task in Model.Tasks)
			{
				// A task whose ViewId is "score" gets the score prefab; every other task gets the
				// generic prefab.
				var tmp = NGUITools.AddChild(GridMobileVertical.gameObject,
					task.ViewId == "score" ? UiTaskScoreViewPrefabMobileVertical : UiTaskViewPrefabMobileVertical);
				tmp.GetComponent<UiTaskModelView>().Init(StateManager, task, FieldView);
				_tasks.Add(tmp);
			}
			// The tasks were just created under the vertical grid, so this moves them to the
			// horizontal Grid at once when the screen is horizontal.
			ChangeOrientation();
		}
	}
}
