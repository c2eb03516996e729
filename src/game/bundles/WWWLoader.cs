/*
 * Wraps a Unity WWW request with a reference count and keeps one loader per URL in a static cache,
 * so callers asking for the same URL can share one download. The constructor starts the request,
 * registers the loader and counts one reference. Callers then poll progress, unpack assets from
 * the loaded bundle, and call TryUnload to release their reference. When the count is at or below
 * zero, at once or during a later sweep, the loader leaves the cache, drops its asset caches, may
 * unload the bundle, and raises onFinalUnload. AutoUnloadMode leaves all unloading to
 * UnloadAllResourceWithZeroReference sweeps.
 */
using System;
using System.Collections.Generic;
using assets.framework.models.time;
using Assets.game.logger;
using fastJSON;
using game;
using UnityEngine;
using Object = System.Object;

namespace Assets.game.bundles
{
    /// <summary>
    /// обертка для WWW с ссылочной подсчет
    /// </summary>
    public class WWWLoader
    {
        #region private static fields
        /// <summary>
        /// Keyed by the exact URL string. A loader is added in its constructor and removed only in
        /// its final unload, so IsLoaded reports only live loaders.
        /// </summary>
        private static readonly Dictionary<string, WWWLoader> _resourcesCache = new Dictionary<string, WWWLoader>();
        #endregion

        #region public static properties
        /// <summary>
        /// When true, TryUnload only decrements the count and leaves unloading to
        /// UnloadAllResourceWithZeroReference; BundlesSize reports zero unless this is set.
        /// </summary>
        public static bool AutoUnloadMode
        {
            get;
            set;
        }
        #endregion

        #region private readonly fields
        /// <summary>
        /// Set only for URLs containing ".json", compared case-insensitively. These loaders are
        /// left out of BundlesSize and skipped by sweeps that are not forced.
        /// </summary>
        private readonly bool _persistent;
        private readonly bool _unloadAllLoadedObjects;
        private readonly bool _onlyRemoveFromResources;
        /// <summary>
        /// Async requests started by AsyncUnpack, keyed by asset name; a repeated name reuses the
        /// first request.
        /// </summary>
        private readonly Dictionary<string, AsyncOperation> _assetBundleRequestsCache = new Dictionary<string, AsyncOperation>();
        /// <summary>
        /// Keyed by name only, so a second LoadAsset with the same name and a different type
        /// returns the object cached the first time.
        /// </summary>
        private readonly Dictionary<string, UnityEngine.Object> _loadAssetCache = new Dictionary<string, UnityEngine.Object>();
        #endregion

        #region private fields
        private UnityEngine.Object _loadMainAssetCache;
        #endregion

        #region public fields
        /// <summary>
        /// Raised at the end of the final unload so that subscribers can drop their own references
        /// to this loader.
        /// </summary>
        public Action onFinalUnload;
        #endregion

        #region construct
        /// <summary>
        /// для каждого файла уникальный запрос
        /// </summary>
        public WWWLoader(string url, Dictionary<string, Object> postData, bool unloadAllLoadedObjects, bool onlyRemoveFromResources, int version = 0)
        {
            _unloadAllLoadedObjects = unloadAllLoadedObjects;
            _onlyRemoveFromResources = onlyRemoveFromResources;
            Url = url;
            ReferenceCount = 1;
            Trace.Log("Загрузка: " + Url);

            WWWForm postForm = null;

            if (postData != null)
            {
                postForm = new WWWForm();
                // A POST form always carries a "ts" field holding the current Unix time, followed
                // by the caller's fields sent through ToString, so post values must be non-null.
                postForm.AddField("ts", (int) TimeValue.GetUnixTime());
                foreach (KeyValuePair<string, Object> pair in postData)
                {
                    postForm.AddField(pair.Key, pair.Value.ToString());
                }
            }

            GameLogger.Log("Request: " + url + (
                postData == null ? string.Empty : " Data: " + JSON.Instance.ToJSON(postData)) + " ts = " +
                TimeValue.GetUnixTimeDouble());
            // A nonzero version takes the cached-download path and ignores the form; otherwise the
            // request is a POST only when postData was given.
            WWW = version != 0 ? WWW.LoadFromCacheOrDownload(url, version) : postForm == null ? new WWW(url) : new WWW(url, postForm);
            if (url.ToLower().Contains(".json"))
            {
                _persistent = true;
            } 
            // Registration comes last. Dictionary.Add throws on a URL that is already present, so
            // callers check IsLoaded and reuse GetWWWLoader rather than construct a second loader.
            _resourcesCache.Add(url, this);
        }
        #endregion

        #region public properties
        public WWW WWW
        {
            get;
            private set;
        }

        public string Url
        {
            get;
            private set;
        }

        public bool IsLoadingDone
        {
            get
            {
                return WWW.isDone;
            }
        }

        public float LoadingProgress
        {
            get
            {
                return WWW.progress;
            }
        }

        public bool IsAsyncUnpackDone
        {
            get
            {
                return InnerIsAsyncUnpackDone();
            }
        }

        public float AsyncUnpackProgress
        {
            get
            {
                return InnerAsyncUnpackProgress();
            }
        }

        public int Size
        {
            get
            {
                // Reports zero until the download finishes, so requests still in flight add
                // nothing to BundlesSize.
                return WWW != null && WWW.isDone ? WWW.size : 0;
            }
        }

        /// <summary>
        /// сколько указателей ссылается на этот ассет
        /// </summary>
        public int ReferenceCount
        {
            get;
            set;
        }

        #endregion

        #region public methods
        public void AsyncUnpack(string name, Type type)
        {
            if (!_assetBundleRequestsCache.ContainsKey(name))
            {
                _assetBundleRequestsCache.Add(name, WWW.assetBundle.LoadAssetAsync(name, type));
            }
        }

        public UnityEngine.Object LoadMainAsset()
        {
            // Caches the main asset on the first call; a null main asset is read again on every
            // call because ?? retries it.
            return _loadMainAssetCache ?? (_loadMainAssetCache = WWW.assetBundle.mainAsset);
        }

        public UnityEngine.Object LoadAsset(string name, Type type)
        {
            if (!_loadAssetCache.ContainsKey(name))
            {
                _loadAssetCache.Add(name, WWW.assetBundle.LoadAsset(name, type));
            }

            return _loadAssetCache[name];
        }

        /// <summary>
        /// Returns true when nothing was requested, because the loop then finds no unfinished
        /// request.
        /// </summary>
        private bool InnerIsAsyncUnpackDone()
        {
            foreach (AsyncOperation assetBundleRequest in _assetBundleRequestsCache.Values)
            {
                if (!assetBundleRequest.isDone)
                {
                    return false;
                }
            }

        return true;
        }
        #endregion

        private float InnerAsyncUnpackProgress()
        {
            // Returns 0 before the download finishes or when no unpack was started, which also
            // avoids dividing by zero.
            if (!IsLoadingDone || _assetBundleRequestsCache.Count == 0)
            {
                return 0;
            }

            float progress = 0;

            foreach (AsyncOperation assetBundleRequest in _assetBundleRequestsCache.Values)
            {
                progress += assetBundleRequest.progress;
            }

            // Average of the per-request progress values: two requests at 0.5 and 1.0 give 0.75.
            return progress / _assetBundleRequestsCache.Values.Count;
        }

        public AssetBundleRequest GetAssetBundleRequest(string name)
        {
            if (!_assetBundleRequestsCache.ContainsKey(name))
            {
                return null;
            }

            // The cast holds because AsyncUnpack stores only results of LoadAssetAsync, which are
            // AssetBundleRequest objects.
            return (AssetBundleRequest)_assetBundleRequestsCache[name];
        }

        #region static public methods
        public void TryUnload()
        {
            // Decrements in both modes; in AutoUnloadMode the count may reach zero here while
            // unloading waits for a sweep.
            --ReferenceCount;

            if (AutoUnloadMode)
            {
                return;
            }
            
            UnloadIfZeroReference();
        }
       
        private void UnloadIfZeroReference()
        {
            // если ассет все еще используется 
            if (ReferenceCount > 0)
            {
                Trace.Log("Ресурс используется: " + Url + ", ReferenceCount = " + ReferenceCount);
                return;
            }

            Trace.Log("Выгрузка: " + Url);

            // удалить указатели
            _resourcesCache.Remove(Url);

            // удалить все объекты созданные из этого бандла
            _assetBundleRequestsCache.Clear();
            _loadAssetCache.Clear();
            _loadMainAssetCache = null;

            // With onlyRemoveFromResources set, the bundle stays loaded and only the caches are
            // dropped. Otherwise the flag passed in decides whether Unload also destroys objects
            // created from the bundle.
            if (!_onlyRemoveFromResources)
            {
                WWW.assetBundle.Unload(_unloadAllLoadedObjects);
            }

            if (onFinalUnload != null)
            {
                // удалить все объекты созданные из этого бандла
                onFinalUnload();
            }
        }

        public static void UnloadAllResourceWithZeroReference(bool force = false)
        {
            // Iterates a copy because UnloadIfZeroReference removes entries from _resourcesCache,
            // and changing a dictionary inside its own foreach throws InvalidOperationException.
            Dictionary<string, WWWLoader> copy = new Dictionary<string, WWWLoader>(_resourcesCache);

            foreach (WWWLoader wwwLoader in copy.Values)
            {
                // Unless force is set, ".json" loaders stay loaded even at zero references.
                if (force || !wwwLoader._persistent)
                {
                    wwwLoader.UnloadIfZeroReference();
                }
            }
        }

        public static void ShowLoadedResources()
        {
            foreach (string url in _resourcesCache.Keys)
            {
                GameLogger.Log(url);
            }
        }


        public static bool IsLoaded(string url)
        {
            return _resourcesCache.ContainsKey(url);
        }

        public static WWWLoader GetWWWLoader(string url)
        {
            // The indexer throws KeyNotFoundException for an unknown URL, so pair this with
            // IsLoaded.
            return _resourcesCache[url];
        }

        public static int BundlesSize()
        {
            // Returning 0 outside AutoUnloadMode keeps the size threshold in WebResource.Process
            // from ever starting a sweep in that mode.
            if (!AutoUnloadMode)
            {
                return 0;
            }

            int size = 0;

            foreach (WWWLoader wwwLoader in _resourcesCache.Values)
            {
                if (wwwLoader._persistent)
                {
                    continue;
                }

                // Sums finished, non-persistent downloads: bundles of 30 MB and 25 MB plus a JSON
                // file give 55 MB.
                size += wwwLoader.Size;
            }

            return size;
        }
        #endregion
    }


}
