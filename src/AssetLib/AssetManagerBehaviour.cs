/*
 * Supplies a MonoBehaviour for starting coroutines from plain classes, creating a GameObject that
 * carries it on first access when none is registered; Awake registers each new instance.
 */
using UnityEngine;

namespace Assets.AssetLib
{
	public sealed class AssetManagerBehaviour:MonoBehaviour
	{
		private static AssetManagerBehaviour _instance;
	    public static AssetManagerBehaviour Instance
	    {
	        get
	        {
	            if (_instance == null)
	            {
	                var go = new GameObject("AssetManagerBehaviour", typeof(AssetManagerBehaviour));
	                _instance = go.GetComponent<AssetManagerBehaviour>();
	            }
	            return _instance;
	        }
	    }

	    private void Awake()
	    {
	        _instance = this;
	    }
	}
}
