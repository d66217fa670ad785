/*
 * Builds a read-only list of resent invitations for one user from RAM.GetInvitationsResentForUser.
 * The static factory passes an InvitationsResentForUserCriteria through the CSLA data portal to
 * DataPortal_Fetch. That method sends only the user and a row limit, converts each result row into
 * an InvitationsResent item holding a GUID, name, optional expiration date and optional comments,
 * and records the procedure's return value in TotalCount after the rows are read.
 */
using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// This class implements InvitationsResent object.
    /// </summary>
    [Serializable()]
    public class InvitationsResent : ReadOnlyBase<InvitationsResent>
    {

        #region Properties

        /// <summary>
		/// Gets the invitation GUID.
		/// </summary>
		/// <value>The Invitation GUID.</value>
		public Guid InvitationGUID { get; private set; }

        /// <summary>
        /// Gets the name of the invitation.
        /// </summary>
        /// <value>The name of the invitation.</value>
        public String InvitationName { get; private set; }

        /// <summary>
        /// Gets the Expiration Date.
        /// </summary>
        /// <value>The Expiration Date.</value>
        public Nullable<DateTime> ExpirationDate { get; private set; }

        /// <summary>
        /// Gets the Comments.
        /// </summary>
        /// <value>The Comments.</value>
        public String Comments { get; private set; }
       
        #endregion

        #region Data Access Portal

        /// <summary>
        /// Loads a InvitationsResent object from the database.
        /// </summary>
        /// <param name="dr">Sqldatareader.</param>
        internal static InvitationsResent GetInvitationsResent(SafeDataReader dr)
        {
            // Only this factory builds items, each from the reader's current row.
            InvitationsResent invitationsResent = new InvitationsResent();
            invitationsResent.Fetch(dr);
            return invitationsResent;
        }

        private InvitationsResent() { }
        /// <summary>
        /// Loads a InvitationsResent object from the data source.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            InvitationGUID = dr.GetGuid("InvitationGUID");
            InvitationName = dr.GetString("InvitationName");
            // The cast unboxes the column value, so the column must hold a DateTime (SQL datetime
            // type).
            ExpirationDate = (DateTime?)dr.GetValue("ExpirationDate");
            // A NULL Comments column becomes a null string instead of going through GetString.
            Comments = (!dr.IsDBNull("Comments")) ? dr.GetString("Comments") : null;

            var args = new DataPortalHookArgs(dr);
        }
        #endregion
    } // End of class

    /// <summary>
    /// InvitationsResentList
    /// </summary>
    [Serializable()]
    public class InvitationsResentList : ReadOnlyListBase<InvitationsResentList, InvitationsResent>
    {
        #region Properties

        /// <summary>
        /// Set from the procedure's return value after loading; it differs from Count, e.g. 4 items
        /// read with a return value of 12 give Count 4 and TotalCount 12.
        /// </summary>
        private int _totalCount;
        public int TotalCount
        {
            get
            {
                return _totalCount;
            }
        }

        /// <summary>
        /// Sequential GUID search returning at the first hit; false for no match or an empty list.
        /// </summary>
        public bool Contains(Guid invitationGUID)
        {
            foreach (InvitationsResent invitationsResent in this)
            {
                if (invitationsResent.InvitationGUID == invitationGUID)
                {
                    return true;
                }
            }
            return false;
        }

        public static InvitationsResentList GetInvitationsResentList(InvitationsResentForUserCriteria criteria)
        {
            return DataPortal.Fetch<InvitationsResentList>(criteria);
        }

        #endregion

        #region Constructor
        private InvitationsResentList() 
        {
            // Raising is turned off while AllowNew, AllowEdit and AllowRemove are cleared, so
            // binding clients get no reset events from construction.
            bool raiseListChangedEvents = RaiseListChangedEvents; 
            RaiseListChangedEvents = false; 
            AllowNew = false; 
            AllowEdit = false; 
            AllowRemove = false; 
            RaiseListChangedEvents = raiseListChangedEvents;
        }
        #endregion

        #region DataAccess Portal

        /// <summary>
        /// Executes in the caller's process rather than through a remote data portal.
        /// </summary>
        [RunLocal]
        protected void DataPortal_Fetch(InvitationsResentForUserCriteria criteria)
        {
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetInvitationsResentForUser", connectionManager.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Only two parameters are sent here: no date is passed, unlike the other
                    // per-user lists.
                    cmd.Parameters.AddWithValue("@UserSid", criteria.UserSid).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@NoOfRowsToGet", criteria.NoOfRecordsToGet).DbType = System.Data.DbType.Int32;
                    // The procedure's RETURN value lands in this parameter once the reader below
                    // has been closed.
                    SqlParameter returnParameter = cmd.Parameters.Add("RETURN_VALUE", System.Data.SqlDbType.Int);
                    returnParameter.Direction = System.Data.ParameterDirection.ReturnValue;

                    var args = new DataPortalHookArgs(cmd);
                    // Rows are loaded and the reader disposed before the return value is read;
                    // swapping these steps would read the value too early.
                    LoadCollection(cmd);

                    _totalCount = (int)returnParameter.Value;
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
            // Add is blocked on a read-only list, so the flag is cleared for the loop and set back
            // afterwards.
            IsReadOnly = false;
            // Holds back a list-changed event per row and restores the earlier raising setting
            // after the loop.
            bool raiseEvents = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(InvitationsResent.GetInvitationsResent(dr));
            }
            RaiseListChangedEvents = raiseEvents;
            IsReadOnly = true;
        }
        #endregion

        #region Criteria

        /// <summary>
        /// Serializable so it can cross the data portal; the constructor takes the user first and
        /// the row limit second.
        /// </summary>
        [Serializable()]
        public class InvitationsResentForUserCriteria
        {
            private string _userSid;
            private int _noOfRecordsToGet;

            public string UserSid
            {
                get { return _userSid; }
            }

            public int NoOfRecordsToGet
            {
                get { return _noOfRecordsToGet; }
            }


            public InvitationsResentForUserCriteria(String userSid, int noOfRecordsToGet)
            {
                _userSid = userSid;
                _noOfRecordsToGet = noOfRecordsToGet;
            }
        }  
        #endregion
    }  // End of class
}
