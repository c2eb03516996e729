/*
 * Base for resources fetched from a URL through a shared, reference-counted WWWLoader. LoadWWW
 * builds the URL, either reuses a cached loader and adds a reference or starts a new one, and puts
 * the resource in a static list. Process walks that list and calls each subclass's
 * UnpackingProcess until it reports success or the object is set, and it may trigger a size-based
 * sweep of unreferenced loaders. TryUnload lets the subclass release its dependencies and then
 * decrements the loader. When the loader finally unloads, it calls back into Unload, which clears
 * this resource.
 */
using System.Collections.Generic;
using System.IO;
using Assets.game.bundles.repositories;
using assets.framework.core.repositories;
using game;
using UnityEngine;

namespace Assets.game.bundles
{
    public abstract class WebResource : GameResource
    {
        #region private readonly

        /// <summary>
        /// Resources still waiting to load or unpack. Each is added at most once and removed by
        /// Process.
        /// </summary>
        private static readonly List<WebResource> _webResources = new List<WebResource>();

        /// <summary>
        /// Collects entries finished during one Process pass. They are removed after the loop
        /// because a List cannot change while it is being enumerated.
        /// </summary>
        private static readonly List<WebResource> _toRemove = new List<WebResource>();

        #endregion


        #region public static

        /// <summary>
        /// Byte threshold for the automatic sweep in Process; 0 turns the sweep off.
        /// </summary>
        public static int CollectResourceSizeBytes { get; set; }

        #endregion


        #region protected fields

        /// <summary>
        /// Subclasses fill this when unpacking yields an object; here IsComplete is derived only
        /// from it being non-null.
        /// </summary>
        protected object _bundleObject;
        protected WWWLoader _loader;

        #endregion

        #region private fields

        private bool _bundle;
        private string _baseUrl;

        #endregion

        #region construct

        protected WebResource(string baseUrl, RawNode rawNode, Repositories repositories)
            : base(repositories)
        {
            _baseUrl = baseUrl;

            // With a null node, File stays null and the URL becomes baseUrl alone unless LoadWWW
            // is given a path.
            if (rawNode == null)
            {
                return;
            }

            Name = rawNode.GetString("name");
            // Passed to WWWLoader, where a nonzero value selects the cached download.
            Version = rawNode.GetInt("version");
            File = rawNode.GetString("file");
        }
        #endregion

        #region public properties

        public int Version
        {
            get;
            protected set;
        }

        public string File
        {
            get;
            protected set;
        }

        public override float LoadingProgress
        {
            get
            {
                // Reports 0 until a loader exists.
                return !Init ? 0f : _loader.LoadingProgress;
            }
        }

        public bool IsAsyncUnpackDone
        {
            get
            {
                return Init && _loader.IsAsyncUnpackDone;
            }
        }

        public override float UnpackProgress
        {
            get
            {
                return !_loader.IsLoadingDone ? 0f : _loader.AsyncUnpackProgress;
            }
        }

        public bool Init
        {
            get
            {
                return _loader != null;
            }
        }

        public override bool IsComplete
        {
            get
            {
                return _bundleObject != null;
            }

            // The setter ignores assignments, so completion can come only from _bundleObject.
            protected set
            {
            }
        }

        #endregion

        #region protected properties

        protected bool IsCanUnpackingProcess
        {
            get
            {
                // Gate for subclasses' UnpackingProcess: a loader exists, its download is
                // finished, and no object has been produced yet.
                return !IsComplete && Init && _loader.IsLoadingDone;
            }
        }

        #endregion
        /// <summary>
        /// запрос добавляется в список ресурсов, которые обрабатывает 
        /// WebResource.Process
        /// </summary>
        private void AddToList()
        {
            if (!_webResources.Contains(this))
            {
                _webResources.Add(this);
            }
        }

        #region public methods

        public override void LoadWWW()
        {
            InnerLoadWWW(true, true, null);
        }

        public void LoadWWW(bool isBundle)
        {
            InnerLoadWWW(isBundle, true, null);
        }

        public void LoadWWW(bool isBundle, bool async)
        {
            InnerLoadWWW(isBundle, async, null);
        }

        public void LoadWWW(bool isBundle, string path)
        {
            InnerLoadWWW(isBundle, true, path);
        }

        public void LoadWWW(bool isBundle, bool async, string path, Dictionary<string, object> postData = null, bool straight = false)
        {
            InnerLoadWWW(isBundle, async, path, postData, straight);
        }

        private void InnerLoadWWW(bool isBundle, bool async, string path, Dictionary<string, object> postData = null, bool straight = false)
        {
            _bundle = isBundle;
            _async = async;
            //// проверяем, закачен ли этот ресурс ранее

            string url = _baseUrl + (path ?? File);
            // Without straight, the URL is baseUrl plus path, or plus File when path is null, so
            // "b/" and "x.unity3d" give "b/x.unity3d"; with straight, path is used alone.
            url = !straight ? url : path;

            // A URL that is already loaded is shared. This resource subscribes to the loader's
            // final unload only the first time, and every call adds one reference, repeated calls
            // on the same resource included.
            if (WWWLoader.IsLoaded(url))
            {
                // получаем ссылку на загрузчик
                if (_loader == null)
                {
                    _loader = WWWLoader.GetWWWLoader(url);
                    _loader.onFinalUnload += Unload;
                    AddToList();
                }

                // увеличиваем референс ссылку
                _loader.ReferenceCount++;
                Trace.Log("Из кэша: " + url + ", ReferenceCount = " + _loader.ReferenceCount);
                return;
            }

            AddToList();

            if (WWWLoader.IsLoaded(url))
            {
                _loader = WWWLoader.GetWWWLoader(url);
            }
            else
            {
                bool persistent = _bundle;
                bool onlyRemoveFromResources = !_bundle;
                _loader = new WWWLoader(url, postData, persistent, onlyRemoveFromResources, Version) { onFinalUnload = Unload };
            }
        }

        public T GetObject<T>()
        {
            // The cast throws InvalidCastException when T does not match the stored object.
            return (T)_bundleObject;
        }

        public override void TryUnload()
        {
            // There is nothing to release before LoadWWW or after the final unload has cleared
            // _loader.
            if (_loader == null)
            {
                return;
            }

            // Dependencies are released before this resource's own reference. The loader's
            // decrement may call Unload synchronously and clear _loader.
            RaiseUnloadEvent();

            // удалить все объекты созданные из этого бандла
            OnTryUnload();

            //// декрементируем счетчик ссылок
            _loader.TryUnload();
        }
        #endregion

        #region private methods
        /// <summary>
        /// Runs as the loader's onFinalUnload callback. Setting the loader's delegate to null
        /// removes every subscriber for later calls, but the invocation already running still
        /// reaches the others, since a multicast delegate call uses the list captured when it
        /// started.
        /// </summary>
        private void Unload()
        {
            // удаляем ссылки на загрузчик
            OnFinalUnload();
            _bundleObject = null;
            _loader.onFinalUnload = null;
            _loader = null;
        }
        #endregion

        #region static public methods

        public static void Process()
        {
            if (_webResources.Count == 0)
            {
                return;
            }

            // проверяем, возможно загрузка и распаковка завершена
            foreach (WebResource webResource in _webResources)
            {
                // A resource leaves the list when its object is already set or when
                // UnpackingProcess returns true; otherwise it stays for the next call.
                if (webResource.IsComplete)
                {
                    _toRemove.Add(webResource);
                }
                else if (webResource.UnpackingProcess())
                {
                    _toRemove.Add(webResource);

                    // After each successful unpack, a nonzero threshold below the current byte
                    // total unloads every unreferenced loader. A 50 MB threshold with 55 MB loaded
                    // starts the sweep.
                    if (CollectResourceSizeBytes != 0 &&
                        CollectResourceSizeBytes < WWWLoader.BundlesSize())
                    {
                        WWWLoader.UnloadAllResourceWithZeroReference();
                    }
                }
            }

            // удаляем завершенные запросы
            if (_toRemove.Count > 0)
            {
                foreach (WebResource webResource in _toRemove)
                {
                    _webResources.Remove(webResource);
                }

                _toRemove.Clear();
            }
        }

        #endregion

        /// <summary>
        /// Called by Process on each pass while the resource is pending; returning true removes it
        /// from the list.
        /// </summary>
        protected abstract bool UnpackingProcess();

        /// <summary>
        /// Releases dependencies; runs on every TryUnload before the loader count drops.
        /// </summary>
        protected abstract override void OnTryUnload();

        /// <summary>
        /// Runs on the loader's final unload, before _bundleObject and _loader are cleared.
        /// </summary>
        protected abstract override void OnFinalUnload();
    }
}
