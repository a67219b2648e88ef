// Stand-in for the outside BlowFishCS library: Blowfish in ECB mode, handing on to the
// BouncyCastle.Cryptography package for the cipher itself.
using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace BlowFishCS
{
    public class BlowFish : IDisposable
    {
        byte[] _Key;

        public BlowFish(byte[] key)
        {
            _Key = (byte[])key.Clone();
        }

        /// <summary>Decrypts whole 8-byte blocks; the length must be a multiple of 8.</summary>
        public byte[] Decrypt_ECB(byte[] data)
        {
            var engine = new BlowfishEngine();
            engine.Init(false, new KeyParameter(_Key));
            var result = new byte[data.Length];
            for (var i = 0; i < data.Length; i += engine.GetBlockSize())
                engine.ProcessBlock(data, i, result, i);
            return result;
        }

        public void Dispose()
        {
            Array.Clear(_Key, 0, _Key.Length);
        }
    }
}
