/*
 * Loads a bundle whose "prefab" asset is a GameObject and exposes it once loading is complete,
 * null before that.
 */
using assets.framework.core.repositories;
using Assets.game.bundles.repositories;
using UnityEngine;

namespace Assets.game.bundles.simple {
  public class CustomObjectResource : WebResource {
    public CustomObjectResource(string baseUrl, RawNode rawNode, Repositories repositories) : base(baseUrl, rawNode, repositories) {
    }

    #region Properties
    public GameObject GameObject {
      get { return IsComplete ? GetObject<GameObject>() : null; }
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Synchronous mode loads the prefab at once; async mode starts the request and returns true
    /// only after it is done, reading the asset from the request.
    /// </summary>
    protected override bool UnpackingProcess() {
      if (!IsCanUnpackingProcess) {
        return false;
      }

      if (!_async) {
        _bundleObject = _loader.LoadAsset("prefab", typeof(GameObject));
        return true;
      }

      _loader.AsyncUnpack("prefab", typeof(GameObject));
      if (IsAsyncUnpackDone) {
        _bundleObject = _loader.GetAssetBundleRequest("prefab").asset;
        return true;
      }

      return false;
    }

    protected override void OnTryUnload() {
      
    }

    protected override void OnFinalUnload() {
      
    }
    #endregion
  }
}
