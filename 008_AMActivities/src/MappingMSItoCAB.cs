/*
 * Records in a CAB package states manifest which child features of an MSI activity are present,
 * grouped under a CabPackage element named by the mapping's CacheDir. Run deserializes each
 * mapping value into XMLMapMSIToCAB, looks the MSI activity up in the registry, makes sure the
 * manifest exists through GetCabPackageStatesManifest, loads it and hands the tree to
 * UpdateCABStatusFile. That method recurses through the child activity tree, appends missing
 * Feature elements stamped with the installed version and saves the file after each present child.
 * Children whose names contain PlatformContentFeature also add one Feature per XML file found
 * under the matching PlatformContent folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSI.Core;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Linq;
using AM.Utilities;
using System.Runtime.InteropServices;
using System.Xml;


namespace AM.Activities
{
    /// <summary>
    /// Base class of ManageDeletedContents, which reuses GetCabPackageStatesManifest from here.
    /// </summary>
    public class MappingMSIToCAB : ActivityInstance
    {
        /// <summary>
        /// Return the default xml property name
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultXmlPropertyName()
        {
            // Default XML property name for this activity; Run reads the values through
            // GetXmlPropertyName.
            return "CSI.CSM.MapMSIToCAB";
        }

        /// <summary>
        /// Run method for the activity
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            using (ScopeLogger scopeLogger = new ScopeLogger("Mapping MSI features with CAB features"))
            {
                // Each valid value is a separate mapping document handled on its own; an exception
                // in one stops the loop and leaves Run, because this loop has only a finally and
                // no catch.
                foreach (IPropertyValue propVal in context.Properties.ValidXmlPropertyValues(GetXmlPropertyName()))
                {
                    // Disposed in the finally below whether deserialization succeeds or not.
                    TextReader reader = new StringReader(propVal.Value);
                    try
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(XMLMapMSIToCAB));
                        // Malformed XML makes Deserialize throw, and that exception propagates out
                        // of Run.
                        XMLMapMSIToCAB XMLinfo = (XMLMapMSIToCAB)ser.Deserialize(reader);
                       
                            
                            Log.Verbose("Mapping feature for {0}", XMLinfo.MSIActivityName);
                            // If the named activity is not in the registry, this mapping value is
                            // skipped without a log entry.
                            IActivityManifest MSIactivity = Util.GetActivityFromRegistry(XMLinfo.MSIActivityName);

                            if (MSIactivity != null)
                            {
                                // CacheDir becomes the Name of the CabPackage element that the
                                // features are recorded under.
                                String cacheDir = XMLinfo.CacheDir;

                                string cabPkgStatesManifest = null;
                                // Passes true so a missing manifest is created with an empty root;
                                // false back means the path property is absent or creation failed.
                                if (!GetCabPackageStatesManifest(ref cabPkgStatesManifest, true))
                                {
                                    throw new ApplicationException("Error while reading/creating cab package states manifest.");
                                }
                                Log.Verbose("Status file name: {0}", cabPkgStatesManifest);
                                // Loaded once per mapping value; UpdateCABStatusFile edits this
                                // in-memory tree and saves it back to the same path.
                                XElement cabPackageStates = XElement.Load(cabPkgStatesManifest);

                                UpdateCABStatusFile(cacheDir, cabPackageStates, MSIactivity, cabPkgStatesManifest, context.Properties["CSI.InstalledVersion"], context.Properties["CSI.InstallDir"]);

                                
                            }
                       
                    }
                    finally
                    {
                        if ( reader != null) reader.Dispose();
                    }
                }
                // Success is returned whenever the loop finishes, including when no values were
                // found or every activity lookup failed; COMExceptions swallowed inside
                // UpdateCABStatusFile also end here.
                return ActivityResult.Success;
            }
        }

        /// <summary>
        /// Resolves the manifest path from the PropertyBag and reports whether a file is usable.
        /// Returns true only when the file already exists or was just created; on false the ref
        /// value may still hold the path, as when the file is missing and createIfAbsent is false.
        /// Any exception is logged and yields false.
        /// </summary>
        public bool GetCabPackageStatesManifest(ref string cabPkgStatesManifest, bool createIfAbsent)
        {
            bool result = false;
            cabPkgStatesManifest = null;
            try
            {
                if (PropertyBag.Instance.Properties.TryGetValue("CSI.CabPackageStatesManifest", out cabPkgStatesManifest))
                {
                    if (File.Exists(cabPkgStatesManifest))
                    {
                        result = true;
                        Log.Verbose("Cab package states manifest:" + cabPkgStatesManifest);
                    }
                    else
                    {
                        if (createIfAbsent)
                        {
                            // Creates the parent folder first, since XmlWriter.Create does not
                            // create missing directories.
                            var outputDir = Directory.GetParent(cabPkgStatesManifest);
                            if (!outputDir.Exists)
                            {
                                outputDir.Create();
                            }
                            // Write document incrementally
                            XmlWriterSettings settings = new XmlWriterSettings();
                            settings.Indent = true;
                            using (XmlWriter writer = XmlWriter.Create(cabPkgStatesManifest, settings))
                            {
                                // Writes an XML declaration and an empty CabPackageStates root,
                                // the element that UpdateCABStatusFile appends CabPackage children
                                // to.
                                writer.WriteStartDocument();
                                writer.WriteStartElement("CabPackageStates");
                                writer.WriteEndElement();
                                writer.Close();
                                result = true;
                            }
                            Log.Verbose("Cab package states manifest:" + cabPkgStatesManifest);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                Log.Error("Error while checking for cab package states manifest existence.");
            }
            return result;
        }


        /// <summary>
        /// Undo method for the activity
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override IActivityResult Undo(IActivityExecutionContext context)
        {
            
            string installMode = null;
            // Every path returns Success without touching the manifest; the Repair check only
            // returns earlier.
            if (context.Properties.TryGetValue("CSI.InstallMode", out installMode))
            {
                //Skip Undo for installmode repair, because Undo is restoringbackup.
                if (string.Compare(installMode, "Repair") == 0)
                    return ActivityResult.Success;
            }

            return ActivityResult.Success;
        }

        /// <summary>
        /// Walks the activity tree under MSIactivity depth first. For each child whose state is not
        /// NotPresent it makes sure the CabPackage named strCABPackage lists the child as a Feature
        /// stamped with strInstalledVersion, then saves. Each child is afterwards passed back in as
        /// the parent whatever its state, so present features below absent ones are still recorded.
        /// </summary>
        private void UpdateCABStatusFile(string strCABPackage, XElement cabPackageStates, IActivityManifest MSIactivity, string cabPkgStatesManifest, string strInstalledVersion, string strInstallDir)
        {
            
            try
            {
                if (MSIactivity.Instance.Children != null)
                {
                    foreach (IActivityManifest Child in MSIactivity.Instance.Children.Values)
                    {
                        Log.Verbose("Child feature:{0}, State {1}", Child.Name, Child.Instance.State.State);
                        if (Child.Instance.State.State != State.NotPresent)
                        {
                            bool CABPackageFound = false;
                            foreach (XElement CABs in cabPackageStates.Elements("CabPackage"))
                            {
                                // Name comparisons here and for features are ordinal and
                                // case-sensitive; an element without a Name attribute throws
                                // NullReferenceException, which the general catch logs and
                                // rethrows.
                                if (strCABPackage.Equals(CABs.Attribute("Name").Value))
                                {
                                    CABPackageFound = true;
                                    bool MSIFoundInXML = false;
                                    foreach (XElement MSIs in CABs.Elements("Feature"))
                                    {
                                        if (Child.Name.Equals(MSIs.Attribute("Name").Value))
                                        {
                                            MSIFoundInXML = true;
                                        }
                                    }
                                    // A feature already listed under the child's own name is left
                                    // alone, and its platform content folder is then not scanned
                                    // again either.
                                    if (!MSIFoundInXML)
                                    {
                                        XElement MSIElement = new XElement("Feature");                                       
                                        // ESMPlatformContentFeature, in any case, is recorded as
                                        // two features, ...ForUnix then ...ForWindows, instead of
                                        // under its own name.
                                        if ( Child.Name.Equals("ESMPlatformContentFeature", StringComparison.InvariantCultureIgnoreCase)  )
                                        {
                                            Log.Verbose("Found: {0}. Mapping to {1} and {2}",
                                            "ESMPlatformContentFeature",
                                            "ESMPlatformContentFeatureForUnix",
                                            "ESMPlatformContentFeatureForWindows");
                                            XElement MSIElementForUnix = new XElement("Feature");
                                            MSIElementForUnix.SetAttributeValue("Name", "ESMPlatformContentFeatureForUnix");
                                            MSIElementForUnix.SetAttributeValue("Version", strInstalledVersion);
                                            CABs.Add(MSIElementForUnix);

                                            MSIElement.SetAttributeValue("Name", "ESMPlatformContentFeatureForWindows");
                                            MSIElement.SetAttributeValue("Version", strInstalledVersion);
                                            CABs.Add(MSIElement);
                                        }
                                        else
                                        {
                                            MSIElement.SetAttributeValue("Name", Child.Name);
                                            MSIElement.SetAttributeValue("Version", strInstalledVersion);
                                            CABs.Add(MSIElement);
                                        }
                                        Log.Verbose("cab packagefound:{0}",Child.Name );
                                        // Case-sensitive check. The text before
                                        // "PlatformContentFeature" names a folder:
                                        // "ESMPlatformContentFeature" gives index 3 and folder
                                        // "ESM", so the path becomes InstallDir\Application
                                        // Server\PlatformContent\ESM.
                                        if(Child.Name.Contains("PlatformContentFeature"))
                                        {
                                            Log.Verbose("inside the platformcontentfeature");
                                            int index1 = Child.Name.IndexOf("PlatformContentFeature");

                                            string strDirectory = Child.Name.Remove(index1);
                                            Log.Verbose("PC dir: {0}",strDirectory );
                                            string strDirPath = Path.Combine(strInstallDir, "Application Server", "PlatformContent", strDirectory);
                                            DirectoryInfo di = new DirectoryInfo(strDirPath);

                                            // Only subfolders are scanned, each recursively, so
                                            // XML files placed directly in that folder are not
                                            // listed; a missing folder throws
                                            // DirectoryNotFoundException, which the general catch
                                            // rethrows.
                                            foreach (DirectoryInfo dir in di.GetDirectories())
                                            {
                                                foreach (FileInfo f in dir.GetFiles("*.xml", SearchOption.AllDirectories))
                                                {
                                                    // Cuts the name at the first ".xml" of any case:
                                                    // "Rules.XML" gives "Rules". Names starting with
                                                    // "targettype", ignoring case, are skipped; each
                                                    // other file becomes a Feature.
                                                    int index2 = f.Name.IndexOf(".xml", StringComparison.OrdinalIgnoreCase);
                                                    string xmlName = f.Name.Remove(index2);
                                                    
                                                    if (xmlName.ToLower().StartsWith("targettype"))
                                                    {
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        XElement MSIElement1 = new XElement("Feature");
                                                        MSIElement1.SetAttributeValue("Name", xmlName);
                                                        MSIElement1.SetAttributeValue("Version", strInstalledVersion);
                                                        CABs.Add(MSIElement1);
                                                    }

                                                }
                                            }

                                        }
                                    }
                                }
                            }

                            // No CabPackage of that name exists yet, so a new one with Name and
                            // Version is built with the same feature rules and appended to the
                            // root; later children then find it through the loop above.
                            if (!CABPackageFound)
                            {
                                XElement additionalCABPackage = new XElement("CabPackage");
                                additionalCABPackage.SetAttributeValue("Name", strCABPackage);
                                additionalCABPackage.SetAttributeValue("Version", strInstalledVersion);
                                XElement MSIElement = new XElement("Feature");
                                if (Child.Name.Equals("ESMPlatformContentFeature", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Log.Verbose("Found: {0}. Mapping to {1} and {2}",
                                    "ESMPlatformContentFeature",
                                    "ESMPlatformContentFeatureForUnix",
                                    "ESMPlatformContentFeatureForWindows");
                                    XElement MSIElementForUnix = new XElement("Feature");
                                    MSIElementForUnix.SetAttributeValue("Name", "ESMPlatformContentFeatureForUnix");
                                    MSIElementForUnix.SetAttributeValue("Version", strInstalledVersion);
                                    additionalCABPackage.Add(MSIElementForUnix);

                                    MSIElement.SetAttributeValue("Name", "ESMPlatformContentFeatureForWindows");
                                    MSIElement.SetAttributeValue("Version", strInstalledVersion);
                                    additionalCABPackage.Add(MSIElement);
                                }
                                else
                                {
                                    MSIElement.SetAttributeValue("Name", Child.Name);
                                    MSIElement.SetAttributeValue("Version", strInstalledVersion);
                                    additionalCABPackage.Add(MSIElement);
                                }
                                Log.Verbose("cab packagenotfound:{0}", Child.Name);
                                if (Child.Name.Contains("PlatformContentFeature"))
                                {
                                    Log.Verbose("inside the platformcontentfeature");
                                    int index1 = Child.Name.IndexOf("PlatformContentFeature");

                                    string strDirectory = Child.Name.Remove(index1);
                                    Log.Verbose("PC dir: {0}", strDirectory);
                                    string strDirPath = Path.Combine(strInstallDir, "Application Server", "PlatformContent", strDirectory);
                                    DirectoryInfo di = new DirectoryInfo(strDirPath);

                                    foreach (DirectoryInfo dir in di.GetDirectories())
                                    {
                                        foreach (FileInfo f in dir.GetFiles("*.xml", SearchOption.AllDirectories))
                                        {
                                            int index2 = f.Name.IndexOf(".xml", StringComparison.OrdinalIgnoreCase);
                                            string xmlName = f.Name.Remove(index2);

                                            if (xmlName.ToLower().StartsWith("targettype"))
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                XElement MSIElement1 = new XElement("Feature");
                                                MSIElement1.SetAttributeValue("Name", xmlName);
                                                MSIElement1.SetAttributeValue("Version", strInstalledVersion);
                                                additionalCABPackage.Add(MSIElement1);
                                            }

                                        }
                                    }

                                }
                                cabPackageStates.Add(additionalCABPackage);
                            }
                            // Saved after every present child; because the same tree is shared
                            // down the recursion, each save includes all additions made so far.
                            cabPackageStates.Save(cabPkgStatesManifest);
                        }
                        UpdateCABStatusFile(strCABPackage, cabPackageStates, Child, cabPkgStatesManifest, strInstalledVersion, strInstallDir);
                    }   
                }
           }
           catch (COMException ex)
           {
               Log.Message("Exception from CreateLocalGroup. Error code: {0}. Error message: {1}", ex.ErrorCode, ex.Message);
           }
           catch (Exception exc)
           {
               Log.Error("Exception from CreateLocalGroup.");
               Log.Error(exc);
               throw;
           }
           
        }
    }
}
