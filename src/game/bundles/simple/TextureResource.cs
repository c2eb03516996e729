/*
 * Loads a bundle whose "texture" asset is a TextureHolder and exposes either its 2D texture or its
 * cubemap once complete; on final unload it removes itself, under its Id, from the repositories'
 * texture collection.
 */
using assets.framework.core.repositories;
using Assets.game.bundles.repositories;
using Assets.plugins.holders;
using UnityEngine;

namespace Assets.game.bundles.simple {
  public class TextureResource : WebResource {
    public TextureResource(string baseUrl, RawNode rawNode, Repositories repositories) : base(baseUrl, rawNode, repositories) {
    }

    #region Properties
    public Texture2D Texture {
      get { return IsComplete ? GetObject<TextureHolder>().Content2D : null; }
    }

    public Cubemap TextureCube {
      get { return IsComplete ? GetObject<TextureHolder>().ContentCube : null; }
    }

    /// <summary>
    /// Unlike Texture and TextureCube, this does not check IsComplete; it yields 0 when the holder
    /// has a 2D texture and 1 otherwise, so a holder with neither also reads as 1.
    /// </summary>
    public int TextureType {
      get {
        int textureType;
        if (GetObject<TextureHolder>().Content2D != null) {
          textureType = 0;
        }
        else {
          textureType = 1;
        }
        return textureType;
      }
    }
    #endregion

    #region Private methods
    protected override bool UnpackingProcess() {
      if (!IsCanUnpackingProcess) {
        return false;
      }

      if (!_async) {
        _bundleObject = _loader.LoadAsset("texture", typeof(TextureHolder));
        return true;
      }

      _loader.AsyncUnpack("texture", typeof(TextureHolder));
      if (IsAsyncUnpackDone) {
        _bundleObject = _loader.GetAssetBundleRequest("texture").asset;
        return true;
      }

      return false;
    }

    protected override void OnTryUnload() {
      
    }

    protected override void OnFinalUnload() {
      _repositories.Textures.Remove(Id);
    }
    #endregion
  }
}
