/*
 * Editable list of VariableType items, created or fetched through DataPortal. Fetch runs the
 * stored procedure RAM.GetVariableTypeList and adds one item per row with list-changed events
 * turned off. Update first requires an admin or power user, then saves the items through
 * Child_Update. Helper methods find an item by its byte Id in the live list or in DeletedList.
 */
using System;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlClient;

using Csla;
using Csla.Data;
namespace Alvovio.AM.Business
{
    [Serializable()]
    public class VariableTypeList : BusinessListBase<VariableTypeList, VariableType>
    {
        /// <summary>
        /// Removes only the first matching item. The break is needed because the list must not keep
        /// being enumerated after it has changed.
        /// </summary>
        public void Remove(byte id)
        {
            foreach (var variableType in this)
            {
                if (variableType.Id == id)
                {
                    this.Remove(variableType);
                    break;
                }
            }
        }

        public bool Contains(byte id)
        {
            foreach (var variableType in this)
            {
                if (variableType.Id == id)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Removed items that were already saved move into DeletedList, which this searches;
        /// Contains looks only at live items.
        /// </summary>
        public bool ContainsDeleted(byte id)
        {
            foreach (var variableType in DeletedList)
            {
                if (variableType.Id == id)
                    return true;
            }
            return false;
        }

        public static VariableTypeList NewVariableTypeList()
        {
            return DataPortal.Create<VariableTypeList>();
        }

        public static VariableTypeList GetVariableTypeList()
        {
            return DataPortal.Fetch<VariableTypeList>();
        }

        /// <summary>
        /// Private, so instances come only from the factory methods. Events are off while the flags
        /// are set, and the previous setting is then restored.
        /// </summary>
        private VariableTypeList()
        {
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;

            RaiseListChangedEvents = rlce;
        }
        protected void DataPortal_Fetch()
        {
            // The connection and command are disposed when the fetch ends, so every row must be
            // read inside these blocks.
            using (var conMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetVariableTypeList", conMgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                        var args = new DataPortalHookArgs(cmd);
                        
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
            // Suppresses a change notice per row during the bulk load, then restores the earlier
            // setting rather than forcing it on.
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(VariableType.GetVariableType(dr));
            }

            RaiseListChangedEvents = rlce;
        }

        protected override void DataPortal_Update()
        {
            // The authorization check runs before any connection is opened, so a caller who is not
            // allowed stops here without touching the database.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var conMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }
    }
}
