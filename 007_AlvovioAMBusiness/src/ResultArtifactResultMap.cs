/*
 * Represents one link between a result and an artifact result, both identified by Guid, as a CSLA
 * child object. The factory builds it from the current row of a SafeDataReader and marks it old.
 * When its parent saves, CSLA calls Child_Insert, Child_Update or Child_DeleteSelf, and each of
 * them opens its own connection scope and runs one stored procedure with both Guids. The insert
 * path first passes the result id to an authorization check.
 */
using System;
using System.Linq.Expressions;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// ResultArtifactResultMap (editable child object).
    /// </summary>
    [Serializable]
    public partial class ResultArtifactResultMap : BusinessBase<ResultArtifactResultMap>
    {

        #region Properties

        #region ResultId
        /// <summary>
        /// Maintains metadata about <see cref="ResultId"/> property.
        /// </summary>
        public static readonly PropertyInfo<Guid> ResultIdProperty = RegisterProperty<Guid>(p => p.ResultId, "Result Id");
        /// <summary>
        /// Gets or sets the Result Id.
        /// </summary>
        /// <value>The Result Id.</value>
        public Guid ResultId
        {
            get { return GetProperty(ResultIdProperty); }
            // Changing either Guid marks the object dirty, so the next save calls Child_Update
            // with the current pair.
            set { SetProperty(ResultIdProperty, value); }
        }

        #endregion

        #region ArtifactResultId
        /// <summary>
        /// Maintains metadata about <see cref="ArtifactResultId"/> property.
        /// </summary>
        public static readonly PropertyInfo<Guid> ArtifactResultIdProperty = RegisterProperty<Guid>(p => p.ArtifactResultId, "Artifact Result Id");
        /// <summary>
        /// Gets or sets the Artifact Result Id.
        /// </summary>
        /// <value>The Artifact Result Id.</value>
        public Guid ArtifactResultId
        {
            get { return GetProperty(ArtifactResultIdProperty); }
            set { SetProperty(ArtifactResultIdProperty, value); }
        }

        #endregion

        #endregion

        #region Factory Methods

        /// <summary>
        /// Builds one item from the reader's current row; the reader must already be positioned
        /// with Read.
        /// </summary>
        internal static ResultArtifactResultMap GetResultArtifactResultMap(SafeDataReader dr)
        {
            ResultArtifactResultMap obj = new ResultArtifactResultMap();
            obj.MarkAsChild();
            obj.Fetch(dr);
            // MarkOld clears the new and dirty flags, so a later save does not insert the loaded
            // row a second time.
            obj.MarkOld();
            // check all object rules and property rules
            obj.BusinessRules.CheckRules();
            return obj;
        }

        #endregion

        #region Constructor

        private ResultArtifactResultMap()
        {
            /* require use of factory method */
            MarkAsChild();
        }

        #endregion

        #region Data Access

        private void Fetch(SafeDataReader dr)
        {
            // SafeDataReader's GetGuid gives Guid.Empty for a null column instead of throwing.
            LoadProperty(ResultIdProperty, dr.GetGuid("ResultId"));
            LoadProperty(ArtifactResultIdProperty, dr.GetGuid("ArtifactResultId"));
            var args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// The authorization check receives the result id that the new row will carry, and it runs
        /// before the connection is opened.
        /// </summary>
        private void Child_Insert()
        {
            ValidateHelper.AuthorizeQuestionnaireResultUsers(ReadProperty(ResultIdProperty));
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddResultArtifactResultMap", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ResultId", ReadProperty(ResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty(ArtifactResultIdProperty)).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sends the current pair of Guids to the update procedure, with the same parameter types
        /// as the insert.
        /// </summary>
        private void Child_Update()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateResultArtifactResultMap", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ResultId", ReadProperty(ResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty(ArtifactResultIdProperty)).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// RunLocal is the CSLA data portal attribute that runs the method on the calling side
        /// rather than on an application server. The two Guids together identify the row to delete.
        /// </summary>
        [RunLocal]
        private void Child_DeleteSelf()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteResultArtifactResultMap", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ResultId", ReadProperty(ResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty(ArtifactResultIdProperty)).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
