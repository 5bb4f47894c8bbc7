// Stands in for the .NET Standard 2.1 member RuntimeHelpers.GetSubArray, which the compiler needs
// for array ranges (array[a..b]) and which net48 lacks. System.Index and System.Range come from the
// Polyfill package, which leaves this method out (the type already exists).
namespace System.Runtime.CompilerServices
{
    internal static class RuntimeHelpers
    {
        public static T[] GetSubArray<T>(T[] array, Range range)
        {
            var (offset, length) = range.GetOffsetAndLength(array.Length);
            var subArray = new T[length];
            Array.Copy(array, offset, subArray, 0, length);
            return subArray;
        }
    }
}
