/*
 * Asset source that downloads its bundle by polling a WWW request on a 0.05 second timer instead
 * of a coroutine. It declares its own _bundle, _pull and _callbackList, separate from the private
 * fields of AssetSource, and its overrides use only these. Requests made before the bundle exists
 * are parked; the first one starts InnerLoadBundle, and when the download is done
 * OnTimerTickLoadPart stores the bundle and SendCallback flushes parked asset loads and then
 * bundle callbacks. Asset names are looked up with the extension appended, for example "icon" and
 * "prefab" give "icon.prefab".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.game;
using Assets.game.logger;
using assets.framework.core.repositories;
using UnityEngine;
using Object = UnityEngine.Object;
using Timer = Assets.game.Timer;

namespace Assets.AssetLib
{
    public class BundleSource : AssetSource
    {
        public BundleSource(RawNode initNode) : base(initNode)
        {
        }

        private AssetBundle _bundle;
        public List<Object> Assets;

        public override void AllAseetLoad(Action<string> onLoad = null)
        {
            AssetManagerBehaviour.Instance.StartCoroutine(LoadAllAsset(onLoad));
        }

        /// <summary>
        /// When the bundle is not loaded yet, the coroutine ends at once and onLoad is never
        /// called.
        /// </summary>
        IEnumerator LoadAllAsset(Action<string> onLoad = null)
        {
            if (_bundle != null)
            {
                var request = _bundle.LoadAllAssetsAsync();
                while (!request.isDone)
                {
                    yield return new WaitForEndOfFrame();
                }
                
				if(onLoad != null) onLoad(Name);
            }
        }
		IEnumerator LoadAssetCoroutine(AssetBundleRequest request, Action<Object> onLoad)
		{
			while (!request.isDone)
			{
				yield return new WaitForFixedUpdate();
			}
			onLoad(request.asset);
		}
        private WWW _www;
        private Timer _timer;
        private AssetBundleCreateRequest _request;

        /// <summary>
        /// A non-null _timer marks a download in progress, which keeps LoadBundle and the load
        /// methods from starting a second one.
        /// </summary>
        void InnerLoadBundle()
        {
            _www = WWW.LoadFromCacheOrDownload(AssetManager.RepositoryUrl + Url, Version);
            _timer = Timer.Create(0.05f, OnTimerTickLoadPart, false);
        }

        void OnTimerTickLoadPart()
        {
            // Runs every 0.05 seconds; the timer is disposed and cleared before the error check so
            // a retry can create a fresh one.
            Progress = _www.progress;
			if (_www.isDone)
			{
                Progress = 1f;
                if (_timer != null) _timer.Dispose();
                _timer = null;

				if (!string.IsNullOrEmpty(_www.error))
				{
					// On error the request is retried once with a version-prefixed URL, for example
					// version 3 and Url "a.unity3d" gives "3_a.unity3d", polled by a new timer; when
					// the retry fails too, the load ends in its error, as AssetSource's does.
					string retryUrl = AssetManager.RepositoryUrl + Version + "_" + Url;
					if (_www.url == retryUrl)
						throw new Exception(_www.error);
					if (Application.platform != RuntimePlatform.WebGLPlayer)
						_www = WWW.LoadFromCacheOrDownload(retryUrl, Version);
					else
						_www = new WWW(retryUrl);
					_timer = Timer.Create(0.05f, OnTimerTickLoadPart, false);
					return;

				}
				_bundle = _www.assetBundle;
				SendCallback();
			}
            
        }

        /// <summary>
        /// Parked asset callbacks run before bundle callbacks, and both collections are cleared
        /// afterwards so each callback runs once.
        /// </summary>
        void SendCallback()
        {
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
        }

        private readonly Dictionary<AssetType, Action<Object>> _pull = new Dictionary<AssetType, Action<Object>>();
        private readonly List<Action<string>> _callbackList = new List<Action<string>>();
        
        public override void LoadBundle(Action<string> callback)
        {
            if (_bundle != null && callback != null)
            {
                callback(Name);
                return;
            }
            _callbackList.Add(callback);

            if (_timer == null)
            {
                InnerLoadBundle();
            }
        }
        /// <summary>
        /// Returns null while the bundle downloads; onLoad then runs from SendCallback.
        /// </summary>
        public override Object LoadAsset(string assetName, string assetPath, string extension, Type type, Action<Object> onLoad)
        {
			if (_bundle == null)
			{
				var assetType = new AssetType
				{
					Name = assetName + "." + extension,
					Type = type
				};
				_pull[assetType] = onLoad;

				if (_timer == null)
				{
					InnerLoadBundle();
				}
				return null;
			}
			var asset = _bundle.LoadAsset(assetName + "." + extension, type);
			onLoad(asset);
			return asset;
        }

		public override void LoadAssetAsync(string assetName, string assetPath, string extension, Type type, Action<Object> onLoad)
		{
			if (_bundle == null)
			{
				var assetType = new AssetType
				{
					Name = assetName + "." + extension,
					Type = type
				};
				_pull[assetType] = onLoad;

				if (_timer == null)
				{
					InnerLoadBundle();
				}
			}
			else
			{
				// Looked up by name plus extension, as LoadAsset does.
				var asset = _bundle.LoadAssetAsync(assetName + "." + extension, type);
				AssetManagerBehaviour.Instance.StartCoroutine(LoadAssetCoroutine(asset, onLoad));
			}
		}
    }
}
