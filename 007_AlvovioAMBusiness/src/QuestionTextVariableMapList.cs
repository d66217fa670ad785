/*
 * Holds variable map children in an editable list that can be loaded whole, loaded for one
 * question text, or created empty for the importer to fill. Both fetch paths run a stored
 * procedure and turn each row into an old child through LoadCollection and Fetch. Saving runs
 * DataPortal_Update, which lets the framework apply each child's insert, update or delete.
 */
using System;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using System.Data;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class QuestionTextVariableMapList : BusinessListBase<QuestionTextVariableMapList, QuestionTextVariableMap>
    {

        /// <summary>
        /// Takes out only the first map, if there is one. A map that was loaded moves to
        /// DeletedList and is deleted on the next save.
        /// </summary>
        public void Remove()
        {
            foreach (QuestionTextVariableMap _QuestionTextVariableMap in this)
            {
                Remove(_QuestionTextVariableMap);
                break;
            }
        }

        /// <summary>
        /// True when at least one map is present.
        /// </summary>
        public bool Contains()
        {
            foreach (QuestionTextVariableMap _QuestionTextVariableMap in this)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when a removed map is still waiting to be deleted by a save.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (QuestionTextVariableMap _QuestionTextVariableMap in DeletedList)
                return true;
            return false;
        }

        #region Factory Methods
        public static QuestionTextVariableMapList NewQuestionTextVariableMapList()
        {
            return DataPortal.Create<QuestionTextVariableMapList>();
        }

        public static QuestionTextVariableMapList GetQuestionTextVariableMapList()
        {
            return DataPortal.Fetch<QuestionTextVariableMapList>();
        }

        public static QuestionTextVariableMapList GetQuestionTextVariableMapList(Guid quesTextId)
        {
            return DataPortal.Fetch<QuestionTextVariableMapList>(quesTextId);
        }

        private QuestionTextVariableMapList()
        {
            bool oldValue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = oldValue;
        }

        /// <summary>
        /// Loads every map; no filter parameter is sent.
        /// </summary>
        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionTextVariableMapList", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Loads only the maps whose text id matches quesTextId, which is passed as a Guid
        /// parameter.
        /// </summary>
        protected void DataPortal_Fetch(Guid quesTextId)
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionTextVariableMapListOnQuesTextId", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@quesTextId", quesTextId).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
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

        /// <summary>
        /// Adds one child per row. Change events are suppressed during the loop and the earlier
        /// setting is restored after it.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            bool oldValue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(QuestionTextVariableMap.GetQuestionTextVariableMap(dr));
            }
            RaiseListChangedEvents = oldValue;
        }

        /// <summary>
        /// base.Child_Update processes deleted items before live ones, and each child runs its own
        /// stored procedure.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                base.Child_Update();
            }
        }
        #endregion
    }
}
