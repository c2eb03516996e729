using UnityEngine;

namespace Assets.plugins.holders {
  /// <summary>
  /// Bundle asset that carries one sound.
  /// </summary>
  public class SoundHolder : ScriptableObject {
    public AudioClip Content;
  }
}
