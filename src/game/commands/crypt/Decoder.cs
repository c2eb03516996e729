/*
 * Decrypts Base64 text with a 16-character passphrase derived from a salt list and a base key,
 * using the same derivation as Encoder.
 */
using System.Collections.Generic;

namespace Assets.game.commands.crypt {
  public class Decoder {
    private Decryptor _decryptor = null;
    private string _key = null;

    public Decoder(List<string> salt, string key = "YOUR_ENCRYPTION_KEY") {
      _decryptor = new Decryptor();
      int value = _decryptor.StringToInt(salt[0]);
      salt.RemoveAt(0);

      foreach (string word in salt) {
        int val = _decryptor.StringToInt(word);
        value ^= val;
      }

      // The words' char-code sums are XORed, e.g. salt "ab" (195) and "c" (99) gives 160; the key
      // plus that number must reach 16 characters, or Substring throws.
      string result = key + value;
      _key = result.Substring(result.Length - 16);
    }

    public byte[] Decode(string text) {
      return _decryptor.Decrypt(text, _key);
    }
  }
}
