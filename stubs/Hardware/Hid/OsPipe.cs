// Part of the hardware stand-in (stubs/Hardware): an OS pipe, whose two ends are SafeFileHandles of the kind CreateFile
// gives for a device. Mono's FileStream takes only handles that Mono's own I/O layer made, so the pipe comes from the
// runtime's pipe call (the one Process uses for redirected streams).
namespace Hardware.Hid
{
    using System;
    using System.IO;
    using System.Reflection;

    using Microsoft.Win32.SafeHandles;

    internal static class OsPipe
    {
        private static readonly MethodInfo createPipe = typeof(FileStream).Assembly.GetType("System.IO.MonoIO")
            ?.GetMethod("CreatePipe", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        internal static void Create(out SafeFileHandle readEnd, out SafeFileHandle writeEnd)
        {
            if (createPipe == null)
                throw new PlatformNotSupportedException("The hardware stand-in runs on Mono.");

            var args = new object[3];
            if (!(bool)createPipe.Invoke(null, args))
                throw new IOException("Could not create a pipe: " + args[2]);

            readEnd = new SafeFileHandle((IntPtr)args[0], true);
            writeEnd = new SafeFileHandle((IntPtr)args[1], true);
        }
    }
}
