/*
 * Moves saved files back into their folders as an installer activity step, mirroring BackupFiles.
 * Run reads each valid RestoreFiles XML property value and deserializes it to a RestoreFileXML. It
 * then clears a read-only flag on any existing target, copies the saved file over it and deletes
 * the saved copy. A failure on one item is logged and flagged while the loop continues. The result
 * becomes Failure if any item failed or an exception escaped.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using CSI.Core;
using CSI.Core.Activities;

namespace AM.Activities
{
    public class RestoreFiles : ActivityInstance
    {
        protected override string GetDefaultXmlPropertyName()
        {
            return "CSI.CSM.RestoreFiles";
        }
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult activityResult = ActivityResult.Success;
            bool hasErrors = false;
            try
            {
                using (new ScopeLogger("Restore files"))
                {

                    var fileXmls = context.Properties.ValidXmlPropertyValues(GetXmlPropertyName());
                    // With no properties the step is marked Completed and Success is returned
                    // directly, bypassing the failure checks.
                    if (fileXmls == null || fileXmls.Count == 0)
                    {
                        Log.Message("There is no XmlProprety for RestoreFiles activity.");
                        Status.Progress.StepIt();
                        Status.StatusText = "Complete";
                        Status.Status = CSI.Core.Status.Completed;
                        return ActivityResult.Success;
                    }


                    Log.Verbose("There are {0} RestoreFiles xml properties", fileXmls.Count);

                    hasErrors = false;

                    foreach (var property in fileXmls)
                    {

                        // Null here means the value was not valid RestoreFile XML. That counts as
                        // a failed item.
                        var fileXML = InitializeRestoreFileXML(property.Value);

                        if (null != fileXML)
                        {
                            // A missing saved file only logs a message; it does not set hasErrors.
                            if (File.Exists(fileXML.FilePath))
                            {
                                try
                                {

                                    // The target reuses the saved file's name. For example,
                                    // D:\Bak\web.config with folder C:\App gives
                                    // C:\App\web.config.
                                    string restoreFilePath = System.IO.Path.Combine(fileXML.RestoreFolder, Path.GetFileName(fileXML.FilePath));
                                    if (File.Exists(restoreFilePath))
                                    {
                                        // File.Copy with overwrite throws
                                        // UnauthorizedAccessException on a read-only target, so
                                        // the flag is cleared first. Setting Normal also drops
                                        // every other attribute of that file.
                                        if ((File.GetAttributes(restoreFilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                        {
                                            File.SetAttributes(restoreFilePath, FileAttributes.Normal);
                                            Log.Verbose("setting attribute to normal");
                                        }
                                    }
                                    // Created before the copy because File.Copy needs the
                                    // destination directory to exist. When the folder was missing,
                                    // the read-only check above found no file and did nothing.
                                    if (!System.IO.Directory.Exists(fileXML.RestoreFolder))
                                        System.IO.Directory.CreateDirectory(fileXML.RestoreFolder);
                                    // The saved copy is deleted only after the copy succeeds, so a
                                    // failed copy leaves it in place. If the delete itself throws,
                                    // the target is already restored but the item still counts as
                                    // failed.
                                    File.Copy(fileXML.FilePath, restoreFilePath, true);
                                    File.Delete(fileXML.FilePath);                                    
                                    Log.Verbose("Restored From:{0} To:{1}", fileXML.FilePath, restoreFilePath);
                                }
                                catch (Exception ex)
                                {
                                    // Per-item failures are logged and flagged so the remaining
                                    // items still run.
                                    string message = ex.Message;
                                    Log.Message(message);
                                    Log.Error(ex);
                                    hasErrors = true;
                                }
                            }
                            else
                            {
                                string message = string.Format("File for restore doesn't exist. File: {0}", fileXML.FilePath);
                                Log.Message(message);
                            }
                        }
                        else
                        {
                            hasErrors = true;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-item handling. These stop any remaining items.
                Log.Error("Error in Restore file");
                Log.Error(ex);
                activityResult = ActivityResult.Failure;
            }

            // Evaluated after the outer catch, so a flagged item turns an otherwise completed loop
            // into Failure.
            if (hasErrors)
            {
                Log.Error("Error in Restore file");
                activityResult = ActivityResult.Failure;
            }

            return activityResult;


        }

        /// <summary>
        /// Returns null instead of throwing when the value is not valid RestoreFile XML; the
        /// failure is logged here.
        /// </summary>
        private RestoreFileXML InitializeRestoreFileXML(string strXML)
        {
            RestoreFileXML fileXML = null;
            try
            {
                XmlSerializer xmlSer = new XmlSerializer(typeof(RestoreFileXML));
                using (StringReader strReader = new StringReader(strXML))
                {
                    fileXML = (RestoreFileXML)xmlSer.Deserialize(strReader);
                }
            }
            catch (Exception ex)
            {
                Log.Message("RestoreFile: Failed to deserialize the XmlProperty");
                Log.Error(ex);
                fileXML = null;
            }
            return fileXML;
        }
    }
}
