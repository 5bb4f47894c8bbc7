using System;

namespace Assets.Race_Hub_Scripts.Services.Helpers
{
    public static class EnumUtil
    {
        /// <summary>
        /// The member named by value (case-sensitive), or the enum's default (0) when no member
        /// has that name.
        /// </summary>
        public static T ToEnum<T>(string value) where T : struct, Enum
        {
            if (value != null && Enum.TryParse(value, out T result) && Enum.IsDefined(typeof(T), result))
            {
                return result;
            }
            return default(T);
        }
    }
}
