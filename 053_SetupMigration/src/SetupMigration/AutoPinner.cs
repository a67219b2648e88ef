/*
 * Pins an object in memory until Dispose so native code can use its address. The implicit
 * conversions yield that address, or a new array holding a copy of the first size bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace SetupMigration
{
    class AutoPinner : IDisposable
    {
        GCHandle _PinnedArray;
        readonly int _Size;
        public AutoPinner(object obj, int size = 0)
        {
            _PinnedArray = GCHandle.Alloc(obj, GCHandleType.Pinned);
            _Size = size;
        }
        public static implicit operator IntPtr(AutoPinner ap)
        {
            return ap._PinnedArray.AddrOfPinnedObject();
        }
        public static implicit operator byte[](AutoPinner ap)
        {
            var res = new byte[ap._Size];
            // ap converts implicitly to its pinned address here.
            Marshal.Copy(ap, res, 0, ap._Size);
            return res;
        }
        public void Dispose()
        {
            _PinnedArray.Free();
        }
    }
}
