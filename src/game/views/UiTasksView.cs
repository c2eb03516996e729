/*
 * Builds the level task panel. Init stores the state manager, map and field view, then InitTasks
 * creates one view per map task in the grid, then ScaleBackground resizes the panel to fit. This
 * order matters because ScaleBackground reads AmountTasks, which InitTasks counts. Subclasses
 * override both steps to change the layout, and OnChangeOrientation moves the whole panel under a
 * new placer.
 */
using System.Collections.Generic;
using Assets.game.Components;
using Assets.game.match3.model;
using Assets.game.stateManager;
using Assets.game.views.Field;
using UnityEngine;

namespace Assets.game.views
{
	public class UiTasksView : MonoBehaviour
	{
		public UIGrid Grid;
		public UIWidget RootWidget;
		public GameObject UiTaskScoreViewPrefab;
		public GameObject UiTaskViewPrefab;
		public UISprite BackgroundSprite;
		public UISprite BackgroundGradientSprite;
		/// <summary>
		///  сумма высот нижней и верхней панелей интерфейса
		/// </summary>
		public int AdditionalHeight;
		public List<UiTaskModelView> TaskItems = new List<UiTaskModelView>();

		protected Match3Map Model;
		protected StateManager StateManager;
		/// <summary>
		/// Counts the task views created by InitTasks; ScaleBackground multiplies it by the grid's
		/// cell height.
		/// </summary>
		protected int AmountTasks;
		protected FieldView FieldView;

		public virtual void Init(StateManager sm, Match3Map model, FieldView fieldView)
		{
			FieldView = fieldView;
			Model = model;
			StateManager = sm;
			InitTasks();
			ScaleBackground();
		}

		protected virtual void InitTasks()
		{
			if (UiTaskScoreViewPrefab.layer != Grid.gameObject.layer)
				NGUITools.SetLayer(UiTaskScoreViewPrefab, Grid.gameObject.layer);
			if (UiTaskViewPrefab.layer != Grid.gameObject.layer)
				NGUITools.SetLayer(UiTaskViewPrefab, Grid.gameObject.layer);

			foreach (var task in Model.Tasks)
			{
				var taskView = NGUITools
					.AddChild(Grid.gameObject, task.ViewId == "score" ? UiTaskScoreViewPrefab : UiTaskViewPrefab)
					.GetComponent<UiTaskModelView>();
				taskView.Init(StateManager, task, FieldView);
				TaskItems.Add(taskView);
				AmountTasks++;
			}
		}
		public virtual void OnChangeOrientation(GameObject newPlacer)
		{
			// worldPositionStays false keeps the panel's local position, scale and rotation
			// relative to the new placer.
			transform.SetParent(newPlacer.transform, false);
		}

		/// <summary>
		/// Растягиваем панельку по высоте в зависимости от кол-ва заданий
		/// </summary>
		protected virtual void ScaleBackground()
		{
			// On mobile the panel keeps its authored size.
			if (ScreenInfo.IsMobile)
				return;
			var itemHeight = (int) Grid.cellHeight;
			// Width stays unchanged. Example: AdditionalHeight 120, cellHeight 80 and 3 tasks give
			// a height of 120 + 3 × 80 = 360.
			RootWidget.SetDimensions((int) RootWidget.localSize.x, AdditionalHeight + itemHeight * AmountTasks);
			// The parent must carry a UIWidget; it is given the same height as the resized panel.
			transform.parent.GetComponent<UIWidget>().height = RootWidget.height;
		}
	}
}
