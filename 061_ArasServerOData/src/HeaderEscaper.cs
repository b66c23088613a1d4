/*
 * Escapes header text one character at a time. Printable ASCII passes through, line breaks become
 * spaces and everything else becomes percent-encoded UTF-8 bytes.
 */
using System.Text;

namespace Aras.Server.OData
{
    /// <summary>
    /// Makes header names and values safe to send: line breaks become spaces and characters
    /// outside printable ASCII are percent-encoded as UTF-8.
    /// </summary>
    public static class HeaderEscaper
    {
        public static (string Name, string Value) EscapeHeaderValue(string name, string value) => (HeaderEncode(name), HeaderEncode(value));

        public static string HeaderEncode(string value)
        {
            // A null name or value passes through as null.
            if (value == null)
            {
                return null;
            }
            var result = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                // Each CR and each LF becomes one space, so "a\r\nb" gives "a  b" and the result
                // stays on one line.
                if (c == '\r' || c == '\n')
                {
                    result.Append(' ');
                }
                else if (c < 0x20 || c > 0x7E)
                {
                    // Each remaining character is encoded on its own. For example, 'é' gives
                    // %C3%A9 and a tab gives %09.
                    foreach (var b in Encoding.UTF8.GetBytes(c.ToString()))
                    {
                        result.Append('%').Append(b.ToString("X2", System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }
}
