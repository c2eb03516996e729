/*
 * Computes an HMAC-SHA1 of data plus abc under the key key plus xyz and reduces the hash to a
 * non-negative decimal number string.
 */
using System.Security.Cryptography;
using System.Text;

namespace Assets.game.commands.crypt.hash {
  public static class HexString {
    public static string Get(string data, string abc, string key, string xyz) {
      ASCIIEncoding encoding = new ASCIIEncoding();

      byte[] keyByte = encoding.GetBytes(key + xyz);
      HMACSHA1 hmacsha1 = new HMACSHA1(keyByte);

      byte[] messageBytes = encoding.GetBytes(data + abc);
      byte[] bytes = hmacsha1.ComputeHash(messageBytes);

      // The low four bits of the last byte pick an offset from 0 to 15, e.g. 0x5A gives 10; the
      // four bytes from there form a big-endian int masked to 31 bits, and offset 15 plus 3 still
      // lies inside the 20-byte hash.
      int offset = bytes[bytes.Length - 1] & 0xF;
      int result = (bytes[offset] << 24 |
                    bytes[offset + 1] << 16 |
                    bytes[offset + 2] << 8 |
                    bytes[offset + 3]) & 0x7FFFFFFF;

      return result.ToString();
    }
  }
}
