/*
 * Shows byte counts to the user as B, KB, MB or GB, and gives sizes in megabytes as bytes.
 */
using System;
using System.Globalization;

namespace Infrastructure.Services
{
    public static class FileSizeConverter
    {
        private static readonly string[] units = { "B", "KB", "MB", "GB", "TB" };

        public static long MB(int megabytes)
        {
            return megabytes * 1024L * 1024L;
        }

        public static string Format(double bytes)
        {
            return Format("2:fs", bytes, null);
        }

        /// <summary>
        /// Formats a byte count; the format is "decimals:fs", e.g. "2:fs" gives "1,50 MB" in German.
        /// </summary>
        public static string Format(string format, object value, IFormatProvider provider)
        {
            int decimals = 2;
            if (!string.IsNullOrEmpty(format) && format.Contains(":"))
                int.TryParse(format.Substring(0, format.IndexOf(':')), out decimals);
            double size = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return size.ToString("N" + decimals, provider ?? CultureInfo.CurrentCulture) + " " + units[unit];
        }
    }
}
