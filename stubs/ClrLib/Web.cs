// Stand-in for the maker's ClrLib library (not served anywhere): only what the Mail plug-in calls.
using System.Linq;

namespace ClrLib
{
    /// <summary>
    /// Web helpers.
    /// </summary>
    public static class Web
    {
        /// <summary>
        /// One @, a non-empty local part, a dotted domain with no empty label, and no white space.
        /// </summary>
        public static bool IsEmailAddressValid(string address)
        {
            string[] parts = (address ?? "").Split('@');
            string[] labels = parts.Last().Split('.');
            return parts.Length == 2 && parts[0].Length > 0 && labels.Length > 1 && !labels.Contains("")
                && !address.Any(char.IsWhiteSpace);
        }
    }
}
