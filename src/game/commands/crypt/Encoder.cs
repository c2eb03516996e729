/*
 * Encrypts bytes with a passphrase derived the same way as Decoder's, so data encoded here decodes
 * there when the salt and key are equal.
 */
using System.Collections.Generic;

namespace Assets.game.commands.crypt {
  public class Encoder {
    private Encryptor _encryptor = null;
    private string _key = null;

    public Encoder(List<string> salt, string key = "YOUR_ENCRYPTION_KEY") {
      _encryptor = new Encryptor();
      int value = _encryptor.StringToInt(salt[0]);
      // The salt must be non-empty, and its first word is removed from the caller's list.
      salt.RemoveAt(0);

      foreach (string word in salt) {
        int val = _encryptor.StringToInt(word);
        value ^= val;
      }

      string result = key + value;
      _key = result.Substring(result.Length - 16);
    }

    public byte[] Encode(byte[] bytes) {
      return _encryptor.Encrypt(bytes, _key);
    }
  }
}
