/*
 * Read-only list of every QuestionModel row returned by the RAM.GetQuestionModelList stored
 * procedure, loaded once through the data portal and then closed to changes.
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
    public class QuestionModelList : ReadOnlyListBase<QuestionModelList, QuestionModel>
    {
        /// <summary>
        /// Linear scan that returns true on the first item whose Id equals id, and false when none
        /// matches or the list is empty.
        /// </summary>
        public bool Contains(byte id)
        {
            foreach (var item in this)
            {
                if (item.Id == id)
                {
                    return true;
                }
            }
            return false;
        }
        #region Factory Method
        public static QuestionModelList GetQuestionModelList()
        {
            return DataPortal.Fetch<QuestionModelList>();
        }
        #endregion

        #region etc...

        private QuestionModelList()
            : base()
        {
            bool oldvalue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            // Binding clients may neither add, edit nor remove rows; the list changes only inside
            // Fetch.
            AllowNew = false;
            AllowEdit = false;
            AllowRemove = false;
            RaiseListChangedEvents = oldvalue;
        }

        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionModelList", cm.Connection))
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

        private void Fetch(SafeDataReader dr)
        {
            // ReadOnlyListBase refuses Add while IsReadOnly is true, so the flag is lowered for
            // the load and raised again once every row is in.
            IsReadOnly = false;
            bool oldvalue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(QuestionModel.GetQuestionModel(dr));
            }
            RaiseListChangedEvents = oldvalue;
            IsReadOnly = true;
        }
        #endregion
    }
}
