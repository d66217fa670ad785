using System;
using System.Data;
using System.ComponentModel;
using Csla;
using Csla.Data;





namespace Alvovio.AM.Business
{
    /// <summary>
    /// ArtifactInfo (read only object).<br/>
    /// This class is on <see cref="ArtifactInfoList"/> collection.
    /// </summary>
    [Serializable]
    public class ArtifactInfo : ReadOnlyBase<ArtifactInfo>
    {
        #region Properties
        /// <summary>
        /// Gets the Artifact_Result_Id.
        /// </summary>
        /// <value>The Artifact_Result_Id.</value>
        public Guid ArtifactResultId
        {
            // These values come from a join of results and artifact types returned by the list
            // procedure; none of them can be changed after Fetch.
            get;
            private set;
        }
        /// <summary>
        /// Gets the ArtifactType_Id.
        /// </summary>
        /// <value>The ArtifactType_Id.</value>
        public byte ArtifactTypeId
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the Reference_Artifact_value.
        /// </summary>
        /// <value>The Reference_Artifact_value.</value>
        public string ReferenceArtifactValue
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the Artifact_Display_Name.
        /// </summary>
        /// <value>The Artifact_Display_Name.</value>
        public string ArtifactDisplayName
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the Artifact_Internal_Name.
        /// </summary>
        /// <value>The Artifact_Internal_Name.</value>
        public string ArtifactInternalName
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the Display_Name.
        /// </summary>
        /// <value>The Display_Name.</value>
        public string DisplayName
        {
            get;
            private set;
        }
        #endregion

        #region Data Access

        /// <summary>
        /// Loads a <see cref="ArtifactInfo"/> object from the given SafeDataReader.
        /// </summary>
        /// <param name="dr">The SafeDataReader to use.</param>
        /// <returns>A <see cref="ArtifactInfo"/> object.</returns>
        internal static ArtifactInfo GetArtifactInfo(SafeDataReader dr)
        {
            ArtifactInfo info = new ArtifactInfo();
            info.Fetch(dr);
            return info;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArtifactInfo"/> class.
        /// </summary>
        /// <remarks> Do not use to create a Csla object. Use factory methods instead.</remarks>
        private ArtifactInfo()
        {  }
/// <summary>
///  Loads a <see cref="ArtifactInfo"/> object from the given SafeDataReader.
/// </summary>
/// <param name="dr">The SafeDataReader to use.</param>
        private void Fetch(SafeDataReader dr)
        {

            // Value properties
            ArtifactResultId = dr.GetGuid("ArtifactResultId");
            // The type id is read as a byte, so the column has to be tinyint; a wider SQL type
            // would make GetByte throw an exception.
            ArtifactTypeId = dr.GetByte("ArtifactTypeId");
            // Nullable text columns become null, not an empty string, so callers have to test for
            // null.
            ReferenceArtifactValue = dr.IsDBNull("ReferenceArtifactValue") ? default(string) : dr.GetString("ReferenceArtifactValue");
            ArtifactDisplayName = dr.IsDBNull("ArtifactDisplayName") ? default(string) : dr.GetString("ArtifactDisplayName");
            ArtifactInternalName = dr.IsDBNull("ArtifactInternalName") ? default(string) : dr.GetString("ArtifactInternalName");
            DisplayName = dr.IsDBNull("DisplayName") ? default(string) : dr.GetString("DisplayName");
            var args = new DataPortalHookArgs(dr);

        }



        #endregion
    }
}
