/*
 * String helpers for the CSV files the cockpit writes.
 */
namespace Infrastructure.Services
{
    public static class ExtensionMethods
    {
        /// <summary>Encloses the value in double quotes as a CSV field, doubling any quote inside it.</summary>
        public static string Quote(this string value) => "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";
    }
}
