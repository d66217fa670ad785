/*
 * Represents one link between a question result and an asset as a CSLA child object keyed by two
 * Guids. It is built either fresh through the child data portal, where Child_Create gives both
 * keys new Guids, or from a reader row via GetQuestionResultAssetMap, which marks it old so that
 * saving treats it as existing. When the parent list saves, CSLA calls Child_Insert, Child_Update
 * or Child_DeleteSelf according to the object's state. Each of those opens its own connection
 * scope and runs one stored procedure with the two ids.
 */
using System;
using Csla;
using System.Data.SqlClient;
using System.Data;
using Csla.Data;
using Alvovio.AM.Business.Utils;


namespace Alvovio.AM.Business
{
    [Serializable]
	public class QuestionResultAssetMap: BusinessBase<QuestionResultAssetMap>
	{
        /// <summary>
        /// RegisterProperty lets CSLA keep the value in its field manager. GetProperty and
        /// SetProperty pass through its authorization and rules and mark the object dirty on
        /// change, while LoadProperty and ReadProperty, used further down, bypass those checks.
        /// </summary>
        public static readonly PropertyInfo<Guid> QuestionResultIdProperty = RegisterProperty<Guid>(p => p.QuestionResultId, "Question Result Id");
        public Guid QuestionResultId
        {
            get { return GetProperty(QuestionResultIdProperty); }
            set { SetProperty(QuestionResultIdProperty, value); }
        }

        public static readonly PropertyInfo<Guid> AssetIdProperty = RegisterProperty<Guid>(p => p.AssetId, "Asset Id");
        public Guid AssetId
        {
            get { return GetProperty(AssetIdProperty); }
            set { SetProperty(AssetIdProperty, value); }
        }

        /// <summary>
        /// Creates a new instance of the QuestionResultAssetMap class.
        /// </summary>
        internal static QuestionResultAssetMap NewQuestionResultAssetMap()
        {
            // CreateChild has the data portal construct the object and run Child_Create, leaving
            // it new and marked as a child.
            return DataPortal.CreateChild<QuestionResultAssetMap>();
        }

        /// <summary>
        /// Fetches a QuestionResultAssetMap based on given criteria from a datareader.
        /// </summary>
        internal static QuestionResultAssetMap GetQuestionResultAssetMap(SafeDataReader dr)
		{
            QuestionResultAssetMap qrampItem =  new QuestionResultAssetMap();
            qrampItem.MarkAsChild();
            qrampItem.Fetch(dr);
            // MarkOld comes after Fetch so that the loaded values count as already stored: the
            // object is neither new nor dirty, and a save will update or delete it rather than
            // insert it.
            qrampItem.MarkOld();
            // Rules are checked once here because the values were set with LoadProperty, which
            // does not run them.
            qrampItem.BusinessRules.CheckRules();
			return qrampItem;
		}

        /// <summary>
        /// Private constructor used by factory methods and serialization constructor.
        /// </summary>
        private QuestionResultAssetMap()
        {
            MarkAsChild();
        }

        /// <summary>
        /// Creates a new QuestionResultAssetMap object.
        /// </summary>
        [RunLocal]
        protected override void Child_Create()
        {
            // A new link gets a random Guid for each key; callers that need a real question result
            // or asset must set the properties afterwards.
            LoadProperty(QuestionResultIdProperty, Guid.NewGuid());
            LoadProperty(AssetIdProperty, Guid.NewGuid());
            var args = new DataPortalHookArgs();
            base.Child_Create();
        }

        /// <summary>
        /// Loads a QuestionResultAssetMap object based on given criteria from a datareader.
        /// </summary>
        /// <param name="dr">SafeDataReader containing the Data.</param>
        private void Fetch(SafeDataReader dr)
		{

            // The column names must match the reader's result set, and LoadProperty fills the
            // values without marking the object dirty.
            LoadProperty(QuestionResultIdProperty, dr.GetGuid("QuestionResultId"));
            LoadProperty(AssetIdProperty, dr.GetGuid("AssetId"));
            var args = new DataPortalHookArgs(dr);
        }

        #region Update
        [RunLocal]
        private void Child_Insert()
        {
            using (var conn = new Alvovio.AM.Business.SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddQuestionResultAssetMap", conn.Connection))
                {

                    cmd.CommandType = CommandType.StoredProcedure;

                    // ReadProperty reads the keys without authorization checks, and both are sent
                    // as typed Guid parameters.
                    cmd.Parameters.AddWithValue("@QuestionResultId", ReadProperty(QuestionResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@AssetId", ReadProperty(AssetIdProperty)).DbType = DbType.Guid;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        [RunLocal]
        private void Child_Update()
        {
            using (var conn = new Alvovio.AM.Business.SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateQuestionResultAssetMap", conn.Connection))
                {

                    cmd.CommandType = CommandType.StoredProcedure;

                    // Update sends the same two keys as insert, since they are the object's only
                    // fields.
                    cmd.Parameters.AddWithValue("@QuestionResultId", ReadProperty(QuestionResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@AssetId", ReadProperty(AssetIdProperty)).DbType = DbType.Guid;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region DeleteSelf
        [RunLocal]
        private void Child_DeleteSelf()
        {
            using (var conn = new Alvovio.AM.Business.SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteQuestionResultAssetMap", conn.Connection))
                {

                    cmd.CommandType = CommandType.StoredProcedure;

                    // A key equal to Guid.Empty is sent as SQL NULL instead of as a Guid, and any
                    // other key is sent unchanged; the same applies to AssetId below.
                    cmd.Parameters.AddWithValue("@QuestionResultId", ReadProperty(QuestionResultIdProperty).Equals(Guid.Empty) ? (object)DBNull.Value : ReadProperty(QuestionResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@AssetId", ReadProperty(AssetIdProperty).Equals(Guid.Empty) ? (object)DBNull.Value : ReadProperty(AssetIdProperty)).DbType = DbType.Guid;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion
	}
}
