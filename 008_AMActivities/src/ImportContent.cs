/*
 * Imports questionnaire content files into a database through the business layer. Run gathers this
 * activity's XML properties from the execution context and deserializes each into an
 * ImportContentXML that names a file and a connection string. Each existing file goes to
 * ImportContentFromXmlq, which sets the SQL connection and hands the opened file to OCIL's import
 * with fixed creator and publish flags. A failure for one entry is appended to errorMessage and
 * does not stop the others. After the loop, any such failure turns the result into Failure with
 * the collected text as FailureMessage. Assembly resolve and load handlers are attached only while
 * the imports run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

using CSI.Core;
using CSI.Core.Activities;

using AM.Utilities;

using Alvovio.AM.Business;
using System.Xml.Serialization;

namespace AM.Activities
{
    /// <summary>
    /// This class is used for importing the xmlq content to ocil format in database
    /// </summary>
    public class ImportContent : ActivityInstance
    {
        #region Public Methods

        /// <summary>
        /// Get default XML property name
        /// </summary>
        /// <returns>default xml property name.</returns>
        protected override string GetDefaultXmlPropertyName()
        {
            // The property name under which import entries are looked up by default.
            return "CSI.AM.ImportContent";
        }

        /// <summary>
        /// Start importing the content 
        /// </summary>
        /// <param name="context">Activity execution context.</param>
        /// <returns>Returns the activity result.</returns>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult result = ActivityResult.Success;

            bool returnFalse = false;

            try
            {
                using (ScopeLogger logger = new ScopeLogger("Executing Import Content"))
                {
                    // Progress is one step of 10 ticks over a total of 10, so a single StepIt
                    // marks it full.
                    Status.Progress.TotalTicks = 10;
                    Status.Progress.Step = 10;

                    List<IPropertyValue> properties = context.Properties.ValidXmlPropertyValues(this.GetXmlPropertyName());

                    // With no entries, the progress bar is filled and the activity returns Success
                    // immediately. The finally block still runs, and removing handlers that were
                    // never added has no effect.
                    if (properties == null || properties.Count == 0)
                    {
                        Log.Message("There is no XmlProprety for Import Content activity.");
                        Status.Progress.StepIt();
                        Status.StatusText = Resources.COMPLETE;
                        Status.Status = CSI.Core.Status.Success;// So that the childs are ignored
                        return ActivityResult.Success;
                    }

                    Log.Verbose("There are {0} Import Content xml properties", properties.Count);
                    Status.StatusText = Resources.AMImportContentStatusPrepare;

                    // The Util handlers are hooked before any import so the business layer's
                    // assemblies can be resolved. The finally block removes them on every exit
                    // path.
                    AppDomain.CurrentDomain.AssemblyResolve += Util.CurrentDomain_AssemblyResolve;
                    AppDomain.CurrentDomain.AssemblyLoad += Util.CurrentDomain_AssemblyLoad;

                    returnFalse = false;

                    int importedContentCount = 0;
                    // Entries are processed in order and every one is attempted.
                    // importedContentCount counts only successful imports: three entries with the
                    // second failing end at 2 and a Failure result.
                    foreach (IPropertyValue property in properties)
                    {
                        ImportContentXML objImportContentXML = InitializeImportContentXML(property.Value);
                        if (null != objImportContentXML)
                        {
                            // A missing file is logged, added to the failure message and sets
                            // returnFalse, so the activity ends as Failure.
                            if (File.Exists(objImportContentXML.XmlFile))
                            {
                                try
                                {
                                    // This status is set on each attempt until the first import
                                    // succeeds.
                                    if (0 == importedContentCount)
                                    {
                                        Status.StatusText = Resources.AMContentImportStatusStarting;
                                    }

                                    Log.Verbose("Connect string used : {0}", "<hidden>");
                                    // Start timer
                                    Stopwatch timer = new Stopwatch();
                                    timer.Start();
                                    ImportContentFromXmlq(objImportContentXML.XmlFile, objImportContentXML.ConnectionString);
                                    // Stop timer
                                    timer.Stop();

                                    importedContentCount++;

                                    Log.Verbose("Content imported: {0}. Time required: {1}", Path.GetFileName(objImportContentXML.XmlFile), timer.Elapsed.ToString());

                                    // Status reads as successes over total entries, such as 2 of
                                    // 3, because failed entries are not counted.
                                    Status.StatusText = string.Format(Resources.AMContentImportStatusInProgress, importedContentCount, properties.Count);
                                }
                                catch (Exception importException)
                                {
                                    string importFailedMessage = string.Format(Resources.IMPORT_FAILED_FOR_FILE, objImportContentXML.XmlFile) + importException.Message;
                                    this.errorMessage.Append(importFailedMessage);
                                    this.errorMessage.AppendLine();
                                    Log.Message(importFailedMessage);
                                    Log.Error(importException);

                                    // The failure is recorded and the loop continues with the next
                                    // entry instead of aborting the run.
                                    returnFalse = true;
                                }
                            }
                            else
                            {
                                string fileNotFoundMessage = string.Format("Import Content file doesn't exist. File: {0}", objImportContentXML.XmlFile);
                                this.errorMessage.Append(fileNotFoundMessage);
                                this.errorMessage.AppendLine();
                                this.FailureMessage = errorMessage.ToString();

                                Log.Message(fileNotFoundMessage);
                                returnFalse = true;
                            }
                        }
                        else
                        {
                            // A null result means deserialization failed.
                            // InitializeImportContentXML has already recorded the message, so only
                            // the flag is set here.
                            returnFalse = true;
                        }
                    }
                    Status.StatusText = string.Format(Resources.AMContentImportStatusComplete, importedContentCount);
                }
            }
            catch (Exception ex)
            {
                // Reached for errors outside the per-entry handling, such as reading the
                // properties. The text collected so far becomes the failure message.
                string importExceptionMessage = string.Format(Resources.ImportContent_Exception, ex.Message);
                this.errorMessage.Append(importExceptionMessage);
                this.FailureMessage = errorMessage.ToString();

                Log.Error("Error in importing content from xmlq");
                Log.Error(ex);

                result = ActivityResult.Failure;
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= Util.CurrentDomain_AssemblyResolve;
                AppDomain.CurrentDomain.AssemblyLoad -= Util.CurrentDomain_AssemblyLoad;
            }

            // Per-entry failures become a Failure result here, after the handlers are removed,
            // with all collected messages as FailureMessage.
            if (returnFalse)
            {
                Log.Error("Error in executing one of the Import Content");
                this.FailureMessage = errorMessage.ToString();
                result = ActivityResult.Failure;
            }

            return result;
        }

        /// <summary>
        /// Reads the xmlproperty string and deserilize it
        /// </summary>
        /// <param name="strXML">xmlproperty string value</param>
        /// <returns>deserialized importcontentxml class</returns>
        private ImportContentXML InitializeImportContentXML(String strXML)
        {
            // Returns null on any deserialization error, after adding a message that includes the
            // raw property text to errorMessage.
            ImportContentXML objImportContentXML = null;
            try
            {
                System.Xml.Serialization.XmlSerializer xmlserializer = new System.Xml.Serialization.XmlSerializer(typeof(ImportContentXML));

                using (StringReader importContentXMLReader = new StringReader(strXML))
                {
                    objImportContentXML = (ImportContentXML)xmlserializer.Deserialize(importContentXMLReader);
                }
            }
            catch (Exception deserX)
            {
                string deserializeException = string.Format(Resources.ImportContent_DeserializeException, strXML, deserX.Message);
                this.errorMessage.Append(deserializeException);
                this.errorMessage.AppendLine();
                Log.Message("InitializeImportContentXML: Failed to deserialize the XmlProperty");
                Log.Error(deserX);
                objImportContentXML = null;
            }
            return objImportContentXML;
        }

        /// <summary>
        /// Imports xmlq content into ocil format in DB 
        /// </summary>
        /// <param name="xmlqFile"></param>
        /// <param name="connectionString"></param>
        private void ImportContentFromXmlq(string xmlqFile, string connectionString)
        {
            try
            {
                Log.Verbose("Importing Content: {0}", xmlqFile);
                // The connection string is set on SQLHelper before the OCIL object is created, so
                // each entry imports into the database named in its own property.
                SQLHelper.SetConnectionString(connectionString);
                OCIL objOcil = OCIL.NewOCIL();
                objOcil.ImportXMLQQuestionnaire(File.OpenRead(xmlqFile), this.createdBy, this.publishedByDefault, this.isPredefined);
            }
            catch (Exception ex)
            {
                Log.Error("Error while importing content from xmlq to OCIL format into DB. Xmlq File: " + xmlqFile);
                Log.Error(ex);
                // Rethrown so that Run's per-entry catch records the file and marks the run as
                // failed.
                throw ex;
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Holds one line per failed entry and supplies FailureMessage.
        /// </summary>
        private StringBuilder errorMessage = new StringBuilder();

        /// <summary>
        /// These three values are passed unchanged to every import as the creator, the published
        /// flag and the predefined flag.
        /// </summary>
        private string createdBy = "Alvovio";
        private bool publishedByDefault = true;
        private bool isPredefined = true;
        #endregion
    }
}
