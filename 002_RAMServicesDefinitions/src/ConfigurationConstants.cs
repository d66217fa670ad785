/*
 * Defines the configuration key name used for the admin base URL setting.
 */
namespace RAMServices.Definitions
{
    public class ConfigurationConstants
    {
        public const string ADMIN_BASE_URL_KEY = "AdminBaseUrl";
    }
}
