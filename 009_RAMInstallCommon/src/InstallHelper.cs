/*
 * Cleanup helpers that drop a SQL Server database named in a packed "source;database" string and
 * remove folder trees. DeleteRAMDB connects to the master catalog through SQLHelper with one
 * retry, runs the drop, and reports any failure in a message box. The folder routines walk a tree
 * depth-first, handling children before parents. They remove folders through the WMI-based
 * ForecRemoveFolder, except the upward parent walk, which uses Directory.Delete. The string
 * overloads catch exceptions thrown by the DirectoryInfo overloads, so their callers get a bool or
 * nothing instead of an exception.
 */
using System;
using System.Text;
using RAMInstallCommon;
using System.IO;
using System.Management;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;



namespace RAMInstallCommon
{
    static class InstallHelper
    {
        /// <summary>
        /// Caption of the error message box shown by DeleteRAMDB.
        /// </summary>
        private const string strMsgTitle = "Alvovio RAM";

        /// <summary>
        /// Expects connstring as "&lt;data source&gt;;&lt;database name&gt;", e.g. "srv;RamDb", and
        /// drops that database while connected to the source's master catalog with Windows
        /// authentication. It returns false with no message when the string does not split into
        /// exactly two parts, such as empty input or a trailing ';' that yields three parts. It
        /// also returns false, after showing a message box, when connecting or dropping throws.
        /// </summary>
        public static bool DeleteRAMDB(string connstring)
        {
            string szConnString = connstring;

            string[] parts = szConnString.Split(';');

            if (parts.Length != 2)
                return false;

            string szDatasource;
            szDatasource = parts[0];
            string ramDBName = parts[1];
            string ConStr_RAMDB = 
                String.Format("Data Source={0};Initial Catalog=master;Integrated Security=True;", szDatasource);

            Console.WriteLine("coonection string=" + ConStr_RAMDB);

            ResourceManager rm = new ResourceManager("RAMInstallCommon.Resources",
                Assembly.GetExecutingAssembly());

            string strMsg = string.Empty;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConStr_RAMDB))
                {
                    // One retry with 10 seconds of total wait gives at most two open attempts, the
                    // second after roughly 9.5 to 10.5 seconds.
                    SQLHelper.OpenSQLConnection(conn, 1, 10);

                    // Execute the query
                    using (SqlCommand aCommand = new SqlCommand("DECLARE @sql nvarchar(max) = N'DROP DATABASE ' + QUOTENAME(@name); EXEC sp_executesql @sql", conn))
                    {
                        aCommand.CommandType = CommandType.Text;
                        // DROP DATABASE cannot take a variable as its name. The name is passed as
                        // a parameter, bracketed by QUOTENAME and spliced into dynamic SQL run by
                        // sp_executesql.
                        aCommand.Parameters.AddWithValue("@name", ramDBName);
                        SQLHelper.ExecuteNonQuery(aCommand);
                    }

                    SQLHelper.CloseSQLConnection(conn);
                }
            }
            catch (Exception ex)
            {
                // The localized format string is filled with the data source and the exception
                // message.
                strMsg = string.Format(rm.GetString("ErrorDeleteRAMDB"),
                                                    szDatasource,
                                                    ex.Message);
                MessageBox.Show(strMsg, InstallHelper.strMsgTitle,
                                        MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Delete sub-folders and files in the folder.
        /// </summary>
        public static bool RecursiveForceDeleteFolder(string szFolderName)
        {
            // Delete a Directory 
            try
            {
                // Any failure ends the walk and yields false, including a missing folder or a
                // failed WMI delete anywhere in the tree. Folders already removed stay removed.
                DirectoryInfo di = new DirectoryInfo(szFolderName);

                RecursiveForceDeleteFolder(di);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Post-order walk: every sub-folder is removed before its parent, so each delete targets a
        /// folder whose sub-folders are already gone. Exceptions propagate to the caller.
        /// </summary>
        public static void RecursiveForceDeleteFolder(DirectoryInfo dinfo)
        {
            // Loop around all sub-directories
            DirectoryInfo[] di2 = dinfo.GetDirectories();

            if (di2.Length > 0)
            {
                // Recurse to delete each one
                foreach (DirectoryInfo d in di2)
                {
                    RecursiveForceDeleteFolder(d);
                }
            }
            ForecRemoveFolder(dinfo.FullName);

        }

        /// <summary>
        /// Delete the sub-folders that hold no files, and the folder itself if it holds no files
        /// and all of its sub-folders could be deleted.
        /// </summary>
        public static void RecursiveTryDeleteFolderIfEmpty(string szFolderName)
        {
            // Delete a Directory 
            try
            {
                DirectoryInfo di = new DirectoryInfo(szFolderName);

                RecursiveTryDeleteFolderIfEmpty(di);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true when the folder held no files and every visited child returned true. In
        /// that case the folder itself is removed.
        /// </summary>
        public static bool RecursiveTryDeleteFolderIfEmpty(DirectoryInfo rootDirectory)
        {
            bool folderEmptied = true;
            DirectoryInfo[] childDirs = rootDirectory.GetDirectories();
            FileInfo[] filesInRoot = rootDirectory.GetFiles();
            if (filesInRoot.Length == 0)
            {
                if (childDirs.Length == 0)
                {
                    // If there are no files or child dirs, then this can be emptied.
                    folderEmptied = true;
                }
                else
                {
                    // Because && short-circuits, once one child returns false the remaining
                    // children are not visited. Take a file-free root with child A (empty) listed
                    // before child B (holding a file): A is removed, while B and the root stay.
                    // With B listed first, A is left untouched.
                    foreach (DirectoryInfo directory in childDirs)
                    {
                        // If all child dirs can be emptied, then this can be emptied too.
                        folderEmptied = folderEmptied && RecursiveTryDeleteFolderIfEmpty(directory);
                    }
                }
            }
            else
            {
                // There are files, but can still continue to empty the sub-folders.
                folderEmptied = false;
                // A folder with files is never removed, but each of its children still gets its
                // own attempt.
                foreach (DirectoryInfo directory in childDirs)
                {
                    RecursiveTryDeleteFolderIfEmpty(directory);
                }
            }

            if (folderEmptied)
            {
                ForecRemoveFolder(rootDirectory.FullName);
            }

            return folderEmptied;
        }

        /// <summary>
        /// Walks upward from folder, removing each ancestor that has no entries at all, and stops
        /// at the first non-empty ancestor or the first failed delete. The folder itself is not
        /// examined. For example, with "C:\a\b\" after b is gone, "C:\a" is removed if empty, then
        /// its parent is checked.
        /// </summary>
        public static void RecursiveRemoveParentFolderIfEmpty(string folder)
        {
            // Trailing separators are trimmed so LastIndexOf finds the separator before the last
            // name rather than the one at the end.
            folder = folder.TrimEnd(Path.DirectorySeparatorChar);
            if (folder.Contains(Path.DirectorySeparatorChar.ToString()))
            {
                string subFolder = folder.Substring(0, folder.LastIndexOf(Path.DirectorySeparatorChar));
                // This call is outside the try, so a missing or unreadable parent throws to the
                // caller.
                String[] entries = Directory.GetFileSystemEntries(subFolder);
                if (entries.Length == 0)
                {
                    try
                    {
                        Directory.Delete(subFolder);
                        RecursiveRemoveParentFolderIfEmpty(subFolder);
                    }
                    // File files or directories might be locked by other process.
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Removes a folder by invoking the Delete method of its Win32_Directory WMI instance.
        /// </summary>
        private static void ForecRemoveFolder(string szFolderName)
        {
            // The folder name is placed inside single quotes in the WMI object path, with backslashes doubled.
            string path = string.Format("win32_Directory.Name='{0}'", szFolderName.Replace("\\", "\\\\"));

            using (ManagementObject dir = new ManagementObject(path))
            {
                // Get loads the instance for the built path before its method is invoked.
                dir.Get();
                ManagementBaseObject outParams = dir.InvokeMethod("Delete", null, null);
                Convert.ToInt32(outParams.Properties["ReturnValue"].Value);
            }
        }
    }
}
