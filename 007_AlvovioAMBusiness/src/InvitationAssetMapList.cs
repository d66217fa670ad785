/*
 * Keeps the full set of invitation-asset links as an editable CSLA list, loaded in one call to
 * RAM.GetInvitationAssetMapList. Removing an item moves it to DeletedList rather than discarding
 * it. Saving the list hands deleted, new and changed children to their own Child_ methods.
 */
using System;
using System.Web;
using System.ServiceModel;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class InvitationAssetMapList : BusinessListBase<InvitationAssetMapList, InvitationAssetMap>
    {
        /// <summary>
        /// Removes only the first link with this invitation, whatever its asset. The break also
        /// ends the enumeration right after the list is modified, which a running foreach cannot
        /// survive. A removed item that was loaded from the database goes to DeletedList, where
        /// ContainsDeleted finds it.
        /// </summary>
        public void Remove(System.Guid InvitationId)
        {
            foreach (InvitationAssetMap item in this)
            {
                if (item.InvitationId == InvitationId)
                {

                    Remove(item);

                    break;
                }
            }
        }

        /// <summary>
        /// Matches on both keys with a linear scan of the current items; DeletedList is not
        /// searched.
        /// </summary>
        public bool Contains(System.Guid InvitationId,System.Guid AssetId)
        {
            foreach (InvitationAssetMap item in this)
            {
                if (item.InvitationId == InvitationId && item.AssetId == AssetId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on the invitation only, over items removed since the last save.
        /// </summary>
        public bool ContainsDeleted(System.Guid InvitationId)
        {
            foreach (InvitationAssetMap item in DeletedList)
            {
                if (item.InvitationId == InvitationId)
                {
                    return true;
                }
            }
            return false;
        }

        #region Factory Methods

        public static InvitationAssetMapList NewInvitationAssetMapList()
        {
            return DataPortal.Create<InvitationAssetMapList>();
        }

        public static InvitationAssetMapList GetInvitationAssetMapList()
        {
            return DataPortal.Fetch<InvitationAssetMapList>();
        }


        /// <summary>
        /// The flags are set with ListChanged events switched off, and the previous setting is
        /// restored afterwards.
        /// </summary>
        private InvitationAssetMapList()
        {
            var saved = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = saved;
        }

        protected void DataPortal_Fetch()
        {
            // The authorization check runs before the whole list is read.
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetInvitationAssetMapList", ctx.Connection))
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


        /// <summary>
        /// Events stay off while the rows are added, so bound controls get no per-row
        /// notifications; the previous setting is restored afterwards.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            var saved = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(InvitationAssetMap.GetInvitationAssetMap(dr));
            }
            RaiseListChangedEvents = saved;
        }


        /// <summary>
        /// Child_Update sends each DeletedList item to Child_DeleteSelf first, then new items to
        /// Child_Insert and changed ones to Child_Update. This manager stays open around that loop,
        /// and each child opens its own.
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
