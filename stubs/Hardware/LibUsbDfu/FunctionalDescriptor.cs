// Stands in for LibUsbDfu's DFU functional descriptor, read from a device to check that it speaks DFU.
namespace LibUsbDfu
{
    public class FunctionalDescriptor
    {
    }
}
