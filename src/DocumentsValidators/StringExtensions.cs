using System.Text.RegularExpressions;

namespace WELSAREX.Web.SelfHosted.DocumentsValidators
{
    public static class StringExtensions
    {
        /// <summary>
        /// True when every character is from the Cyrillic block, e.g. "АБ"; empty gives false.
        /// </summary>
        public static bool IsCyrillic(this string value)
        {
            return Regex.IsMatch(value, @"^\p{IsCyrillic}+$");
        }
    }
}
