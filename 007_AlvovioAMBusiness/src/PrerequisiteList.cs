using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// List of prerequisites.
    /// </summary>
    [Serializable()]
    public class PrerequisiteList : BusinessListBase<PrerequisiteList, Prerequisite>
    {
        /// <summary>
        /// This removes only the first item whose InternalName matches, using an ordinal,
        /// case-sensitive comparison. The break is required, because changing the list while the
        /// foreach runs would throw. A removed item that was already saved is deleted on the next
        /// save.
        /// </summary>
        public void Remove(string internalName)
        {
            foreach (var preq in this)
            {
                if (preq.InternalName == internalName)
                {
                    Remove(preq);
                    break;
                }
            }
        }
        /// <summary>
        /// This is a linear, case-sensitive scan. A null internalName matches only items whose
        /// InternalName is null.
        /// </summary>
        public bool Contains(string internalName)
        {
            foreach (var preq in this)
            {
                if (preq.InternalName == internalName)
                {
                    return true;
                }
            }
            return false;
        }

        #region Factory Methods
        /// <summary>
        /// Creates a new Prerequisite List.
        /// </summary>
        public static PrerequisiteList NewPrerequisiteList()
        {
            // This creates an empty list. Its children are added through NewPrerequisite and saved
            // together when the list is saved.
            return DataPortal.Create<PrerequisiteList>();
        }

        private PrerequisiteList()
        {
            // prevent direct creation
            var rlce = RaiseListChangedEvents;
            // List-changed events are switched off while the Allow flags are set, so bound
            // controls see no change notifications. The previous setting is then restored.
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = rlce;
        }

        /// <summary>
        /// Loads a PrerequisiteList collection from the database.
        /// </summary>
        protected void DataPortal_Fetch()
        {
            // This parameterless fetch loads every prerequisite and, like the fetch by document or
            // assessment id, requires an administrator or power user.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetPrerequisiteList", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// The reader is disposed when loading ends, even if a row fails to load.
        /// </summary>
        private void LoadCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }
        /// <summary>
        /// Loads all PrerequisiteList collection items from the given SafeDataReader.
        /// </summary>
        /// <param name="dr">The SafeDataReader to use.</param>
        private void Fetch(SafeDataReader dr)
        {
            // Events are suppressed during bulk loading so a bound UI is not refreshed once per
            // row. They are restored to their earlier setting afterwards.
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(Prerequisite.GetPrerequisite(dr));
            }
            RaiseListChangedEvents = rlce;
        }

        #endregion

        #region Data Access - Update
        /// <summary>
        /// Update all changes made to the PrerequisiteList collection
        /// and child Prerequisite objects.
        /// </summary>
        protected override void DataPortal_Update()
        {
            // The authorization check runs before any connection is opened. If it throws, nothing
            // in the list is written.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // Child_Update calls Child_Insert, Child_Update or Child_DeleteSelf on each new,
                // changed or removed Prerequisite.
                Child_Update();
            }
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Loads the prerequisites of a document or assessment from the database.
        /// </summary>
        public static PrerequisiteList GetPrerequisiteList(Guid documentORAssessmentId)
        {
            // The id is passed through the data portal to the DataPortal_Fetch overload that takes
            // a Guid.
            return DataPortal.Fetch<PrerequisiteList>(documentORAssessmentId);
        }

        /// <summary>
        /// Loads the prerequisites of a document or assessment from the database.
        /// </summary>
        protected void DataPortal_Fetch(Guid documentORAssessmentId)
        {
            // Reading prerequisites for a specific document or assessment requires an
            // administrator or power user.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetPrerequisiteForDocumentOrAssessmentId", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@DocumentOrAssessmentId", documentORAssessmentId).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }
        #endregion

    }
}
