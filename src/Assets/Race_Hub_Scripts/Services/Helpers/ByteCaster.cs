using System;
using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.Services.Helpers
{
    public static class ByteCaster
    {
        /// <summary>
        /// Reads a sequential struct from the start of bytes, in this machine's byte order (the
        /// games send little-endian, as x86 is). Bytes past the struct are ignored; a short array is
        /// read as if padded with zeros.
        /// </summary>
        public static T GetStructure<T>(byte[] bytes) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            if (bytes.Length < size)
            {
                byte[] padded = new byte[size];
                Array.Copy(bytes, padded, bytes.Length);
                bytes = padded;
            }
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
