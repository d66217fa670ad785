/*
 * Builds the property set that describes a CCS asset or asset group. The backslash-separated asset
 * path is turned into a distinguished name, and the asset system is queried for assets or groups
 * under it. The row whose displayName equals the asset's display name supplies the GUID and DN.
 * Each query reads server settings from RAMConfiguration and reinitializes the static AssetSystem
 * before enumerating.
 */
using System;
using System.Data;
using System.Linq;
using Core.FrameWork.Objects.Properties;
using RAM.AssetSystemLib;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAMServices;

namespace RAM.IntegrationServices.Common
{
    public class CCSAssetHelper
    {
        /// <summary>
        /// Always returns four entries: a visible one for the asset, plus hidden read-only entries
        /// for GUID, DN and group flag. When there are no tables or no matching row, the GUID and
        /// DN entries hold empty strings.
        /// </summary>
        public static PropertyString[] GetAssetProperties(CCSAssetInfo assetInfo)
        {
            string assetName = assetInfo.AssetDisplayName;
            string assetIdentifier = string.Empty;
            string assetAssetDN = string.Empty;
            
            DataSet assetData = null;
            // The path is converted to a DN before the group-or-single choice, so both queries
            // search the same location with the same filter.
            string fullAssetPath = GetFullAssetPath(assetInfo.AssetPath);
            if (assetInfo.IsAssetGroup)
            {
               assetData = GetAssetGroupInfo(fullAssetPath, assetInfo.AssetFilter);
            }
            else
            {
                assetData = GetSingleAssetInfo(fullAssetPath, assetInfo.AssetFilter);
            }
            if (assetData.Tables.Count > 0)
            {
                // Single quotes are doubled for DataTable filter syntax, so a name like O'Neil is
                // matched as 'O''Neil'. A null display name filters for an empty one.
                var assetRows = assetData.Tables[0].Select("displayName='" + (assetName ?? string.Empty).Replace("'", "''") + "'");
                if (assetRows != null && assetRows.Count() > 0)
                {
                    // The objectGUID column holds raw bytes, and only the first matching row is
                    // used.
                    var guidval = new Guid((byte[])assetRows[0][AssetSystem.ObjectGUIDKey]);
                    assetIdentifier = guidval.ToString();
                    assetAssetDN = assetRows[0][AssetSystem.DistinguishedNameKey].ToString();
                }
            }
            PropertyString []returnPSList = new PropertyString[4];

            PropertyString PS = new PropertyString(assetName);
            PS.IsAsset = true;
            PS.StringValue = assetName;
            returnPSList[0] = PS;

            // Companion entries are keyed by suffixing the display name, e.g. Printer1_GUID,
            // Printer1_DN and Printer1_IsGroup.
            PropertyString PS1 = new PropertyString(assetName+ "_GUID");
            PS1.Hidden = true;
            PS1.ReadOnly = true;
            PS1.StringValue = assetIdentifier;
            returnPSList[1] = PS1;

            PropertyString PS2 = new PropertyString(assetName + "_DN");
            PS2.Hidden = true;
            PS2.ReadOnly = true;
            PS2.StringValue = assetAssetDN;
            returnPSList[2] = PS2;

            PropertyString PS3 = new PropertyString(assetName + "_IsGroup");
            PS3.Hidden = true;
            PS3.ReadOnly = true;
            // Stored as True or False through bool.ToString.
            PS3.StringValue = assetInfo.IsAssetGroup.ToString();
            returnPSList[3] = PS3;

            return returnPSList;
        }


        /// <summary>
        /// Reverses the path into CN components, leaf first: A\B\C becomes CN=C,CN=B,CN=A, which
        /// fills the {0} slot of RootDN.
        /// </summary>
        private static string GetFullAssetPath(string assetPath)
        {
            string fullAssetPath = string.Empty;
            string[] assetHeirarchyList = assetPath.Split(new char[] {'\\'});
            string tempAssetaPath = string.Empty;
            for (int assethCounter = assetHeirarchyList.Length - 1; assethCounter >= 0; assethCounter--)
            {
                string currentAssetPathVal = assetHeirarchyList[assethCounter];
                if (assethCounter > 0)
                {
                    tempAssetaPath = tempAssetaPath + "CN=" + currentAssetPathVal + ",";
                }
                else
                {
                    tempAssetaPath = tempAssetaPath + "CN=" + currentAssetPathVal;
                }
            }
            fullAssetPath = string.Format(RootDN, tempAssetaPath);
            return fullAssetPath;
        }


        /// <summary>
        /// Requests a configuration token and initializes AssetSystem with the configured server
        /// name and port on every call, then enumerates groups under the DN.
        /// </summary>
        private static DataSet GetAssetGroupInfo(string assetPath, string filter)
        {
            var conf = new RAMConfiguration();
            conf.Token = conf.RequestToken(string.Empty);
            var appServerName = conf.GetString("appservername");
            var appServerPort = conf.GetString("appserverport");
            AssetSystem.Initialize(appServerName, appServerPort, false);
            return AssetSystem.EnumerateAssetGroups(assetPath, filter);
        }

        /// <summary>
        /// Same setup as GetAssetGroupInfo, but enumerates individual assets instead of groups.
        /// </summary>
        private static DataSet GetSingleAssetInfo(string assetPath, string filter)
        {
            var conf = new RAMConfiguration();
            conf.Token = conf.RequestToken(string.Empty);
            var appServerName = conf.GetString("appservername");
            var appServerPort = conf.GetString("appserverport");
            AssetSystem.Initialize(appServerName, appServerPort, false);
            return AssetSystem.EnumerateAssets(assetPath, filter);
        }
        /// <summary>
        /// Format template; GetFullAssetPath puts the CN chain ahead of the fixed root.
        /// </summary>
        private static string RootDN = "{0},CN=Asset Management,CN=BusinessObjects,O=Alvovio";
    }
}
