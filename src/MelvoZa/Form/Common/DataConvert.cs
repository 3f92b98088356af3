using System;

namespace MelvoZa.Form.Common
{
    public static class DataConvert
    {
        /// <summary>
        /// The value as an int; null or non-numeric text gives 0.
        /// </summary>
        public static int ConvertToInt(object value)
        {
            int result;
            int.TryParse(ConvertToString(value), out result);
            return result;
        }

        /// <summary>
        /// null and DBNull give an empty string; otherwise value.ToString().
        /// </summary>
        public static string ConvertToString(this object value)
        {
            if (value == null || value is DBNull)
            {
                return string.Empty;
            }
            return value.ToString();
        }
    }
}
