// Stands in for DeviceProgramming.Memory.Segment: a block of bytes to be written at a start address.
namespace DeviceProgramming.Memory
{
    public class Segment
    {
        public ulong StartAddress { get; }

        public byte[] Data { get; }

        public ulong EndAddress => StartAddress + (ulong)Data.Length;

        public Segment(ulong startAddress, byte[] data)
        {
            StartAddress = startAddress;
            Data = data;
        }
    }
}
