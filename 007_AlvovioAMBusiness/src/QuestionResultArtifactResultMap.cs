/*
 * Represents one link between a question result and an artifact result, identified only by the two
 * GUIDs it joins, as a CSLA child object. New links get two fresh random GUIDs from Child_Create,
 * and links loaded from a reader are built by the internal factory, which marks them old. After
 * that, the parent's save calls Child_Insert, Child_Update or Child_DeleteSelf by the object's
 * state. Each of these sends both IDs to a RAM stored procedure. The class keeps no state beyond
 * the two registered properties.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Serializable so the CSLA data portal can move the object between client and server.
    /// </summary>
    [Serializable()]
    public class QuestionResultArtifactResultMap : BusinessBase<QuestionResultArtifactResultMap>
    {
        #region Properties


        /// <summary>
        /// Registered through CSLA so that GetProperty and SetProperty run authorization and change
        /// tracking. ReadProperty and LoadProperty in the data methods bypass both.
        /// </summary>
        public static readonly PropertyInfo<Guid> QuestionResultIdProperty =
            RegisterProperty<Guid>(p => p.QuestionResultId, "Question Result Id");
        public Guid QuestionResultId
        {
            get
            {
                return GetProperty(QuestionResultIdProperty);
            }
            set
            {
                SetProperty(QuestionResultIdProperty, value);
            }
        }

        public static readonly PropertyInfo<Guid> ArtifactResultIdProperty =
            RegisterProperty<Guid>(p => p.ArtifactResultId, "Artifact Result Id");
        public Guid ArtifactResultId
        {
            get
            {
                return GetProperty(ArtifactResultIdProperty);
            }
            set
            {
                SetProperty(ArtifactResultIdProperty, value);
            }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// The CreateChild portal call constructs the object as a child and then runs Child_Create,
        /// so the result starts new and dirty with both IDs filled in.
        /// </summary>
        internal static QuestionResultArtifactResultMap NewQuestionResultArtifactResultMap()
        {
            return DataPortal.CreateChild<QuestionResultArtifactResultMap>();
        }


        /// <summary>
        /// Builds an existing link from the current reader row without going through the data
        /// portal. The caller must already have called Read on the reader.
        /// </summary>
        internal static QuestionResultArtifactResultMap GetQuestionResultArtifactResultMap(SafeDataReader dr)
        {
            QuestionResultArtifactResultMap qnrArtResMap = new QuestionResultArtifactResultMap();
            qnrArtResMap.MarkAsChild();
            qnrArtResMap.Fetch(dr);
            // Without MarkOld the object would stay new, and the next save would call Child_Insert
            // instead of Child_Update or Child_DeleteSelf.
            qnrArtResMap.MarkOld();
            // Rules run after loading so that broken-rule state reflects the fetched values rather
            // than the empty defaults.
            qnrArtResMap.BusinessRules.CheckRules();
            return qnrArtResMap;
        }
        #endregion
        #region Data Access

        /// <summary>
        /// Private, so instances come only from the two factory methods or from the data portal.
        /// </summary>
        private QuestionResultArtifactResultMap()
        { /* require use of factory method */
            MarkAsChild();
        }
        /// <summary>
        /// Both IDs get new random GUIDs, so a freshly created link never holds Guid.Empty. The
        /// caller is expected to overwrite them with the real question and artifact result IDs
        /// before saving.
        /// </summary>
        [RunLocal]
        protected override void Child_Create()
        {
            LoadProperty(QuestionResultIdProperty, Guid.NewGuid());
            LoadProperty(ArtifactResultIdProperty, Guid.NewGuid());
            DataPortalHookArgs args = new DataPortalHookArgs();
            base.Child_Create();
        }
        /// <summary>
        /// SafeDataReader.GetGuid returns Guid.Empty for a database null instead of throwing. A row
        /// with a missing ID therefore loads as Guid.Empty.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(QuestionResultIdProperty, dr.GetGuid("QuestionResultId"));
            LoadProperty(ArtifactResultIdProperty, dr.GetGuid("ArtifactResultId"));
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// The insert sends the two GUIDs as they are and reads nothing back, so the object's
        /// values after the insert are the ones it held before.
        /// </summary>
        [RunLocal]
        private void Child_Insert()
        {
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddQuestionResultArtifactResultMap", connMgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionResultId", ReadProperty(QuestionResultIdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty(ArtifactResultIdProperty)).DbType = System.Data.DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// This sends the same two parameters as the insert. With no other column on the object,
        /// the two IDs are all the procedure receives.
        /// </summary>
        [RunLocal]
        private void Child_Update()
        {
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateQuestionResultArtifactResultMap", connMgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionResultId", ReadProperty(QuestionResultIdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty(ArtifactResultIdProperty)).DbType = System.Data.DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The delete is keyed by the two IDs the object currently holds.
        /// </summary>
        [RunLocal]
        private void Child_DeleteSelf()
        {
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteQuestionResultArtifactResultMap", connMgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Guid.Empty is sent as DBNull. This matches how the fetch turns a null column
                    // into Guid.Empty, so a link loaded with a missing ID is deleted using null.
                    cmd.Parameters.AddWithValue("@QuestionResultId", ReadProperty(QuestionResultIdProperty).Equals(Guid.Empty) ? DBNull.Value : (object)ReadProperty(QuestionResultIdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty(ArtifactResultIdProperty).Equals(Guid.Empty) ? DBNull.Value : (object)ReadProperty(ArtifactResultIdProperty)).DbType = System.Data.DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }


        #endregion
    }
}
