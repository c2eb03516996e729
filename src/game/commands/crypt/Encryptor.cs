/*
 * Encrypts bytes with AES-128 in CBC mode and PKCS7 padding under a 16-byte key taken from the
 * passphrase; it returns raw bytes, while Decryptor expects Base64 text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Assets.game.commands.crypt {
  public class Encryptor {
    public Encryptor() { }

    public byte[] Encrypt(byte[] bytesToEncrypt, string passphrase) {
      RijndaelManaged encryption_algorithm = new RijndaelManaged();
      encryption_algorithm.Mode = CipherMode.CBC;
      encryption_algorithm.Padding = PaddingMode.PKCS7;
      encryption_algorithm.KeySize = 128;
      encryption_algorithm.BlockSize = 128;

      byte[] key_bytes = Encoding.UTF8.GetBytes(passphrase);

      byte[] key_bytes16 = new byte[16];
      int length = key_bytes.Length;
      if (length > key_bytes16.Length) {
        length = key_bytes16.Length;
      }
      Array.Copy(key_bytes, key_bytes16, length);
      encryption_algorithm.Key = key_bytes16;

      encryption_algorithm.IV = new byte[16];

      ICryptoTransform encryptor = encryption_algorithm.CreateEncryptor();
      return encryptor.TransformFinalBlock(bytesToEncrypt, 0, bytesToEncrypt.Length);
    }

    /// <summary>
    /// Adds up UTF-16 code units, so word order does not matter: "ab" and "ba" both give 195.
    /// </summary>
    public int StringToInt(string value) {
      int sum = 0;

      foreach (char c in value) {
        sum += (int)c;
      }

      return sum;
    }

  }
}
