namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System;

    /// <summary>
    /// Turns the packed USB structs into report bytes and back. The bytes are the struct's memory
    /// as laid out with Pack = 1, so multi-byte fields are little-endian.
    /// </summary>
    public static class StructUtil
    {
        /// <summary>
        /// The struct's bytes at the start of a zeroed buffer of bufferSize bytes.
        /// </summary>
        public static unsafe byte[] Serialize<T>(this T s, uint bufferSize) where T : unmanaged
        {
            var bytes = new byte[bufferSize];
            var length = Math.Min(sizeof(T), bytes.Length);
            byte* source = (byte*)&s;
            for (int i = 0; i < length; i++)
            {
                bytes[i] = source[i];
            }

            return bytes;
        }

        public static unsafe byte[] Serialize<T>(T s) where T : unmanaged
        {
            return s.Serialize((uint)sizeof(T));
        }

        /// <summary>
        /// Reads the struct from the bytes starting at offset. Bytes past the end of data read as
        /// zero.
        /// </summary>
        public static unsafe T Deserialize<T>(this byte[] data, int offset) where T : unmanaged
        {
            T result = default;
            var length = Math.Min(sizeof(T), data.Length - offset);
            byte* target = (byte*)&result;
            for (int i = 0; i < length; i++)
            {
                target[i] = data[offset + i];
            }

            return result;
        }
    }
}
