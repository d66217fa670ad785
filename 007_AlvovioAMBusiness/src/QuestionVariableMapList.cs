/*
 * Holds the set of question-to-variable pairs returned by one stored procedure and saves changes
 * made to them. GetQuestionVariableMapList goes through the data portal to DataPortal_Fetch, which
 * runs the procedure and hands the reader to Fetch, where every row becomes a child built by
 * QuestionVariableMap's factory. DataPortal_Update later lets CSLA pass each new, changed or
 * removed child to that child's own insert, update or delete method.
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
    /// QuestionVariableMapList (editable child list).
    /// </summary>
    /// <remarks>
    /// The items of the collection are <see cref="QuestionVariableMap"/> objects.
    /// </remarks>
    [Serializable]
    public partial class QuestionVariableMapList : BusinessListBase<QuestionVariableMapList, QuestionVariableMap>
    {
        #region Methods

        /// <summary>
        /// Removes only the first item in enumeration order and does nothing on an empty list; the
        /// break ends the loop right after the list is modified, so the enumerator is not advanced
        /// over a changed collection.
        /// </summary>
        public void Remove()
        {
            foreach (var item in this)
            {
                    Remove(item);
                    break;
            }
        }

        /// <summary>
        /// Returns true as soon as the list has any item, false when it is empty.
        /// </summary>
        public bool Contains()
        {
            foreach (var item in this)
            {
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks DeletedList, where CSLA keeps removed items until the next save; true means the
        /// save still has deletes to send.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (var item in DeletedList)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Factory Methods

        public static QuestionVariableMapList NewQuestionVariableMapList()
        {
            return DataPortal.Create<QuestionVariableMapList>();
        }

        public static QuestionVariableMapList GetQuestionVariableMapList()
        {
            return DataPortal.Fetch<QuestionVariableMapList>();
        } 
        #endregion

        #region Constructor

        private QuestionVariableMapList()
        {
            // Change events are switched off while the Allow flags are set, and the earlier
            // setting is restored afterwards.
            bool oldState = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = oldState;
        }
        #endregion

        #region Data Access

        protected void DataPortal_Fetch()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionVariableMapList", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            // Events stay off while rows are added, so bound controls get no notice per row; the
            // earlier setting returns after the last row. An empty result set leaves the list
            // empty.
            bool oldState = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(QuestionVariableMap.GetQuestionVariableMap(dr));
            }
            RaiseListChangedEvents = oldState;
        }

        /// <summary>
        /// Child_Update from BusinessListBase sends removed items to Child_DeleteSelf first and
        /// then inserts or updates the remaining ones. The authorization check here runs once for
        /// the whole list, and each child runs the same check again.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }
        #endregion
    }
}
