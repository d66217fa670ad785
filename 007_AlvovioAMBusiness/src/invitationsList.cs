/*
 * Editable collection of invitations children that can be fetched, changed and saved through the
 * CSLA data portal. GetinvitationsList reaches DataPortal_Fetch, which loads every row of
 * RAM.GetinvitationsList. DataPortal_Update saves children through Child_Update, and both paths
 * first call ValidateHelper.AuthorizeAdminOrPowerUsers before opening a connection. Lookups by
 * GUID cover both live items and removed ones awaiting deletion, and a static check asks a
 * database function whether an invitation name exists.
 */
using System;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    /// <remarks>
    /// This class is a collection of invitations business objects.
    /// </remarks>
	[Serializable()] 
	public class invitationsList : BusinessListBase<invitationsList, invitations>
	{

        /// <summary>
        /// Removes only the first item with this GUID; no match leaves the list unchanged.
        /// </summary>
        public void Remove(Guid invitationGUID)
        {
            foreach (invitations inv in this)
            {
                if (inv.InvitationGUID == invitationGUID)
                {
                    Remove(inv);
                    // Removing an item during foreach changes the collection, so the loop must
                    // stop here or the next step would throw InvalidOperationException.
                    break;
                }
            }
        }

        /// <summary>
        /// This function returns whether the passed in invitation exists in this invitations list
        /// </summary>
        /// <param name="invitationGUID">Invitation Guid</param>
        /// <returns>true/false</returns>
        public bool Contains(Guid invitationGUID)
        {
            foreach (invitations inv in this)
            {
                if (inv.InvitationGUID == invitationGUID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This function returns whether the passed in invitation was removed from this invitations list
        /// </summary>
        /// <param name="invitationGUID">Invitation Guid</param>
        /// <returns>true/false</returns>
        public bool ContainsDeleted(Guid invitationGUID)
        {
            // DeletedList is the CSLA base class's list of removed children awaiting deletion on
            // save; this searches it, not the live items.
            foreach (invitations inv in DeletedList)
            {
                if (inv.InvitationGUID == invitationGUID)
                {
                    return true;
                }
            }
            return false;
        }

        public static invitationsList NewinvitationsList()
        {
            // Create gives a new list through the data portal; Fetch, below, loads it from the
            // database instead.
            return DataPortal.Create<invitationsList>();
        }

        public static invitationsList GetinvitationsList()
        {
            return DataPortal.Fetch<invitationsList>();
        }

        private invitationsList()
        {
            bool raiseListChangedEvents = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            // All three flags are true, making the list editable through binding, unlike the
            // read-only lists.
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = raiseListChangedEvents;
        }

        protected void DataPortal_Fetch()
        {
            // Called before the connection opens, so no database work happens unless this check
            // returns normally.
            ValidateHelper.AuthorizeAdminOrPowerUsers();

			using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (System.Data.SqlClient.SqlCommand cmd = SQLHelper.GetCommand("RAM.GetinvitationsList", connectionManager.Connection))
				{
					cmd.CommandType = System.Data.CommandType.StoredProcedure;
				    var args = new DataPortalHookArgs(cmd);
					LoadCollection(cmd);
				}
			}
		}

		private void LoadCollection(System.Data.SqlClient.SqlCommand cmd)
		{
				using (var dr = new SafeDataReader(cmd.ExecuteReader()))
				{
					Fetch(dr);
				}
		}

        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

			using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))		
			{
				// Child_Update runs inside the using block, so the connection manager stays open
				// while each child saves.
				base.Child_Update();
			}
		}
        
        private void Fetch(SafeDataReader dr)
        {
            // No IsReadOnly toggle is needed, because an editable list accepts Add; only
            // list-changed events are held back and then restored.
            bool raiseEvents = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(invitations.Getinvitations(dr));
            }
            RaiseListChangedEvents = raiseEvents;
        }

        public static bool IsInvitationExists(String name)
        {
            // Null, empty or whitespace-only names throw before any database call.
            if (string.IsNullOrWhiteSpace(name))
                throw new Exception("Invalid invitation title provided");

            String newName = OcilHelper.ReplaceSqlChars(name);

            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // The name is sent as the parameter @InvitationName to the scalar function rather
                // than placed in the SQL text.
                using (System.Data.SqlClient.SqlCommand cmd = SQLHelper.GetCommand("select [RAM].[IsInvitationExists](@InvitationName)", connectionManager.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("@InvitationName", newName).DbType = System.Data.DbType.String;
                    // The function's result must be an int for the cast. 0 maps to false, and any
                    // other value, such as 1 or 2, falls through to true.
                    int result = (int)cmd.ExecuteScalar();
                    if (result == 0)
                        return false;
                }
            }
            return true;
        }
    } // End of class
}
