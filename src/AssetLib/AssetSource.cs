/*
 * Base asset source that downloads one asset bundle from the repository URL plus its own Url and
 * serves assets from it. Until the bundle exists, asset requests are parked in _pull and bundle
 * requests in _callbackList, and the first such request starts LoadCoroutine on the shared
 * AssetManagerBehaviour. When the download finishes, every parked asset is loaded synchronously
 * and handed to its callback, then every bundle callback receives Name. Once the bundle is set,
 * requests are served from it directly. Subclasses override the load methods to read from
 * Resources or to poll with a timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.game;
using Assets.game.logger;
using assets.framework.core.repositories;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.AssetLib
{
	public class AssetSource
	{
		public string Name { get; private set; }

		public int Version { get; protected set; }

		public string Url { get; protected set; }

		public string Ts { get; protected set; }

		public AssetSource(RawNode initNode)
		{
			Name = initNode.GetString("name");
			Url = initNode.GetString("url");
			var suffix = "";
			Version = initNode.GetInt("version_" + suffix);
			CountParts = initNode.GetInt("parts", 1);
			Ts = initNode.GetString("ts");
		}
		
		public float Progress;
		public int CountParts;

		private AssetBundle _bundle;
		private Coroutine _coroutine;
		/// <summary>
		/// Keys are new AssetType instances compared by reference, so two requests for the same
		/// asset each keep their own entry and callback.
		/// </summary>
		private readonly Dictionary<AssetType, Action<Object>> _pull = new Dictionary<AssetType, Action<Object>>();
		private readonly List<Action<string>> _callbackList = new List<Action<string>>();
		  

		/// <summary>
		/// The base version has nothing to load and reports completion at once.
		/// </summary>
		public virtual void AllAseetLoad(Action<string> onLoad = null)
		{
			if (onLoad != null) onLoad(Name);
		}

		/// <summary>
		/// Returns null while the bundle is still downloading; the callback then runs from
		/// LoadCoroutine.
		/// </summary>
		public virtual UnityEngine.Object LoadAsset(string assetName, string assetPath, string extension, Type type, Action<Object> onLoad)
		{
			if (_bundle == null)
			{
				var assetType = new AssetType
				{
					Name = assetName,
					Type = type
				};
				_pull[assetType] = onLoad;
				if (_coroutine == null)
				{
					_coroutine = AssetManagerBehaviour.Instance.StartCoroutine(LoadCoroutine());
				}
				return null;
			}
			var asset = _bundle.LoadAsset(assetName, type);
			onLoad(asset);
			return asset;
		}

		public virtual void LoadAssetAsync(string assetName, string assetPath, string extension, Type type, Action<Object> onLoad)
		{
			if (_bundle == null)
			{
				var assetType = new AssetType
				{
					Name = assetName,
					Type = type
				};
				_pull[assetType] = onLoad;
				if (_coroutine == null)
				{
					_coroutine = AssetManagerBehaviour.Instance.StartCoroutine(LoadCoroutine());
				}
			}
			else
			{
				var asset = _bundle.LoadAssetAsync(assetName, type);
				AssetManagerBehaviour.Instance.StartCoroutine(LoadAssetCoroutine(asset,onLoad));
			}
			
		}

		public virtual void LoadBundle(Action<string> callback)
		{
            if (_bundle != null && callback != null)
            {
                callback(Name);
                return;
            }
			_callbackList.Add(callback);
			// _coroutine is cleared only on a failed download, so one successful download serves
			// all later requests through _bundle.
			if (_coroutine == null)
			{
				_coroutine = AssetManagerBehaviour.Instance.StartCoroutine(LoadCoroutine());
			}
		}

		IEnumerator LoadAssetCoroutine(AssetBundleRequest request, Action<Object> onLoad)
		{
			// Polls the request once per fixed update until it completes.
			while (!request.isDone)
			{
				yield return new WaitForFixedUpdate();
			}
			onLoad(request.asset);
		}

		IEnumerator LoadCoroutine(Action onLoad = null)
		{
			yield return new WaitForEndOfFrame();

			var url = AssetManager.RepositoryUrl + Url;

			// Unity caches the download by URL and version, so raising Version forces a fresh
			// download.
			var www = WWW.LoadFromCacheOrDownload(url, Version);

			Progress = www.progress;

			while (!www.isDone)
			{
				Progress = www.progress;
				yield return new WaitForEndOfFrame();
			}
			Progress = www.progress;
			if (!string.IsNullOrEmpty(www.error))
			{
				GameLogger.Log(www.error);
				// Clearing _coroutine before throwing lets the next load start another download.
				_coroutine = null;
				throw new Exception(www.error);
			}  
			if (_bundle == null)
			{
				_bundle = www.assetBundle;
			}

			yield return new WaitForEndOfFrame();

			foreach (var assetKv in _pull)
			{
				var asset = assetKv.Key;

				var result = _bundle.LoadAsset(asset.Name, asset.Type);
                assetKv.Value(result);
			}

		    _pull.Clear();

            foreach (var callback in _callbackList)
            {
                callback(Name);
            }
            _callbackList.Clear();

			if (onLoad != null)
			{
				onLoad();
			}
		}
	}
}
