/*
 * Base for screen views. InnerInit records the id, state manager and parameters and gathers the
 * asset bundles the view needs. It loads them before running Init and the loading-complete
 * callback, or runs both at once when there are none. DoDestroy tears the view down only once: it
 * notifies OnDoDestroyAction and the destroyed-view callback, calls the OnDestroyed hook and can
 * destroy the GameObject. Unity's OnDestroy raises OnDestroyAction separately.
 */
using System;
using System.Collections.Generic;
using Assets.AssetLib;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views.Dialogs;
using UnityEngine;

namespace Assets.game.views
{
	public class UiView : MonoBehaviour, IView
	{
		public Action<string> ScreenEventAction;
		public Action OnObjectsInitialized;
		public Action OnDestroyAction;
		public Action OnDoDestroyAction;

		protected Dictionary<string, object> Param;
		private Action _onLoadingCompleteCallback;
		protected Action<UiView> _onDestroyedView;
		protected bool IsDestroyed;

		public string Id { get; private set; }

		protected StateManager StateManager { get; private set; }

		public void InnerInit(string id, StateManager stateManager, 
			Dictionary<string, object> param = null, Action onLoadingCompleteCallback = null, Action<UiView> onDestroyedView = null)
		{
			Id = id;
			StateManager = stateManager;
			// A null param becomes an empty dictionary, so GetParam and subclasses can read Param
			// directly.
			Param = param ?? new Dictionary<string, object>();
			_onLoadingCompleteCallback = onLoadingCompleteCallback;
			_onDestroyedView = onDestroyedView;
			var bundles = GetResources();
			if (bundles.Count > 0)
			{
				// The load result is ignored; OnLoadingComplete runs whatever the outcome.
				AssetManager.LoadBundles(bundles, new Action<bool>(result => { OnLoadingComplete(); }), true);
				return;
			}
			OnLoadingComplete();
		}

		protected T GetParam<T>(string key, T defaultValue = default(T))
		{
			// A missing key returns defaultValue; a stored value is cast to T.
			return Param.ContainsKey(key) ? (T) Param[key] : defaultValue;
		}

		protected virtual void Init()
		{
		}

		private void OnLoadingComplete()
		{
			// Loading may finish after DoDestroy has torn the view down; in that case Init and the
			// callback are skipped.
			if (IsDestroyed)
				return;
			Init();
			if (_onLoadingCompleteCallback != null)
				_onLoadingCompleteCallback();
		}

		protected virtual List<string> GetResources()
		{
			// Builds a new list from the configured resources for this Id, so overrides can append
			// to it without changing the content entry.
			return StateManager.Views.ContentsView.Exist(Id)
				? new List<string>(StateManager.Views.ContentsView[Id].Resources.ToArray())
				: new List<string>();
		}

		public void InitSettingsPanel(GameObject placer)
		{
			var prefab = StateManager.Display.LoadPrefab("UISettingsPanel", false);
			var panel = NGUITools.AddChild(placer, prefab).GetComponent<UiSettingsPanel>();
			panel.Init(StateManager);
		}

		private void OnDestroy()
		{
			if (OnDestroyAction != null)
				OnDestroyAction();
			OnDestroyAction = null;
		}
		public void DoDestroy(bool isDestroyObject)
		{
			// Repeat calls do nothing, and setting the flag first also stops a pending load from
			// calling Init.
			if (IsDestroyed)
				return;
			IsDestroyed = true;
			if (OnDoDestroyAction != null)
				OnDoDestroyAction();
			// Each callback is cleared after it fires, so it runs at most once.
			OnDoDestroyAction = null;
			if (_onDestroyedView != null)
				_onDestroyedView(this);
			_onDestroyedView = null;
			OnDestroyed();
			if (isDestroyObject)
				Destroy(gameObject);
		}

		#region overrided methods

		protected virtual void OnDestroyed()
		{
		}
		#endregion overrided methods_
	}
}
