/*
 * Copies documentation files into a target folder on install and removes that folder on uninstall.
 * Run expands the Documentation manifest property, which holds '|'-separated file patterns and a
 * destination folder joined by ';'. When CSI.InstallMode is Uninstall, it deletes the destination
 * tree through DeleteRecursiveFolder. Otherwise it creates the destination and copies each
 * pattern's top-level matches into it, overwriting files of the same name. Any exception turns the
 * result into Failure.
 */
using System;
using System.Linq;
using CSI.Core;
using CSI.Core.Activities;
using System.IO;
using System.Xml.Serialization;

namespace AM.Activities
{
    public class CopyDocumentation : ActivityInstance
    {
        #region Public Methods

        /// <summary>
        /// Copy Documentation content from source documenation directory to staging directory
        /// </summary>
        /// <param name="context">Activity execution context.</param>
        /// <returns>Returns the activity result.</returns>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            using (ScopeLogger logger = new ScopeLogger("CopyDocumentation"))
            {

                IActivityResult result = ActivityResult.Success;
                try
                {
                    string installMode = string.Empty;
                    // If CSI.InstallMode is absent, installMode becomes null. Null never compares
                    // equal to Uninstall, so the copy branch runs.
                    PropertyBag.Instance.Properties.TryGetValue("CSI.InstallMode", out installMode);
                    string documentationProp = Manifest.Properties["Documentation"];
                    documentationProp = PropertyValueBase.ExpandPropertyReferences(documentationProp);
                    Log.Verbose("documentationProp [CSI.CopyDocumentation] value : {0}", documentationProp);

                    // The expected format is patterns;destination. For example,
                    // C:\Src\*.pdf|C:\Src\*.chm;C:\Docs gives the patterns C:\Src\*.pdf and
                    // C:\Src\*.chm and the destination C:\Docs. Fewer than two parts throws.
                    string[] propertyValueArray = documentationProp.Split(';');
                    if (propertyValueArray.Length < 2)
                    {
                        throw new Exception("Incorrect Parameters in "+propertyValueArray + "Count: "+ propertyValueArray.Length);
                    }
                    string destinationDir = PropertyValueBase.ExpandPropertyReferences(propertyValueArray[1]);
                    

                    string[] filterTypes = propertyValueArray[0].Split('|');
                    if (filterTypes.Length < 1)
                    {
                        throw new Exception("Incorrect filetypes in " + filterTypes + "Count: " + filterTypes.Length);
                    }


                    Log.Verbose("CSI.InstallMode: " + installMode);


                    // The match ignores case, so uninstall or UNINSTALL also select removal.
                    if (string.Compare(installMode, "Uninstall", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        Log.Verbose("Uninstall");
                        if (Directory.Exists(destinationDir))
                        {
                            DirectoryInfo folderToDelete = new DirectoryInfo(destinationDir);
                            this.DeleteRecursiveFolder(folderToDelete);
                        }
                    }
                    else
                    {
                        Log.Verbose(installMode);
                        if (!Directory.Exists(destinationDir))
                            Directory.CreateDirectory(destinationDir);

                        foreach (string filterExpr in filterTypes)
                        {
                            string expandedFilePath = PropertyValueBase.ExpandPropertyReferences(filterExpr);

                            // Each expanded pattern is split into its folder and file mask:
                            // C:\Src\*.pdf searches C:\Src for *.pdf without descending into
                            // subfolders.
                            string sourceDir = Directory.GetParent(expandedFilePath).ToString();
                            string filterType = Path.GetFileName(expandedFilePath);
                            string destinationFilePath = string.Empty;
                            string[] files = Directory.GetFiles(sourceDir, filterType, SearchOption.TopDirectoryOnly);
                            if (files.Length > 0)
                            {
                                foreach (string tempSourceFile in files)
                                {
                                    string file = Path.GetFileName(tempSourceFile);
                                    destinationFilePath = Path.Combine(destinationDir, file);

                                    if (File.Exists(destinationFilePath))
                                    {
                                        // A read-only destination file is reset to Normal first,
                                        // because File.Copy with overwrite cannot replace a
                                        // read-only file.
                                        if ((File.GetAttributes(destinationFilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                            File.SetAttributes(destinationFilePath, FileAttributes.Normal);
                                    }
                                    Log.Verbose("FileCopy: Source: {0} Destination: {1}", tempSourceFile, destinationFilePath);
                                    // Overwrite is on, so a reinstall replaces files of the same
                                    // name. Files already in the destination with no matching
                                    // source are left in place.
                                    File.Copy(tempSourceFile, destinationFilePath, true);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error in CopyDocumentation Activity");
                    Log.Error(ex);
                    result = ActivityResult.Failure;
                }
                return result;
            }
        }


        /// <summary>
        /// Deletes subfolders depth-first, then the folder's own files. It clears the read-only
        /// attribute on each file and on the folder so that Delete does not refuse them.
        /// </summary>
        private void DeleteRecursiveFolder(DirectoryInfo folderToDelete)
        {
            foreach (DirectoryInfo nextFolder in folderToDelete.GetDirectories())
            {
                DeleteRecursiveFolder(nextFolder);
            }

            foreach (FileInfo f in folderToDelete.GetFiles())
            {
                f.Attributes = f.Attributes & ~FileAttributes.ReadOnly;
                f.Delete();
            }

            folderToDelete.Attributes = folderToDelete.Attributes & ~FileAttributes.ReadOnly;
            folderToDelete.Delete(true);
        }
        #endregion
    }
}
