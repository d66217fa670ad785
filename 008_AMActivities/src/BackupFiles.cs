/*
 * Copies files into backup folders as one installer activity step. Run collects the valid XML
 * property values registered under this activity's property name. Each value becomes a
 * BackupFileXML through InitializeBackupFileXML, and the named file is copied into its folder,
 * overwriting any earlier copy. A failure on one item is logged and only flagged, so the loop
 * keeps going. Either that flag or an outer exception turns the result into Failure at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSI.Core;
using CSI.Core.Activities;
using System.IO;
using Win32.Msi;
using System.Xml.Serialization;

namespace AM.Activities
{
    public class BackupFiles : ActivityInstance
    {
        protected override string GetDefaultXmlPropertyName()
        {
            return "CSI.CSM.BackupFiles";
        }
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult activityResult = ActivityResult.Success;
            bool hasErrors = false;
            try
            {
                using (new ScopeLogger("Backup files"))
                {
                    // Each returned value is expected to hold one serialized BackupFile element.
                    List<IPropertyValue> fileXmls = context.Properties.ValidXmlPropertyValues(this.GetXmlPropertyName());
                    // Having nothing to back up is not an error. The step is marked Completed and
                    // Success is returned at once, skipping the failure checks below.
                    if (fileXmls == null || fileXmls.Count == 0)
                    {
                        Log.Message("There is no XmlProprety for BackupFiles activity.");
                        Status.Progress.StepIt();
                        Status.StatusText = "Complete";
                        Status.Status = CSI.Core.Status.Completed;
                        return ActivityResult.Success;
                    }

                    Log.Verbose("There are {0} BackupFiles xml properties", fileXmls.Count);

                    hasErrors = false;

                    foreach (IPropertyValue property in fileXmls)
                    {

                        // A null result means the value could not be deserialized. The reason is
                        // already logged, so the else branch only sets the error flag.
                        BackupFileXML fileXML = InitializeBackupFileXML(property.Value);

                        if (null != fileXML)
                        {
                            // A missing source file is logged and skipped without setting
                            // hasErrors, so absent files alone never fail the activity.
                            if (File.Exists(fileXML.FilePath))
                            {
                                try
                                {
                                    // The folder is created first because File.Copy does not
                                    // create missing destination directories.
                                    if (!System.IO.Directory.Exists(fileXML.BackupFolder))
                                        System.IO.Directory.CreateDirectory(fileXML.BackupFolder);
                                    // The backup keeps the source's file name. For example,
                                    // C:\App\web.config with folder D:\Bak becomes
                                    // D:\Bak\web.config. Two items with the same file name and
                                    // folder therefore overwrite each other.
                                    string backupFile = System.IO.Path.Combine(fileXML.BackupFolder, Path.GetFileName(fileXML.FilePath));

                                    // The overwrite flag lets a rerun replace an older backup
                                    // instead of throwing IOException.
                                    File.Copy(fileXML.FilePath, backupFile, true);

                                    Log.Verbose("Backing From:{0} To:{1}", fileXML.FilePath, backupFile);
                                }
                                catch (Exception ex)
                                {
                                    // An I/O failure for this item is logged and flagged, and the
                                    // loop moves on to the next item.
                                    string message = ex.Message;
                                    Log.Message(message);
                                    Log.Error(ex);
                                    hasErrors = true;
                                }
                            }
                            else
                            {
                                string message = string.Format("File for back up doesn't exist. File: {0}", fileXML.FilePath);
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
                // Reached for failures outside the per-item try, such as reading the properties.
                // Any items not yet processed are skipped.
                Log.Error("Error in backup file");
                Log.Error(ex);
                activityResult = ActivityResult.Failure;
            }

            // Checked after the try/catch, so a flagged item failure yields Failure even though
            // the loop finished.
            if (hasErrors)
            {
                Log.Error("Error in backup file");
                activityResult = ActivityResult.Failure;
            }

            return activityResult;


        }

        /// <summary>
        /// Deserializes one property value. It returns null instead of throwing when the XML is
        /// malformed or its root is not BackupFile, so one bad item cannot abort the whole loop.
        /// </summary>
        private BackupFileXML InitializeBackupFileXML(string strXML)
        {
            BackupFileXML fileXML = null;
            try
            {
                XmlSerializer xmlSer = new XmlSerializer(typeof(BackupFileXML));
                using (System.IO.StringReader strReader = new System.IO.StringReader(strXML))
                {
                    fileXML = (BackupFileXML)xmlSer.Deserialize(strReader);
                }
            }
            catch (Exception ex)
            {
                Log.Message("BackupFile: Failed to deserialize the XmlProperty");
                Log.Error(ex);
                fileXML = null;
            }
            return fileXML;
        }

    }
}
