/*
 * Finds features recorded in the CAB package states manifest that no longer match any database
 * document from the fixed publisher, and removes them from the manifest. Run gets the manifest
 * path through the inherited GetCabPackageStatesManifest without creating the file, maps manifest
 * feature names to versions, builds a matching map from the document list, diffs the two in
 * PopulateDeletedContents and hands the leftovers to UpdateCABInstallStatesFile, which reloads,
 * edits and saves the file. Both sides normalize versions alike: a dotted version parses as is, a
 * bare integer N becomes N.0, a blank becomes 1.0. The helpers log and swallow their own
 * exceptions, so only failures in Run's own steps become Failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSI.Core;
using Alvovio.AM.Business;
using System.Xml.Linq;
using AM.Utilities;

namespace AM.Activities
{
    /// <summary>
    /// Reuses GetCabPackageStatesManifest from MappingMSIToCAB; Run is overridden without calling
    /// the base, so the base's mapping work does not happen here.
    /// </summary>
    class ManageDeletedContents : MappingMSIToCAB
    {
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            using (ScopeLogger scopeLogger = new ScopeLogger("ManageDeletedContents"))
            {
                IActivityResult result = ActivityResult.Success;
                try
                {
                    string cabPkgStatesManifest = null;
                    // Passes false so a missing manifest is not created; if the path property is
                    // absent or the file does not exist, the exception thrown here lands in the
                    // catch below and Run returns Failure.
                    if (!GetCabPackageStatesManifest(ref cabPkgStatesManifest, false))
                    {
                        throw new ApplicationException("Error while reading/creating cab package states manifest.");
                    }
                    // populates the getinstalledstandrds which were locally installed.
                    Dictionary<string, Version> getInstalledStandardsFromStatesFile = new Dictionary<string, Version>();
                    // If the manifest cannot be read, the helper logs the error and leaves the map
                    // empty or partly filled, which later means fewer or no entries are treated as
                    // deleted.
                    GetInstalledContentsFromStatesFile(cabPkgStatesManifest, ref getInstalledStandardsFromStatesFile);

                    string connectionString = PropertyBag.Instance.Properties["*CSI.AM.DBParams.ConnectionString"];
                    // An empty or missing connection string ends the activity with Failure before
                    // any database call.
                    if (String.IsNullOrEmpty(connectionString))
                    {
                        Log.Error("Connect string {0} is not valid.", connectionString);
                        result = ActivityResult.Failure;  
                        return result;
                    }

                    Alvovio.AM.Business.SQLHelper.SetConnectionString(connectionString);
                    DocumentList documents = DocumentList.GetAllDocumentList();
                    Dictionary<string, Version> actualInstalledStdFromConsole = new Dictionary<string, Version>();
                    Log.Verbose("Enumerate all installed contents");
                    // check if the standards are deleted
                    foreach (Document doc in documents)
                    {
                        Log.Verbose("DocName= {0}, PublihedBy={1}", doc.Title, doc.PublishBy);
                        // Only documents whose publisher equals the fixed name, ignoring case
                        // under the current culture, take part in the comparison; all others never
                        // count as installed.
                        if (string.Compare(doc.PublishBy, "Alvovio", StringComparison.CurrentCultureIgnoreCase) == 0)
                        {

                            // Builds the same name shape the manifest uses: hyphens dropped and
                            // spaces turned into underscores. Example: title "My Std" with version
                            // "2" gives key "My_Std_2.0".
                            string docTitle = doc.Title.Replace("-", "");
                            docTitle = docTitle.Replace(" ", "_");
                            string docVersion = doc.Version;
                            Version versionOfDoc = null;
                            // Convert version 
                            try
                            {
                                // The Version constructor needs at least two parts, so "2" throws
                                // here; the catch turns a bare integer into N.0 and a blank value
                                // into 1.0. A non-blank value that is not an integer, such as
                                // "v2", makes int.Parse throw out of the catch, and Run fails.
                                versionOfDoc = new Version(docVersion);
                            }
                            catch (Exception e)
                            {
                                if (!string.IsNullOrWhiteSpace(docVersion))
                                {
                                    int midVer = int.Parse(docVersion);
                                    versionOfDoc = new Version(midVer, 0);
                                }
                                else
                                {
                                    versionOfDoc = new Version("1.0");
                                }
                            }

                            // The key carries the Version's text form, so "1.2.3" stays "1.2.3"
                            // while "2" becomes "2.0".
                            string key = docTitle + "_" + versionOfDoc;
                            // Add throws on a repeated key, so two matching documents with the
                            // same normalized title and version make Run fail.
                            actualInstalledStdFromConsole.Add(key, versionOfDoc); ;
                        }
                    }

                    // Update getInstalledStandards for deleted standards.
                    Dictionary<string, Version> deletedContents = new Dictionary<string, Version>();
                    // Diffing only runs when the manifest produced entries; with none,
                    // deletedContents stays empty and the else branch below just logs.
                    if (null != getInstalledStandardsFromStatesFile)
                    {
                        if (getInstalledStandardsFromStatesFile.Count > 0)
                            PopulateDeletedContents(getInstalledStandardsFromStatesFile, actualInstalledStdFromConsole, ref deletedContents);
                    }
                    if (null != deletedContents)
                    {
                        if (deletedContents.Count > 0)
                        {
                            Log.Verbose("Updating CABInstallStatesFile file for deleted content...");
                            // The manifest is loaded again from disk and rewritten in place rather
                            // than reusing the earlier read.
                            UpdateCABInstallStatesFile(cabPkgStatesManifest, deletedContents);
                        }
                        else
                        {
                            Log.Verbose("Deleted content not found.");
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Exception from ManageDeletedContents...");
                    Log.Error(e);
                    result = ActivityResult.Failure;
                }
                return result;
            }
        }

        /// <summary>
        /// Gets all installed standard(content type) in a dictionary format.keys are the standards title and value is
        /// the standatrd version. this method reads the CAB_InstallStates_OS xml file to process the data.
        /// </summary>
        /// <param name="installedContents">out parameter </param>
        private void GetInstalledContentsFromStatesFile(string cabPkgStatesManifest, ref Dictionary<string, Version> installedContents)
        {
            // Reads every Feature under every CabPackage and maps its Name to a Version; the whole
            // read sits in one try, so the first exception stops it and keeps whatever was already
            // added.
            try
            {
                XElement cabInstallStates = XElement.Load(cabPkgStatesManifest);
                if (!(null == cabInstallStates))
                {
                    foreach (XElement cabPackage in cabInstallStates.Elements("CabPackage"))
                    {
                        if (!(null == cabPackage))
                        {
                            foreach (XElement feature in cabPackage.Elements("Feature"))
                            {
                                if (!(null == feature))
                                {
                                    string strName = GetDefaultXMLAttribute(feature, "Name", string.Empty);
                                    string version = GetDefaultXMLAttribute(feature, "Version", string.Empty);
                                    // Convert version 
                                    Version versionOfDoc = null;
                                    try
                                    {
                                        // Same normalization as in Run, except that a dotted
                                        // string that fails to parse, such as "1.x", skips
                                        // int.Parse and leaves the version null, and that null is
                                        // stored as the value. A dot-free non-integer such as
                                        // "abc" throws out of the catch and ends the whole read,
                                        // even for a feature the name filter below would skip.
                                        versionOfDoc = new Version(version);
                                    }
                                    catch (Exception e)
                                    {
                                        if (!string.IsNullOrWhiteSpace(version))
                                        {
                                            if (version.Contains('.') == false)
                                            {
                                                int midVer = int.Parse(version);
                                                versionOfDoc = new Version(midVer, 0);
                                            }
                                        }
                                        else
                                        {
                                            versionOfDoc = new Version("1.0");
                                        }
                                    }
                                    // for bugfix# 370103
                                    if (strName.Equals(string.Empty, StringComparison.InvariantCultureIgnoreCase) == true 
                                        || string.IsNullOrWhiteSpace(strName) == true
                                        || strName.Contains("containerfeature") == true)
                                    {
                                        // Features with a blank name, or whose name contains
                                        // "containerfeature" (case-sensitive), stay out of the
                                        // map, so they can never be reported as deleted.
                                        continue;
                                    }
                                        // Add throws on a name already seen in any CabPackage,
                                        // which ends the read through the outer catch.
                                        installedContents.Add(strName, versionOfDoc);
                                }
                            }
                        }
                    }
                }
            }
             catch (Exception ex)
            {
                Log.Error("Exception from GetInstalledStandardsFromStatesFile");
                Log.Error(ex);
            }

        }
        /// <summary>
        /// Returns the attribute's text, or defaultValue when the element or the attribute is
        /// missing or when reading it throws; both manifest readers use it so that a missing Name
        /// or Version never throws.
        /// </summary>
        public string GetDefaultXMLAttribute(XElement element, XName name, string defaultValue)
        {
            try
            {
                if (element == null) return defaultValue;
                else if (element.Attribute(name) == null) return defaultValue;
                else if (element.Attribute(name).Value == null) return defaultValue;
                return element.Attribute(name).Value;
            }
            catch (Exception e)
            {
                Log.Error("Exception from GetDefaultXMLAttribute");
                Log.Error(e);
                return defaultValue;
            }
        }

        /// <summary>
        /// identifies the deleted content 
        /// </summary>
        /// <param name="contentsfromStatesFile"></param>
        /// <param name="contentsfromConsole"></param>
        /// <param name="deletedContents"></param>
        private void PopulateDeletedContents(Dictionary<string, Version> contentsfromStatesFile, Dictionary<string, Version> contentsfromConsole, ref Dictionary<string, Version> deletedContents)
        {
            try
            {
                // Collects each manifest entry that has no exact match in the console map.
                foreach (KeyValuePair<string, Version> entry in contentsfromStatesFile)
                {
                    
                    // check if the states file entry is not in the console, Hence the details has been deleted.
                    if ( !contentsfromConsole.Contains(entry ) )
                    {
                            // Contains on the dictionary, seen as a collection of pairs, compares
                            // key and value together, so an entry counts as deleted when its name
                            // is missing or its version differs. Example: a manifest entry named
                            // "My_Std_2.0" with version "3" is reported even though the console
                            // holds "My_Std_2.0", because that key maps to 2.0.
                            Log.Verbose("deleted content found : {0}  Version: {1}", entry.Key, entry.Value);
                            // Keys come from a dictionary, so Add cannot meet a duplicate here.
                            deletedContents.Add(entry.Key, entry.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception from PopulateDeletedContentss");
                Log.Error(ex);
            }

        }


        /// <summary>
        /// removes the deleted standards entry from the CABPackageStates.xml file.
        /// </summary>
        /// <param name="deletedStds"></param>
        private void UpdateCABInstallStatesFile(string cabPkgStatesManifest, Dictionary<string, Version> deletedContents)
        {
            
            // Removes each element matching a deleted entry from every CabPackage and saves the
            // file in place; errors are logged, not rethrown, so a failed rewrite still leaves Run
            // reporting Success.
            try
            {
                XElement cabInstallStates = XElement.Load(cabPkgStatesManifest); //Loading the File

                if (!(null == cabInstallStates))
                {
                    foreach (XElement cabPackage in cabInstallStates.Elements("CabPackage"))
                    {
                        if (!(null == cabPackage))
                        {
                            // Looks at all child elements, not only Feature, in reverse; Reverse
                            // buffers the sequence first, so calling Remove inside the loop does
                            // not disturb the enumeration.
                            foreach (XElement feature in cabPackage.Elements().Reverse())
                            {
                                if (!(null == feature))
                                {
                                    // Defaults differ from the reading path ("NA" and "1.0"), but
                                    // a missing Version ends as 1.0 on both paths, so the name and
                                    // version pairs still line up.
                                    string strName = GetDefaultXMLAttribute(feature, "Name", "NA");
                                    string version = GetDefaultXMLAttribute(feature, "Version", "1.0");

                                    // Convert version 
                                    Version versionOfDoc = null;
                                    try
                                    {
                                        versionOfDoc = new Version(version);
                                    }
                                    catch (Exception e)
                                    {
                                        if (!string.IsNullOrWhiteSpace(version))
                                        {
                                            if (version.Contains('.') == false)
                                            {
                                                int midVer = int.Parse(version);
                                                versionOfDoc = new Version(midVer, 0);
                                            }
                                        }
                                        else
                                        {
                                            versionOfDoc = new Version("1.0");
                                        }
                                    }
                                    // for bugfix# 370103
                                    if (strName.Equals("NA", StringComparison.InvariantCultureIgnoreCase) == true || string.IsNullOrWhiteSpace(strName) == true)
                                    {
                                        // Elements without a name are kept. Names containing
                                        // "containerfeature" are not filtered here, but they never
                                        // entered deletedContents, so they cannot match.
                                        continue;
                                    }
                                    // Matches name and parsed version together, the same pair
                                    // comparison that built deletedContents.
                                    if (deletedContents.Contains(new KeyValuePair<string,Version>(strName,versionOfDoc)) == true)
                                    {
                                        feature.Remove();
                                    }
                                }
                            }
                        }
                    }
                    // Saved even when no element was removed.
                    cabInstallStates.Save(cabPkgStatesManifest);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception from UpdateCABInstallStatesFile");
                Log.Error(ex);
            }
        }
    }
}
