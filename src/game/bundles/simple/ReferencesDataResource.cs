/*
 * Turns a zlib-compressed JSON download into a RawNode, with no description node or repositories
 * of its own.
 */
using assets.framework.core.repositories;
using Ionic.Zlib;

namespace Assets.game.bundles.simple {
  public class ReferencesDataResource : WebResource {
    public ReferencesDataResource(string baseUrl) : base(baseUrl, null, null) {
    }

    #region Properties
    public RawNode RawNode { get; private set; }
    #endregion

    #region Private methods
    protected override bool UnpackingProcess() {
      if (!IsCanUnpackingProcess) {
        return false;
      }

      // The data ends up in RawNode rather than in a bundle asset, so _bundleObject only gets a
      // non-null object, which OnFinalUnload clears again.
      _bundleObject = new object();
      string decompressString = ZlibStream.UncompressString(_loader.WWW.bytes);
      // An empty decompressed string becomes RawNode.emptyNode instead of going to the JSON
      // parser.
      if (string.IsNullOrEmpty(decompressString)) {
        RawNode = RawNode.emptyNode;
      } else {
        RawNode = new RawNode(fastJSON.JSON.Instance.Parse(decompressString));
      }
      return true;
    }

    protected override void OnTryUnload() {
     
    }

    protected override void OnFinalUnload() {
      _bundleObject = null;
    }
    #endregion
  }
}
