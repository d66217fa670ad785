/*
 * Reads a named value from a fixed key under HKEY_CURRENT_USER, so results depend on the running
 * account.
 */
using Microsoft.Win32;

namespace RAM.IntegrationServices.Common
{
    public class RegistryReader
    {
        public static string GetKeyValue(string key)
        {
            string keyPath = @"SOFTWARE\Alvovio\ResponseAssessmentModule";
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(keyPath);
            return rk.GetValue(key).ToString();
        }
    }
}
