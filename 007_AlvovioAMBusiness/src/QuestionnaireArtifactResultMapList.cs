/*
 * Editable list of QuestionnaireArtifactResultMap children, fetched through the data portal either
 * in full or for one artifact result id wrapped in the nested criteria class. Every fetch path
 * runs a stored procedure and builds one child per row in Fetch. Saving the list goes through
 * DataPortal_Update, where the CSLA base routine Child_Update sends each pending delete, insert
 * and update to the child's own Child_ method.
 */
using System;
using System.Linq.Expressions;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class QuestionnaireArtifactResultMapList : BusinessListBase<QuestionnaireArtifactResultMapList, QuestionnaireArtifactResultMap>
    {
        /// <summary>
        /// Removes only the first child in enumeration order; an empty list is left as is.
        /// </summary>
        public void Remove()
        {
            foreach (QuestionnaireArtifactResultMap item in this)
            {
                Remove(item);
                break;
            }
        }
        /// <summary>
        /// Contains and ContainsDeleted report only whether the current list or DeletedList holds
        /// any item at all.
        /// </summary>
        public bool Contains()
        {
            foreach (QuestionnaireArtifactResultMap item in this)
            {
                return true;
            }
            return false;
        }
        public bool ContainsDeleted()
        {
            foreach (QuestionnaireArtifactResultMap item in DeletedList)
            {
                return true;
            }
            return false;
        }

        #region Factory Methods

        public static QuestionnaireArtifactResultMapList NewQuestionnaireArtifactResultMapList()
        {
            return DataPortal.Create<QuestionnaireArtifactResultMapList>();
        }
        public static QuestionnaireArtifactResultMapList GetQuestionnaireArtifactResultMapList()
        {
            return DataPortal.Fetch<QuestionnaireArtifactResultMapList>();
        }
        #endregion

        #region etc...

        private QuestionnaireArtifactResultMapList()
            : base()
        {
            // Notifications are muted while the Allow flags are set, then restored to their prior
            // value.
            bool oldvalue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = oldvalue;
        }

        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionnaireArtifactResultMapList", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        private void LoadCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// Each row becomes a child that its factory has already marked old and rule-checked;
        /// ListChanged is suppressed during the load and restored after.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            bool oldvalue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(QuestionnaireArtifactResultMap.GetQuestionnaireArtifactResultMap(dr));
            }
            RaiseListChangedEvents = oldvalue;
        }

        [RunLocal]
        protected override void DataPortal_Update()
        {
            // The connection manager stays in scope while the children save, each child opening
            // its own manager with the same connection string.
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }
        #endregion

        /// <summary>
        /// Serializable so the data portal can carry it as criteria; its type is what selects the
        /// DataPortal_Fetch overload below. The artifact result id is set once in the constructor
        /// and has no setter.
        /// </summary>
        [Serializable]
        public class QuestionnaireArtifactResultMapListForArtifactResultIdCriteria
        {
            private System.Guid _artifactResultId;
            public System.Guid ArtifactResultId
            {
                get { return _artifactResultId; }
            }
            public QuestionnaireArtifactResultMapListForArtifactResultIdCriteria(System.Guid artifactResultId)
            {
                this._artifactResultId = artifactResultId;
            }

        }

        public static QuestionnaireArtifactResultMapList GetQuestionnaireArtifactResultMapList(QuestionnaireArtifactResultMapListForArtifactResultIdCriteria criteria)
        {
            return DataPortal.Fetch<QuestionnaireArtifactResultMapList>(criteria);
        }

        [RunLocal]
        protected void DataPortal_Fetch(QuestionnaireArtifactResultMapListForArtifactResultIdCriteria criteria)
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionnaireArtifactResultMapListForArtifactResultId", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Only rows for this artifact result id are requested; Guid.Empty is passed on
                    // as is.
                    cmd.Parameters.AddWithValue("@ArtifactResultId", criteria.ArtifactResultId).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

    }
}
