using System;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using CSI.Core;

namespace AM.Activities
{
    /// <summary>
    /// The manifest's BackupRestore value chooses the mode. Backup copies the legacy repository
    /// into BackupDir on the media path, and Restore copies it into the new install folder.
    /// </summary>
    public class BackupRestoreActivity : ActivityInstance 
    {
        public override IActivityResult Run(IActivityExecutionContext context)
        {            
            IActivityResult iResult = ActivityResult.Success;

            try
            {
                string backupDir = Path.Combine(PropertyBag.Instance.Properties["CSI.MediaPath"], @"BackupDir");
                string repositoryPath = Path.Combine(backupDir, @"Repository");

                // Throws if the manifest lacks BackupRestore, and the catch then fails the step. A
                // value that is neither Backup nor Restore does nothing.
                if (Manifest.Properties["BackupRestore"].CompareTo("Backup") == 0)
                {
                    string LagacyRepositoryPath = Path.Combine(PropertyBag.Instance.Properties["CSI.Lagecy.Server.InstallDir"],@"Repository");
                    Log.Verbose("backing up repository directory from {0} to {1}", LagacyRepositoryPath, repositoryPath);                    

                    if (Directory.Exists(LagacyRepositoryPath))
                    {
                        // No overwrite flag here, so a file already in the backup folder makes the
                        // copy throw.
                        FileSystem.CopyDirectory(LagacyRepositoryPath,repositoryPath);
                    }

                    //*** Also copy the default repository directory if this is not the upgrade, coz we are going to do chopping there also***//
                    string repositoryBackupPathDefault = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                           @"Alvovio\Response Assessment module Server\Repository");

                    // Also backs up the default location when the install folder differs. The
                    // comparison is ordinal and case-sensitive, so a path differing only in case
                    // is copied twice. Files already backed up from the install folder are kept;
                    // only default files missing from the backup are added.
                    if (String.Compare(LagacyRepositoryPath, repositoryBackupPathDefault) != 0)
                    {      // Copy also from the Default Repository path i.e  c:\Program Files\Alvovio\Response Assessment module Server\Repository
                        Log.Verbose("backing up default repository directory from {0} to {1}", repositoryBackupPathDefault, repositoryPath);                    
                        if (Directory.Exists(repositoryBackupPathDefault))
                        {
                            CopyMissingFiles(repositoryBackupPathDefault, repositoryPath);
                        }
                    }                    
                }

                if (Manifest.Properties["BackupRestore"].CompareTo("Restore") == 0)
                {
                    string newRepositoryPath = Path.Combine(PropertyBag.Instance.Properties["CSI.Server.InstallDir"],@"Repository");
                    Log.Verbose("Restoring repository directory from {0} to {1}", repositoryPath, newRepositoryPath);                                        

                    if (Directory.Exists(repositoryPath))
                    {
                        // Overwrites files that already exist in the new repository.
                        FileSystem.CopyDirectory(repositoryPath, newRepositoryPath,true);
                    }
                }                
            }
            catch (Exception e)
            {
                Log.Error("Error in Backup-Restore Activity");
                Log.Error(e);                
                iResult = ActivityResult.Failure;
            }

            return iResult;
        }

        private static void CopyMissingFiles(string sourceDir, string targetDir)
        {
            Directory.CreateDirectory(targetDir);
            foreach (string dir in Directory.GetDirectories(sourceDir, "*", System.IO.SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.Combine(targetDir, dir.Substring(sourceDir.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)));
            }
            foreach (string file in Directory.GetFiles(sourceDir, "*", System.IO.SearchOption.AllDirectories))
            {
                string target = Path.Combine(targetDir, file.Substring(sourceDir.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                if (!File.Exists(target))
                {
                    File.Copy(file, target);
                }
            }
        }
    }
}
