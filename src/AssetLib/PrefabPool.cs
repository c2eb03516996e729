/*
 * Reuses instantiated prefabs instead of creating and destroying them. ItemPrefabPool keeps, per
 * prefab id, one template instance under an instance container, idle copies under a storage
 * container, and a map from each handed-out object to its id. AddChild takes an idle copy, clones
 * the template, or first creates the template, and MoveToPool returns objects to the idle list
 * after a delay. A second container pair on the Match3UI layer, each with a UIPanel, holds objects
 * requested with match3Ui. PrefabPool owns named ItemPrefabPools, replaces a pool whose name is
 * reused and tears all of them down when destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.game.stateManager;
using Assets.game.views.Field;
using UnityEngine;

namespace Assets.AssetLib
{
	public class ItemPrefabPool:MonoBehaviour
	{
		private GameObject _instancePoolGo;
		private GameObject _storagePoolGo;
		private GameObject _match3UiInstancePoolGo;
		private GameObject _match3UiStoragePoolGo;
		private bool _enablePool;
		private int _loadPackCount = 1;

		private Transform _cachedTransfrom;

		private Dictionary<string, GameObject> _instancePool = new Dictionary<string, GameObject>();
		private Dictionary<string, List<GameObject>> _storagePool = new Dictionary<string, List<GameObject>>();
		/// <summary>
		/// Maps each object handed out by the pooled path of AddChild to its id; MoveToPool
		/// destroys objects missing here. Entries are not removed when an object returns, only
		/// overwritten when it is handed out again.
		/// </summary>
		private Dictionary<GameObject, string> _activePool = new Dictionary<GameObject, string>();

		private StateManager _stateManager = null;

		private void Awake()
		{
			_cachedTransfrom = transform;
		}

		/// <summary>
		/// Must run before any other call: it creates the four containers as children of this
		/// object with zero local position and unit scale, then places this object 10000 units up
		/// in local space.
		/// </summary>
		public void Init(StateManager stateManager, bool enablePool, int loadPackCount)
		{
			_stateManager = stateManager;
			_enablePool = enablePool;
			_loadPackCount = loadPackCount;

			_instancePoolGo = new GameObject("instancePool");
            _instancePoolGo.layer = _cachedTransfrom.gameObject.layer;
			Transform t = _instancePoolGo.transform;
			t.parent = _cachedTransfrom;
			t.localPosition = Vector3.zero;
			t.localScale = Vector3.one;

			_storagePoolGo = new GameObject("storagePool");
            _storagePoolGo.layer = _cachedTransfrom.gameObject.layer;
			t = _storagePoolGo.transform;
			t.parent = _cachedTransfrom;
			t.localPosition = Vector3.zero;
			t.localScale = Vector3.one;

            _match3UiInstancePoolGo = new GameObject("instancePoolMatch3UI");
            _match3UiInstancePoolGo.AddComponent<UIPanel>();
            _match3UiInstancePoolGo.layer = LayerMask.NameToLayer("Match3UI");
            t = _match3UiInstancePoolGo.transform;
            t.parent = _cachedTransfrom;
            t.localPosition = Vector3.zero;
            t.localScale = Vector3.one;

            _match3UiStoragePoolGo = new GameObject("storagePoolMatch3UI");
            _match3UiStoragePoolGo.AddComponent<UIPanel>();
            _match3UiStoragePoolGo.layer = LayerMask.NameToLayer("Match3UI");
            t = _match3UiStoragePoolGo.transform;
            t.parent = _cachedTransfrom;
            t.localPosition = Vector3.zero;
            t.localScale = Vector3.one;
			_cachedTransfrom.localPosition = Vector3.up * 10000;
		}

	    public bool Contains(string id)
	    {
	        return  _instancePool.ContainsKey(id);
	    }

		/// <summary>
		/// Deactivates both template containers and the Match3UI storage container; the default
		/// storage container stays active.
		/// </summary>
		public void InitComplete()
		{
			_instancePoolGo.SetActive(false);

		    _match3UiInstancePoolGo.SetActive(false);
		    _match3UiStoragePoolGo.SetActive(false);
		}

		/// <summary>
		/// With pooling off or addPool false, the prefab is instantiated directly and never
		/// recorded, so MoveToPool later destroys it. Pooled clones are made from the template
		/// instance, not the prefab, and every returned object is activated.
		/// </summary>
		public GameObject AddChild(GameObject parent, string id, bool addPool = true, bool match3Ui = false, bool setLayer = false)
		{
			if (!_enablePool || !addPool)
			{
				var prefab = _stateManager.Display.LoadPrefab(id);
				var child = NGUITools.AddChild(parent, prefab);
				if (setLayer) NGUITools.SetLayer(child, parent.layer);
				return child;
			}

			GameObject go; 

			if (_instancePool.ContainsKey(id)) //  if already have instance of this id
			{
				var storage = _storagePool[id]; //Get storage

				if (storage.Count > 0) //If already have disable instance
				{
					go = storage[0];
					Transform goTransform = go.transform;
					goTransform.parent = parent.transform;
					goTransform.localPosition = Vector3.zero;
					goTransform.localRotation = Quaternion.identity;
					goTransform.localScale = Vector3.one;


                    // With setLayer the layer is applied to the whole hierarchy when it differs;
                    // otherwise only the root takes the parent's layer.
                    if (setLayer && go.layer != parent.layer)
                        NGUITools.SetLayer(go, parent.layer);
                    else go.layer = parent.layer;


					storage.Remove(go);
				}
				else //If need extra new instance
				{
					go = NGUITools.AddChild(parent, _instancePool[id]);
				}
			}
			else //Create first instance for new id
			{
	            var prefab = _stateManager.Display.LoadPrefab(id);
                _instancePool[id] = NGUITools.AddChild(!match3Ui ? _instancePoolGo : _match3UiInstancePoolGo, prefab);
				_instancePool[id].name = prefab.name;
				_storagePool[id] = new List<GameObject>();

				go = NGUITools.AddChild(parent, _instancePool[id]);
			}
			if (setLayer) NGUITools.SetLayer(go, parent.layer);
			_activePool[go] = id; //Save in active instances
			go.SetActive(true);

            return go;
        }

        public GameObject AddChildUI(GameObject parent, string id)
        {
            return AddChild(parent, id, true, false, true);
        }

		/// <summary>
		/// Objects not handed out by the pool, or any object while pooling is off, are destroyed
		/// instead of stored.
		/// </summary>
		public void MoveToPool(GameObject go, bool match3Ui = false)
		{
			if (!_enablePool || !_activePool.ContainsKey(go))
			{
				Destroy(go);
			}
			else
			{
				StartCoroutine(WaitPool(_activePool[go], go, match3Ui));
			}
		}

		/// <summary>
		/// The object moves under storage at once but joins the idle list only when the coroutine
		/// ends: with an ElementView, after about two seconds with its default state replayed and
		/// the object deactivated; otherwise after the end of the frame while still active.
		/// StopAllCoroutines in DestroyPool abandons such pending returns.
		/// </summary>
		private IEnumerator WaitPool(string id, GameObject go, bool match3Ui = false)
		{
			Transform goTransform = go.transform;
			Transform t = !match3Ui ? _storagePoolGo.transform : _match3UiStoragePoolGo.transform;
			goTransform.parent = t;
			goTransform.localPosition = Vector3.zero;
			var view = go.GetComponent<ElementView>();
			if(view != null)
			{
				yield return new WaitForSeconds(1.5f);
				view.PlayDefaultState();
				yield return new WaitForSeconds(0.5f);
				go.SetActive(false);
			}
			yield return new WaitForEndOfFrame();
			_storagePool[id].Add(go);
		}

		public void PreloadPool(string id, int cacheCount, System.Action callback, bool match3Ui = false)
		{
			if (!_enablePool) return;
			FillPool(id, cacheCount, callback, match3Ui);
		}
		
		/// <summary>
		/// Creates the template if needed, then tops idle copies up to cacheCount: with cacheCount
		/// 5 and 2 idle copies, 3 inactive clones are added; when idle copies already reach
		/// cacheCount none are. The callback runs synchronously.
		/// </summary>
		private void FillPool(string id, int cacheCount, System.Action callback, bool match3Ui = false)
		{
			if (!_instancePool.ContainsKey(id))
			{
				var prefab = _stateManager.Display.LoadPrefab(id);
				_instancePool[id] = NGUITools.AddChild(!match3Ui ? _instancePoolGo : _match3UiInstancePoolGo, prefab);
				_storagePool[id] = new List<GameObject>();
				_instancePool[id].name = prefab.name;
			}

			var storage = _storagePool[id];
			var needAddCount = cacheCount - storage.Count;
			GameObject instanceContainer = _instancePool[id];

			for (int createElementIndex = 0; createElementIndex < needAddCount; ++createElementIndex)
			{
				GameObject instance = NGUITools.AddChild(!match3Ui ? _storagePoolGo : _match3UiStoragePoolGo, instanceContainer);
				instance.SetActive(false);
				storage.Add(instance);
			}
			if (callback != null) callback();
		}

		/// <summary>
		/// Turns pooling off so later MoveToPool calls destroy objects, stops pending returns and
		/// drops all three maps. With immediate false the children and this object are destroyed a
		/// frame later; with immediate true nothing here destroys them.
		/// </summary>
		public void DestroyPool(bool immediate = false)
		{
			_enablePool = false;
			StopAllCoroutines();

			if (_instancePool != null) _instancePool.Clear();
			_instancePool = null;

			if (_storagePool != null) _storagePool.Clear();
			_storagePool = null;

			if (_activePool != null) _activePool.Clear();
			_activePool = null;

			_instancePoolGo.SetActive(false);
			_storagePoolGo.SetActive(false);
		    _match3UiInstancePoolGo.SetActive(false);
		    _match3UiStoragePoolGo.SetActive(false);

			if (!immediate) StartCoroutine(DestroyChild());
		}

		private IEnumerator DestroyChild()
		{
			foreach(Transform child in _instancePoolGo.transform)
			{
				Destroy(child.gameObject);
			}

			foreach(Transform child in _storagePoolGo.transform)
			{
				Destroy(child.gameObject);
			}

		    foreach (Transform child in _match3UiInstancePoolGo.transform)
		    {
		        Destroy(child.gameObject);
		    }

		    foreach (Transform child in _match3UiStoragePoolGo.transform)
		    {
		        Destroy(child.gameObject);
		    }

		    yield return new WaitForEndOfFrame();

			Destroy(gameObject);
		}

		private void OnDestroy()
		{
			StopAllCoroutines();
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
		}
	}

	public class PrefabPool:MonoBehaviour
	{
		public static PrefabPool Instance;

		public Transform ActivePoolGo;
		public Transform StoragePoolGo;

		public bool EnablePool;

		public Dictionary<string, ItemPrefabPool> PoolDictionary = new Dictionary<string, ItemPrefabPool>();
		
		public int LoadPackCount = 1; 

		private void Awake()
		{
			if (Instance != null) return;
			Instance = this;
		}

		/// <summary>
		/// An existing pool of the same name is torn down first and its dictionary entry
		/// overwritten. The new pool inherits EnablePool and LoadPackCount and sits under
		/// ActivePoolGo on its layer.
		/// </summary>
		public ItemPrefabPool AddItemPool(StateManager stateManager, string poolName)
		{
		    if (PoolDictionary.ContainsKey(poolName))
		    {
		        DestroyItemPool(poolName);
		    }


			var go = new GameObject("ItemPool");
			go.transform.SetParent(ActivePoolGo, false);
			go.layer = ActivePoolGo.gameObject.layer;
			var t = go.AddComponent<ItemPrefabPool>();
			t.Init(stateManager, EnablePool, LoadPackCount);
			PoolDictionary[poolName] = t;

			return t;
		}

		/// <summary>
		/// Moves the pool under StoragePoolGo before DestroyPool; the name must exist in
		/// PoolDictionary or the lookup throws.
		/// </summary>
		private void DestroyItemPool(string poolName, bool immediate = false)
		{
			var itemPool = PoolDictionary[poolName];
			Transform itemPoolTransform = itemPool.transform;
			itemPoolTransform.parent = StoragePoolGo;
			itemPoolTransform.localPosition = Vector3.zero;
			itemPoolTransform.localScale = Vector3.one;
			itemPool.DestroyPool(immediate);
		}

		public void RemoveItemPool(string poolName, bool immediate = false)
		{
			if (!PoolDictionary.ContainsKey(poolName)) return;
			DestroyItemPool(poolName, immediate);
			PoolDictionary.Remove(poolName);
		}

		private void OnDestroy()
		{
			StopAllCoroutines();

			// Keys are copied first because RemoveItemPool removes entries from PoolDictionary
			// during the loop; pools are torn down with immediate true.
			var poolKeys = PoolDictionary.Keys.ToList();
			foreach (var poolKey in poolKeys)
			{
				RemoveItemPool(poolKey,true);
			}
			PoolDictionary = null;
			if (Instance == this) Instance = null;
		}
	}
}
