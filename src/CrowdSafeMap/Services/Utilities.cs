/*
 * Converts text to and from Base64 through UTF-8 bytes, so "hi" encodes to "aGk=" and decodes
 * back. DecodeBase64 throws FormatException when the input is not valid Base64.
 */
using System.Text;

namespace CrowdSafeMap.Services
{
    public static class Utilities
    {
        public static string DecodeBase64(string input)
        {
            byte[] bytes = Convert.FromBase64String(input);
            return Encoding.UTF8.GetString(bytes);
        }

        public static string EncodeBase64(string input)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(input);
            return Convert.ToBase64String(bytes);
        }
    }
}
