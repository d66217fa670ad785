using System.Text;

namespace Alvovio.AM.Util
{
    /// <summary>
    /// LDAP search filter helpers shared by the installer checks, the business layer's AD look-ups
    /// and the integration services.
    /// </summary>
    public static class LdapFilterHelper
    {
        /// <summary>
        /// Escapes the characters that have a special meaning in an LDAP search filter
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string EscapeLdapFilterValue(string value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char ch in value)
            {
                // Each character is mapped on its own, so the backslash escape is never applied
                // twice. The order of the cases does not matter.
                switch (ch)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }
    }
}
