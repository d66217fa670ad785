/*
 * During uninstall, deletes this product's help content folder from the help engine's content
 * directory, which is read from HKLM\SOFTWARE\Alvovio\Symhelp.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.XPath;

using System.DirectoryServices;
using Microsoft.Win32;

using CSI.Core;
using CSI.Core.Activities;

using AM.Utilities;
namespace AM.Activities
{
    public class UninstallOperations : ActivityInstance 
    {
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult iResult = ActivityResult.Success;

            try
            {
                Log.Verbose("uninstall openrations. Symhelp AM deletion.");
                using (RegistryKey remoteKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Alvovio\Symhelp"))
                {
                    Log.Verbose("uninstall openrations. Inside Regkey reading...");
                    if (null != remoteKey)
                    {
                        Log.Verbose("uninstall openrations. key is not null..");
                        // A missing key or ContentDirectory value skips deletion and still returns
                        // Success.
                        if (remoteKey.GetValue("ContentDirectory") != null)
                        {
                            string remoteContentDir;
                            remoteContentDir = (string)remoteKey.GetValue("ContentDirectory");
                            //** delete the CCS_AM folder **// 
                            string symHelpContentDirPath = Path.Combine(remoteContentDir, "EN_US", "CCS_AM_SYMHELP");
                            // D:\Help\Content becomes D:\Help\Content\EN_US\CCS_AM_SYMHELP; the
                            // path comes from the registry here, not from
                            // AM.SymHelp.ContentDir.CCS.
                            Log.Verbose("Alvovio Help Content Folder:" + symHelpContentDirPath);

                            // Delete operation
                            
                            DirectoryInfo dir = new DirectoryInfo(symHelpContentDirPath);
                            DeleteFolder.RecursiveForceDeleteFolder(dir);
                        }
                    }
                }                
            }
            catch (Exception e)
            {
                Log.Error(e);
                // Any failure, including one from the forced deletion, is logged and returns
                // Failure.
                iResult = ActivityResult.Failure;
            }
            return iResult;
        }

    }
}
