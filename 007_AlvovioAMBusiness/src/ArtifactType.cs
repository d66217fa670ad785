using System;
using System.Text;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;
using System.Data.Odbc;
namespace Alvovio.AM.Business
{
    /// <summary>
    /// This business object represents the available ArtifactTypes. 
    /// This object is a child of ArtifactTypeList.
    /// </summary>
    [Serializable]
    public class ArtifactType : ReadOnlyBase<ArtifactType>
    {
        #region Public Properties
        #region ID

        /// <summary>
        /// Gets a value identifying the ArtifactType in the system.
        /// </summary>
        /// <value>A byte containing the  id.</value>
        public byte Id { get; private set; }

        #endregion

        #region Type

        /// <summary>
        /// Gets a value containing a user-readable name for the object.
        /// </summary>
        /// <value>A string containing the value type.</value>
        public string Type { get; private set; }

        #endregion

        #endregion

        #region Factory Methods

        /// <summary>
        /// Builds a child from the reader's current row; the caller owns the reader and must
        /// already have advanced it with Read().
        /// </summary>
        internal static ArtifactType GetArtifactType(SafeDataReader dr)
        {
            ArtifactType obj = new ArtifactType();
            obj.Fetch(dr);
            return obj;
        }

        #endregion

        #region Constructor

        private ArtifactType()
        {
            /* empty constructor*/
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Reads the "Id" column as a byte, so the column must be a tinyint-compatible type or
        /// GetByte throws.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            Id = dr.GetByte("Id");
            Type = dr.GetString("Type");
            // The hook args object is created but never passed anywhere, so it has no effect on
            // the loaded values.
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }
        #endregion
    }
}
