/*
 * StepList is a CSLA editable list of Step children with factories, small helpers and data access.
 * Fetches run a stored procedure and pass the reader to Fetch, which builds one child per row with
 * Step.GetStep. DataPortal_Update calls the authorization check and then saves the children with
 * Child_Update.
 */
#pragma warning disable 1591
namespace Alvovio.AM.Business
{
  using System;
  using System.Linq;
  using System.Collections.Generic;
  using System.Data.SqlClient;
  using Csla;
  using Csla.Data;

  public partial class StepList : BusinessListBase<StepList, Step>
  {
     #region Factory Methods

        /// <summary>
        /// Removes only the first item, and does nothing on an empty list. The break stops
        /// enumeration right after the removal, since enumerating a list that was just modified
        /// throws.
        /// </summary>
        public void Remove()
        {
            foreach (var item in this)
            {
                this.Remove(item);
                break;
            }
        }

        public bool Contains()
        {
            foreach (var item in this)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// DeletedList holds items removed since the last save, so this reports whether a save
        /// still has deletions to send.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (var item in DeletedList)
            {
                return true;
            }
            return false;
        }

        public static StepList NewStepList()
        {
            return DataPortal.Create<StepList>();
        }

        public static StepList GetStepList()
        {
            return DataPortal.Fetch<StepList>();
        }

        /// <summary>
        /// Event raising is switched off while the Allow flags are set, then restored to its
        /// earlier value.
        /// </summary>
        private StepList()
        { /* require use of factory method */
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = rlce;
        }

        #endregion // Factory Methods

        #region Data Access

        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager connectionMgnr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetStepList", connectionMgnr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Loads the collection from the results of the command.
        /// </summary>
        /// <param name="cmd">Command.</param>
        private void LoadCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// Adds a step for each record of the reader.
        /// </summary>
        /// <param name="dr">Data Source.</param>
        private void Fetch(SafeDataReader dr)
        {
            // List-changed events are suppressed while rows are added and then restored, so
            // listeners get no event for each loaded row.
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(Step.GetStep(dr));
            }
            RaiseListChangedEvents = rlce;
        }

        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager connectionMgnr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // Child_Update runs inside the using block, so the connection manager is still
                // open while each child is saved.
                Child_Update();
            }
        }


        #endregion
    }
  }
#pragma warning restore 1591
