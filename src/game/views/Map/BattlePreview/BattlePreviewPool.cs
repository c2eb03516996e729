/*
 * Keeps one pool of battle preview items per scene object and exposes it through a static
 * Instance. CreateInstance must run first to claim Instance and load the prefab. Take hands out an
 * item and subscribes Release to its OnItemDisabled, so a finished hide resets the item and
 * returns it. Dispose and OnDestroy clear the static and the pool together.
 */
using assets.framework.core.utils;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Map.BattlePreview
{
    internal class BattlePreviewPool : MonoBehaviour
    {
        private const int YShift = 10000;
        public static BattlePreviewPool Instance { get; private set; }

        public UIPanel Panel;
        private SimpleObjectPool<BattlePreviewItem> _previewPool;
        private GameObject _prefabGo;
        private GameObject _cachedGo;
        private StateManager _stateManager;
        private bool _isDestroed;

        void Awake()
        {
            _cachedGo = Panel.gameObject;
        }

        public void CreateInstance(StateManager stateManager)
        {
            // Only the first caller becomes the instance. Later calls leave the existing one in
            // place.
            if (Instance != null)
                return;

            Instance = this;

            _stateManager = stateManager;
            // Moves the pool object 10000 units up in local space.
            transform.localPosition = Vector3.up*YShift;
            _previewPool = new SimpleObjectPool<BattlePreviewItem>();
            var contentView = _stateManager.Views.ContentsView["battle_preview_item"];
            _prefabGo = AssetLib.AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension,
                contentView.Source, typeof (GameObject), (obj) => { }, false) as GameObject;
        }

        private BattlePreviewItem Load()
        {
            var item = NGUITools.AddChild(_cachedGo, _prefabGo).GetComponent<BattlePreviewItem>();
            item.Init();
            return item;
        }

        public BattlePreviewItem Take()
        {
            // Returns null until CreateInstance has run, or after Dispose.
            if (Instance == null)
                return null;
            var item = _previewPool.Take(Load);
            // One subscription is added per loan, and Release removes it, so a reused item never
            // holds two.
            item.OnItemDisabled += Release;
            return item;
        }

        private void Release(BattlePreviewItem item)
        {
            if (Instance == null)
                return;
            item.OnItemDisabled -= Release;
            // The item is moved back to the origin and reset before re-entering the pool.
            item.CachedTransform.localPosition = Vector3.zero;
            item.Reset();
            _previewPool.Release(item);
        }

        public void Dispose()
        {
            if (Instance == null)
                return;

            Instance = null;
            StopAllCoroutines();
            _previewPool.ClearPool();
            _previewPool = null;

            // Skips Destroy when Dispose runs from OnDestroy, because the object is already being
            // destroyed.
            if (!_isDestroed)
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // The flag is set before calling Dispose so the Destroy call inside it is skipped.
            if (_isDestroed)
                return;
            _isDestroed = true;

            Dispose();
        }
    }
}
