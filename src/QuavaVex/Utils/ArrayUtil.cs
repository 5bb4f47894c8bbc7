namespace QuavaVex.Utils
{
    using System;
    using System.Collections.Generic;

    public static class ArrayUtil
    {
        /// <summary>
        /// A copy of one row, so changing the result leaves the array alone.
        /// </summary>
        public static T[] GetRow<T>(this T[,] array, int row)
        {
            var result = new T[array.GetLength(1)];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = array[row, i];
            }
            return result;
        }

        /// <summary>
        /// True when both arrays have the same dimensions and equal elements in the same places.
        /// </summary>
        public static bool SequenceEquals<T>(this T[,] array, T[,] other)
        {
            if (array.GetLength(0) != other.GetLength(0) || array.GetLength(1) != other.GetLength(1))
            {
                return false;
            }

            for (int i = 0; i < array.GetLength(0); i++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    if (!EqualityComparer<T>.Default.Equals(array[i, j], other[i, j]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A copy of length elements starting at start.
        /// </summary>
        public static T[] SubArray<T>(this T[] array, int start, int length)
        {
            var result = new T[length];
            Array.Copy(array, start, result, 0, length);
            return result;
        }

        /// <summary>
        /// Fills every slot with a new T and returns the same array.
        /// </summary>
        public static T[] PopulateWithDefault<T>(this T[] array) where T : new()
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = new T();
            }
            return array;
        }

        /// <summary>
        /// Copies source into the start of destination; the rest of destination is kept.
        /// </summary>
        public static void Set(byte[] destination, byte[] source)
        {
            Array.Copy(source, destination, source.Length);
        }
    }
}
