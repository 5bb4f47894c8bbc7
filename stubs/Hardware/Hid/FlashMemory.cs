// Part of the hardware stand-in (stubs/Hardware): the flash memory of a simulated device, which its bootloader writes
// in DFU mode and which it keeps across reboots. Bytes never written read as erased flash (0xFF).
namespace Hardware.Hid
{
    using System.Collections.Generic;
    using System.Text;

    public sealed class FlashMemory
    {
        private const int PageSize = 256;
        private const byte Erased = 0xFF;

        private readonly Dictionary<ulong, byte[]> pages = new Dictionary<ulong, byte[]>();

        public void Write(ulong address, byte[] data)
        {
            lock (pages)
            {
                for (int i = 0; i < data.Length; i++, address++)
                {
                    if (!pages.TryGetValue(address / PageSize, out var page))
                    {
                        pages[address / PageSize] = page = new byte[PageSize];
                        for (int b = 0; b < PageSize; b++)
                            page[b] = Erased;
                    }

                    page[address % PageSize] = data[i];
                }
            }
        }

        public byte[] Read(ulong address, int count)
        {
            var data = new byte[count];
            lock (pages)
            {
                for (int i = 0; i < count; i++, address++)
                    data[i] = pages.TryGetValue(address / PageSize, out var page) ? page[address % PageSize] : Erased;
            }

            return data;
        }

        /// <summary>
        /// The first line of the image written at the address (a stand-in image's first line is the version the
        /// device reports once it runs it), or null when nothing was written there.
        /// </summary>
        public string ImageVersion(ulong address)
        {
            var bytes = Read(address, 64);
            int length = 0;
            while (length < bytes.Length && bytes[length] != '\n' && bytes[length] != '\r' && bytes[length] != Erased)
                length++;
            return length == 0 ? null : Encoding.ASCII.GetString(bytes, 0, length);
        }
    }
}
