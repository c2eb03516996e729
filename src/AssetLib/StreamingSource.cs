/*
 * Downloads one asset bundle from the repository URL plus a configured path, and serves asset
 * loads from it. Requests that arrive before the bundle exists are queued, asset callbacks in
 * _pull and bundle callbacks in _callbackList. The first such request starts a shared
 * LoadCoroutine on AssetManagerBehaviour.Instance; later requests see _coroutine set and only
 * queue. When the download finishes, the coroutine answers every queued asset request from the
 * bundle, calls the bundle listeners with Name, and empties both queues. Once _bundle is set,
 * loads go straight to the bundle, either synchronously or through an AssetBundleRequest that is
 * polled on each fixed update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.game.logger;
using UnityEngine;
using assets.framework.core.repositories;
using Object = UnityEngine.Object;

namespace Assets.AssetLib
{
    internal class StreamingSource : AssetSource
    {
        /// <summary>
        /// Null until the first successful download; every public method checks it to decide
        /// between serving directly and queueing.
        /// </summary>
        private AssetBundle _bundle;
        /// <summary>
        /// A non-null value means a download has been started, so later requests only queue. It is
        /// cleared only on the error path; after success it stays set and _bundle becomes the
        /// guard.
        /// </summary>
        private Coroutine _coroutine;
        /// <summary>
        /// Pending asset requests; each call adds its own AssetType key, so every caller keeps
        /// its own callback.
        /// </summary>
        private readonly Dictionary<AssetType, Action<Object>> _pull = new Dictionary<AssetType, Action<Object>>();
        /// <summary>
        /// Bundle-ready listeners; each is called with Name once the download completes, and then
        /// the list is cleared.
        /// </summary>
        private readonly List<Action<string>> _callbackList = new List<Action<string>>();

        public StreamingSource(RawNode initNode)
            : base(initNode)
        {
            // A relative path that LoadCoroutine prefixes with AssetManager.RepositoryUrl; a
            // missing "path" key leaves the URL equal to the repository URL alone.
            Url = initNode.GetString("path", string.Empty);
        }

        private IEnumerator LoadCoroutine(Action onLoad = null)
        {
            // Plain concatenation adds no separator, so any slash between the two parts must come
            // from one of them.
            var url = AssetManager.RepositoryUrl + Url;
            // With a version number, Unity reuses a cached copy stored under the same URL and
            // version and downloads only otherwise.
            WWW www = WWW.LoadFromCacheOrDownload(url, Version);
            // Progress is set before the loop in case the request is already done, and again after
            // it, so the final value is recorded.
            Progress = www.progress;
            while (!www.isDone)
            {
                Progress = www.progress;
                yield return new WaitForFixedUpdate();
            }
            Progress = www.progress;

            if (!string.IsNullOrEmpty(www.error))
            {
                GameLogger.Log(www.error);
                // Clearing _coroutine before throwing lets a later request start a new load, which
                // answers the queued callbacks.
                _coroutine = null;
                throw new Exception(www.error);
            }

            if (_bundle == null)
            {
                _bundle = www.assetBundle;
            }

            // Callbacks run here already see _bundle set, so a nested LoadAsset call goes straight
            // to the bundle rather than modifying _pull while it is being enumerated.
            foreach (KeyValuePair<AssetType, Action<Object>> assetKv in _pull)
            {
                AssetType asset = assetKv.Key;
                Object result = _bundle.LoadAsset(asset.Name, asset.Type);
                assetKv.Value(result);
            }
            // Cleared only after every entry has been answered, so no callback runs twice on a
            // later load.
            _pull.Clear();

            foreach (Action<string> callback in _callbackList)
            {
                callback(Name);
            }
            _callbackList.Clear();

            if (onLoad != null)
            {
                onLoad();
            }
        }

        /// <summary>
        /// Polls the bundle request once per fixed update, then hands request.asset to the caller.
        /// </summary>
        private IEnumerator LoadAssetCoroutine(AssetBundleRequest request, Action<Object> onLoad)
        {
            while (!request.isDone)
            {
                yield return new WaitForFixedUpdate();
            }
            onLoad(request.asset);
        }

        /// <summary>
        /// If the bundle is already loaded, the callback runs at once; otherwise it waits in
        /// _callbackList for the shared download.
        /// </summary>
        public override void LoadBundle(Action<string> callback)
        {
            if (_bundle != null && callback != null)
            {
                callback(Name);
                return;
            }

            _callbackList.Add(callback);
            if (_coroutine == null)
            {
                _coroutine = AssetManagerBehaviour.Instance.StartCoroutine(LoadCoroutine());
            }
        }

        /// <summary>
        /// Returns the asset only when the bundle is already loaded; before that it returns null
        /// and delivers the asset through onLoad when the download finishes.
        /// </summary>
        public override Object LoadAsset(string assetName, string assetPath, string extension, Type type, Action<Object> onLoad)
        {
            if (_bundle == null)
            {
                var asset = new AssetType { Name = assetName, Type = type };
                // Indexer assignment, unlike Add, does not throw when an equal key is already
                // pending; it replaces that entry's callback.
                _pull[asset] = onLoad;
                if (_coroutine == null)
                {
                    _coroutine = AssetManagerBehaviour.Instance.StartCoroutine(LoadCoroutine());
                }
                return null;
            }
            Object result = _bundle.LoadAsset(assetName, type);
            onLoad(result);
            return result;
        }

        /// <summary>
        /// Queues like LoadAsset before the bundle exists; afterwards it loads through the bundle's
        /// async request and reports through onLoad, with no return value.
        /// </summary>
        public override void LoadAssetAsync(string assetName, string assetPath, string extension, Type type, Action<Object> onLoad)
        {
            if (_bundle == null)
            {
                var asset = new AssetType { Name = assetName, Type = type };
                _pull[asset] = onLoad;
                if (_coroutine == null)
                {
                    _coroutine = AssetManagerBehaviour.Instance.StartCoroutine(LoadCoroutine());
                }
            }
            else
            {
                AssetBundleRequest bundleRequest = _bundle.LoadAssetAsync(assetName, type);
                AssetManagerBehaviour.Instance.StartCoroutine(LoadAssetCoroutine(bundleRequest, onLoad));
            }
        }
    }
}
