/*
 * Editable collection of QuestionChoiceGroupMap children that is loaded through the CSLA data
 * portal, either in full or filtered by a question id, and saved as a whole. Both fetch paths run
 * a stored procedure and hand the reader to LoadCollection, which builds one child per row. Saving
 * goes through DataPortal_Update, which first checks that the caller is an admin or power user and
 * then lets the CSLA base class push each child's pending delete, insert or update.
 */
using System;
using System.Linq.Expressions;
using System.Data;
using System.Data.SqlClient;
using Alvovio.AM.Util;

using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class QuestionChoiceGroupMapList : BusinessListBase<QuestionChoiceGroupMapList, QuestionChoiceGroupMap>
    {
        /// <summary>
        /// Removes only the first item in enumeration order and does nothing on an empty list; a
        /// removed child that already exists in the database is kept by CSLA in DeletedList until
        /// the next save.
        /// </summary>
        public void Remove()
        {
            foreach (QuestionChoiceGroupMap item in this)
            {
                Remove(item);
                break;
            }
        }
        /// <summary>
        /// Contains and ContainsDeleted only tell whether the current list or DeletedList holds any
        /// item at all.
        /// </summary>
        public bool Contains()
        {
            foreach (QuestionChoiceGroupMap item in this)
            {
                return true;
            }
            return false;
        }
        public bool ContainsDeleted()
        {
            foreach (QuestionChoiceGroupMap item in DeletedList)
            {
                return true;
            }
            return false;
        }

        #region Factory Methods

        public static QuestionChoiceGroupMapList NewQuestionChoiceGroupMapList()
        {
            return DataPortal.Create<QuestionChoiceGroupMapList>();
        }
        public static QuestionChoiceGroupMapList GetQuestionChoiceGroupMapList()
        {
            return DataPortal.Fetch<QuestionChoiceGroupMapList>();
        }
        public static QuestionChoiceGroupMapList GetQuestionChoiceGroupMapList(string questionId)
        {
            return DataPortal.Fetch<QuestionChoiceGroupMapList>(questionId);
        }
        #endregion

        #region etc...

        private QuestionChoiceGroupMapList()
            : base()
        {
            // List change notifications are muted while the Allow flags are set, then restored to
            // their earlier value rather than forced on.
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
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionChoiceGroupMapList", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        protected void DataPortal_Fetch(string questionId)
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionChoiceGroupMapListOnQuestionId", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@questionId", questionId).DbType = DbType.String;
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
        /// Adds one child per reader row with ListChanged suppressed, so bound clients get no event
        /// per row; an empty result leaves the list empty.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            bool oldvalue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(QuestionChoiceGroupMap.GetQuestionChoiceGroupMap(dr));
            }
            RaiseListChangedEvents = oldvalue;
        }

        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // Child_Update is the CSLA list routine that runs the pending deletes in
                // DeletedList and then inserts or updates the remaining children, while the
                // connection manager opened above is still in scope.
                Child_Update();
            }
        }
        #endregion

    }
}
