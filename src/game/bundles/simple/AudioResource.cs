/*
 * Loads a bundle whose "sound" asset is a SoundHolder and hands out its AudioClip, which stays
 * null until loading is complete.
 */
using assets.framework.core.repositories;
using Assets.game.bundles.repositories;
using Assets.plugins.holders;
using UnityEngine;

namespace Assets.game.bundles.simple {
  public class AudioResource : WebResource {
    public AudioResource(string baseUrl, RawNode rawNode, Repositories repositories) : base(baseUrl, rawNode, repositories) {
    }

    #region Properties
    public AudioClip AudioClip {
      get { return IsComplete ? GetObject<SoundHolder>().Content : null; }
    }
    #endregion

    #region Private methods
    /// <summary>
    /// True means _bundleObject now holds the asset, either at once in synchronous mode or, in
    /// async mode, only after the request started by AsyncUnpack is done; false means unpacking is
    /// not allowed yet or is still pending.
    /// </summary>
    protected override bool UnpackingProcess() {
      if (!IsCanUnpackingProcess) {
        return false;
      }

      if (!_async) {
        _bundleObject = _loader.LoadAsset("sound", typeof(SoundHolder));
        return true;
      }

      _loader.AsyncUnpack("sound", typeof(SoundHolder));
      if (IsAsyncUnpackDone) {
        _bundleObject = _loader.GetAssetBundleRequest("sound").asset;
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
