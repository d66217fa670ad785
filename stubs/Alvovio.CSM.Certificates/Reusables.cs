// Stand-in for the maker's reusable helpers (Alvovio.CSM.Reusables): argument checks and a hex
// converter, only the members CertificateUtility calls.
using System;

namespace Alvovio.CSM.Reusables.Validation
{
    public static class ArgumentValidator
    {
        public static void NotNull(string name, object value)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

        public static void NotNullOrEmpty(string name, string value)
        {
            NotNull(name, value);
            if (value.Length == 0)
                throw new ArgumentException("The value must not be empty.", name);
        }
    }
}

namespace Alvovio.CSM.Reusables.Converters
{
    public static class Converter
    {
        /// <summary>Upper-case hex without separators, as certificate thumbprints are written.</summary>
        public static string ToHexString(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }
}
