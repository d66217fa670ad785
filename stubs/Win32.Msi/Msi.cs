// Stand-in for the maker's Windows Installer wrapper (Win32.Msi over msi.dll). Windows Installer
// is a host this machine lacks: this plain stand-in answers as a machine where no product is
// installed and where no package can be opened.
using System;
using System.Text;

namespace Win32.Msi
{
    public static class Query
    {
        /// <summary>ERROR_INSTALL_PACKAGE_OPEN_FAILED: there is no Windows Installer to read the package.</summary>
        public static uint MsiOpenDatabaseW(string databasePath, int persist, ref IntPtr database)
        {
            return 1619;
        }

        public static uint MsiDatabaseOpenViewW(IntPtr database, string query, ref IntPtr view)
        {
            return 6;
        }

        public static IntPtr MsiCreateRecord(uint fields)
        {
            return IntPtr.Zero;
        }

        public static uint MsiViewExecute(IntPtr view, IntPtr record)
        {
            return 6;
        }

        public static uint MsiViewFetch(IntPtr view, ref IntPtr record)
        {
            return 259;
        }

        public static uint MsiRecordGetStringW(IntPtr record, uint field, StringBuilder value, ref uint size)
        {
            return 6;
        }
    }

    public static class Core
    {
        public static uint MsiCloseHandle(IntPtr handle)
        {
            return 0;
        }

        /// <summary>ERROR_NO_MORE_ITEMS: no product of that upgrade code is installed.</summary>
        public static uint MsiEnumRelatedProductsW(string upgradeCode, uint reserved, uint index, StringBuilder productCode)
        {
            return 259;
        }
    }
}

namespace Win32.Msi.Utils
{
    public static class QueryUtil
    {
        public static string GetProductInfoString(string productCode, string property)
        {
            return null;
        }
    }
}
