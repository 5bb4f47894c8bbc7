namespace QuavaVex.Utils
{
    using System.Linq;

    public static class BoolUtil
    {
        /// <summary>
        /// This returns false when no values are passed; a null array throws.
        /// </summary>
        public static bool IsAnyTrue(params bool[] values)
        {
            return values.Any(value => value);
        }
    }
}
