using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// ChoiceList (editable child collection).<br/>
    /// This is a generated <see cref="ChoiceList"/> business object.
    /// </summary>
    /// <remarks>
    /// This collection holds <see cref="Choice"/> items.
    /// </remarks>
    [Serializable()]
    public class ChoiceList : BusinessListBase<ChoiceList, Choice>
    {
      
        #region Factory Methods
        /// <summary>
        /// Does nothing when no item has the given Id. The removed item goes into DeletedList, so
        /// it is deleted on the next save.
        /// </summary>
        public void Remove(string id)
        {
            foreach(Choice item in this)
            {
                if (item.Id == id)
                {
                    // Removing inside the foreach is only valid because the loop breaks at once;
                    // carrying on would hit the enumerator after the list changed. Only the first
                    // item with a matching Id is removed.
                    this.Remove(item);
                    break;
                }
            }
        }

        public bool Contains(string id)
        {
            foreach (Choice item in this)
            {
                if (item.Id == id)
                {
                   return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches only the items removed since the last save, so an Id can be present here and
        /// missing from Contains.
        /// </summary>
        public bool ContainsDeleted(string id)
        {
            foreach (Choice item in this.DeletedList)
            {
                if (item.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        public static ChoiceList NewChoiceList()
        {
            return DataPortal.Create<ChoiceList>();
        }


        /// <summary>
        /// Factory method. Loads a <see cref="ChoiceList"/> collection.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="ChoiceList"/> collection.</returns>
        public static ChoiceList GetChoiceList()
        {
            return DataPortal.Fetch<ChoiceList>();
        }
      

        /// <summary>
        /// Initializes a new instance of the <see cref="ChoiceList"/> class.
        /// </summary>
        /// <remarks> Do not use to create a Csla object. Use factory methods instead.</remarks>
        private ChoiceList()
        {
            // Use factory methods and do not use direct creation.
            bool oldValue = RaiseListChangedEvents;
            // List-changed events are switched off while the Allow flags are set, then the
            // previous setting is restored.
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = oldValue;
        }

        #endregion
        #region Data Access

        /// <summary>
        /// Loads a <see cref="ChoiceList"/> collection from the database.
        /// </summary>
        protected void DataPortal_Fetch()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetChoiceList", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The hook args are constructed but never stored or passed on.
                    new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);                   
                }
            }
        }      

        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
                Fetch(dr);
        }

        private void Fetch(SafeDataReader dr)
        {
            // Suppresses a ListChanged event for each row while loading, then restores the
            // caller's setting so bound controls refresh once rather than once per row.
            bool oldRaiseListChangedEvents = this.RaiseListChangedEvents;
            this.RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(Choice.GetChoice( dr));
            }
            this.RaiseListChangedEvents = oldRaiseListChangedEvents;
        }

        #endregion
        #region
        protected override void DataPortal_Update()
        {
            // Authorization runs before any connection is opened, so callers who are not admins or
            // power users fail without touching the database.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            // The connection is held open for the whole save so every child update shares the same
            // connection manager context.
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                base.Child_Update();
            }
        }
        #endregion

        #region Data Access for Questionnaire Editor

        /// <summary>
        /// Loads a <see cref="ChoiceList"/> collection from the database based for a particular Question
        /// Usage in Code : ChoiceList choices = ChoiceList.GetChoiceList(QuestionId);
        /// </summary>
        public static ChoiceList GetChoiceList(string strQuestionId)
        {
            return DataPortal.Fetch<ChoiceList>(strQuestionId);
        }

        /// <summary>
        /// Loads a <see cref="ChoiceList"/> collection from the database for a particular Choice Group
        /// Usage in Code : ChoiceList choices = ChoiceList.GetChoiceList(criteria);
        /// </summary>
        public static ChoiceList GetChoiceList(Criteria criteria)
        {
            return DataPortal.Fetch<ChoiceList>(criteria);
        }

        [Serializable()]
        public class Criteria
        {
            public string choiceGrpId;
        }

        /// <summary>
        /// Removes an Item from Choice List based on the choice text passed.
        /// </summary>
        /// <param name="choiceText">Item to be Removed.</param>
        public void RemoveItem(string choiceText)
        {
            foreach (Choice item in this)
            {
                // The comparison is ordinal and case-sensitive, and only the first match is
                // removed. The break keeps the foreach from continuing over the modified list.
                if (String.Compare(item.ChoiceText, choiceText, false) == 0)
                {
                    this.Remove(item);
                    break;
                }
            }
        }

       

        /// <summary>
        /// Loads a <see cref="ChoiceList"/> collection from the database
        /// for a Question.
        /// </summary>
        protected void DataPortal_Fetch(string strQuestionId)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetChoiceList", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // This overload differs from the parameterless fetch only by the @QuestionId
                    // filter; both call the same stored procedure.
                    cmd.Parameters.Add(new SqlParameter("@QuestionId", strQuestionId));
                    new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }
        #endregion

        #region Apply Question Template
        /// <summary>
        /// Loads a <see cref="ChoiceList"/> collection from the database
        /// for a Choice Group.
        /// </summary>
        protected void DataPortal_Fetch(Criteria criteria)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetChoiceListOnChoiceGroupId", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@choiceGrpId", criteria.choiceGrpId));
                    new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }



        #endregion
    }
}
