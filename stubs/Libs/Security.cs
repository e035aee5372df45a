// Stand-in for the outside library BaseUtilsNew (not served by any registry): Security, with
// the one member TelneNor calls. DES in ECB mode with zero padding, which the caller trims.
// The key in use is all zero bytes, a weak DES key that System.Security.Cryptography refuses,
// so the cipher is BouncyCastle's DesEngine.
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace BaseUtilsNew
{
    public class Security
    {
        public static byte[] DesDecrypt(byte[] key, byte[] data)
        {
            var des = new DesEngine();
            des.Init(false, new KeyParameter(key));
            var plain = new byte[data.Length];
            for (int i = 0; i + 8 <= data.Length; i += 8)
                des.ProcessBlock(data, i, plain, i);
            return plain;
        }
    }
}
