/*
 * Represents one link between a test action result and an artifact result, both keyed by Guid, as
 * a child object that its parent list loads and saves. The list builds each instance from the
 * current reader row through GetTestActionArtifactResultMap, which loads both ids and marks the
 * object old. A later save of the parent calls Child_Insert, Child_Update or Child_DeleteSelf, and
 * each one sends the two ids to its own stored procedure inside a connection manager.
 */
using Csla;
using Csla.Data;
using System;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class TestActionArtifactResultMap : BusinessBase<TestActionArtifactResultMap>
    {
        #region Business Methods


        /// <summary>
        /// Registered metadata behind the public accessor, so setting a value through SetProperty
        /// marks the object dirty and runs the rules for this property.
        /// </summary>
        public static readonly PropertyInfo<Guid> TestActionResultIdProperty = RegisterProperty<Guid>(p => p.TestActionResultId, "Test Action Result Id");

        public Guid TestActionResultId
        {
            get { return GetProperty(TestActionResultIdProperty); }
            set { SetProperty(TestActionResultIdProperty, value); }
        }

        public static readonly PropertyInfo<Guid> ArtifactResultIdProperty = RegisterProperty<Guid>(p => p.ArtifactResultId, "Artifact Result Id");

        public Guid ArtifactResultId
        {
            get { return GetProperty(ArtifactResultIdProperty); }
            set { SetProperty(ArtifactResultIdProperty, value); }
        }


        #endregion

        #region Factory Methods

        /// <summary>
        /// Loads values through Fetch, which does not mark the object dirty. MarkOld then flags it
        /// as already stored, so a later save goes to Child_Update or Child_DeleteSelf instead of
        /// Child_Insert. CheckRules is called because LoadProperty skips validation. The caller
        /// advances the reader; this reads only the current row.
        /// </summary>
        internal static TestActionArtifactResultMap GetTestActionArtifactResultMap(SafeDataReader dr)
        {
            TestActionArtifactResultMap taaResult = new TestActionArtifactResultMap();
            taaResult.MarkAsChild();
            taaResult.Fetch(dr);
            taaResult.MarkOld();
            taaResult.BusinessRules.CheckRules();

            return taaResult;
        }

        /// <summary>
        /// Private, so instances come only from the factory or the data portal, and MarkAsChild
        /// makes even a portal-created instance a child.
        /// </summary>
        private TestActionArtifactResultMap()
        { 
            MarkAsChild();
        }

        /// <summary>
        /// Both columns are read by name from the current row, so the result set must contain
        /// TestActionResultId and ArtifactResultId.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            LoadProperty(TestActionResultIdProperty, dr.GetGuid("TestActionResultId"));
            LoadProperty(ArtifactResultIdProperty, dr.GetGuid("ArtifactResultId"));
            var args = new DataPortalHookArgs(dr);
        }


        [RunLocal]
        private void Child_Insert()
        {

            // Each save method opens its own connection manager, and the command and the manager
            // are disposed when the call returns.
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddTestActionArtifactResultMap", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Both ids are passed with an explicit Guid type; together they are the whole
                    // row the procedure receives.
                    cmd.Parameters.AddWithValue("@TestActionResultId", ReadProperty(TestActionResultIdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty(ArtifactResultIdProperty)).DbType = System.Data.DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }

            
        }

        [RunLocal]
        private void Child_Update()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateTestActionArtifactResultMap", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Update sends the same two ids as insert, because the object holds no other
                    // values.
                    cmd.Parameters.AddWithValue("@TestActionResultId", ReadProperty(TestActionResultIdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty(ArtifactResultIdProperty)).DbType = System.Data.DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
            
        }

        /// <summary>
        /// Runs for removed items that were marked old, and the row is identified by both ids.
        /// </summary>
        [RunLocal]
        private void Child_DeleteSelf()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteTestActionArtifactResultMap", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@TestActionResultId", ReadProperty(TestActionResultIdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty(ArtifactResultIdProperty)).DbType = System.Data.DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
