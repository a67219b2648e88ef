/*
 * Decrypts stored passwords. The key is rotated right by one byte, the data is Blowfish-decrypted
 * in ECB mode, trailing padding is stripped, and the remaining bytes are read as UTF-16 text.
 */
using System;
using System.Text;
using System.Diagnostics;

namespace SetupMigration
{
    static public class GscEncryptionHelper
    {
        static void RotateGuid(ref byte[] guid, int count)
        {
            var tmp = (byte[])guid.Clone();
            var src = (byte[])guid.Clone();
            for (var i = count; i > 0; i--)
            {
                for (int j = 0; j < src.Length - 1; j++)
                {
                    tmp[j + 1] = src[j];
                }
                // With count 1, the bytes [a,b,c,d] become [d,a,b,c].
                tmp[0] = src[src.Length - 1];
                src = tmp;
            }
            guid = tmp;
        }
        private static void UnpadBytes(ref byte[] decryptedBytes)
        {
            // The last byte gives the pad length, so 16 bytes ending in 0x04 shrink to 12; an
            // out-of-range length leaves the bytes unchanged.
            byte padLength = decryptedBytes[decryptedBytes.Length - 1];

            if (padLength < 1 || padLength > decryptedBytes.Length)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                return;
            }

            Array.Resize(ref decryptedBytes, decryptedBytes.Length - padLength);
        }
        static public string DecryptPassword(byte[] encrypted, byte[] key)
        {
            // RotateGuid swaps in a rotated copy, so the caller's key array is not modified.
            RotateGuid(ref key, 1);
            var res = string.Empty;
            if (encrypted.Length == 0)
                return res;

            using (var bFish = new BlowFishCS.BlowFish(key))
            {
                var bytes = bFish.Decrypt_ECB(encrypted);
                UnpadBytes(ref bytes);
                res = Encoding.Unicode.GetString(bytes);
            }
            return res;

        }
        
    }
}
