using UnityEngine;

namespace Assets.plugins.holders {
  /// <summary>
  /// Bundle asset that carries one texture, either flat or a cube map.
  /// </summary>
  public class TextureHolder : ScriptableObject {
    public Texture2D Content2D;
    public Cubemap ContentCube;
  }
}
