/*
 * Represents one link between an invitation and an asset, made of the two Guids alone, as a CSLA
 * child object held by InvitationAssetMapList. The list builds the existing links from a data
 * reader through GetInvitationAssetMap. Saving the parent drives Child_Insert, Child_Update and
 * Child_DeleteSelf, and each of them runs the admin-or-power-user check, then one stored procedure
 * with both Guids as its only parameters.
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
    public class InvitationAssetMap : BusinessBase<InvitationAssetMap>
    {
        public static readonly PropertyInfo<System.Guid> InvitationIdProperty = RegisterProperty<System.Guid>(p => p.InvitationId, "Invitation Id");
        public System.Guid InvitationId
        {
            get { return GetProperty(InvitationIdProperty); }
            set { SetProperty(InvitationIdProperty, value); }
        }
        public static readonly PropertyInfo<System.Guid> AssetIdProperty = RegisterProperty<System.Guid>(p => p.AssetId, "Asset Id");
        public System.Guid AssetId
        {
            get { return GetProperty(AssetIdProperty); }
            set { SetProperty(AssetIdProperty, value); }
        }


        /// <summary>
        /// Order matters: the object is marked as a child and loaded, then MarkOld leaves it not
        /// new and not dirty, so saving the list skips it unless a property changes later. Rules
        /// are checked last, against the loaded values.
        /// </summary>
        internal static InvitationAssetMap GetInvitationAssetMap(SafeDataReader dr)
        {
            InvitationAssetMap invitationassetmap = new InvitationAssetMap();
            invitationassetmap.MarkAsChild();
            invitationassetmap.Fetch(dr);
            invitationassetmap.MarkOld();
            invitationassetmap.BusinessRules.CheckRules();
            return invitationassetmap;
        }


        /// <summary>
        /// Private, so objects come only from the static loader or from the list. It is marked as a
        /// child because it is saved through its parent, not on its own.
        /// </summary>
        private InvitationAssetMap()
        {
            MarkAsChild();
        }

        

        /// <summary>
        /// Copies only the two Guid columns; no other column is read.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(InvitationIdProperty, dr.GetGuid("InvitationId"));
            LoadProperty(AssetIdProperty, dr.GetGuid("AssetId"));
            var args = new DataPortalHookArgs(dr);
        }



        /// <summary>
        /// Reached through the parent list's save for items that are still new; each item opens its
        /// own connection.
        /// </summary>
        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddInvitationAssetMap", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationId", (ReadProperty(InvitationIdProperty))).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@AssetId", (ReadProperty(AssetIdProperty))).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sends the same two Guids as insert; a link stores no other value.
        /// </summary>
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateInvitationAssetMap", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationId", (ReadProperty(InvitationIdProperty))).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@AssetId", (ReadProperty(AssetIdProperty))).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }

        }

        /// <summary>
        /// Reached for items that were loaded and then removed from the list; the row is given by
        /// the pair of Guids read from the properties.
        /// </summary>
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteInvitationAssetMap", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationId", (ReadProperty(InvitationIdProperty))).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@AssetId", (ReadProperty(AssetIdProperty))).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
