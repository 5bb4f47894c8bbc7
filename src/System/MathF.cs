// Stands in for the .NET Standard 2.1 type System.MathF, which net48 lacks and no served package adds.
namespace System
{
    internal static class MathF
    {
        public static float Round(float x, int digits)
        {
            return (float)Math.Round(x, digits);
        }
    }
}
