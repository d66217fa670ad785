/*
 * Fetches a read-only, per-user list of invitations from RAM.GetInvitationsNotAccessedByUser.
 * GetInvitationsNotAccessedList sends an InvitationsNotAccessedForUserCriteria through the CSLA
 * data portal to DataPortal_Fetch. That method passes the user, a date and a row limit to the
 * procedure and reads each row into an InvitationsNotAccessed item through LoadCollection and
 * Fetch. It then keeps the procedure's return value in TotalCount, which is set only after the
 * reader has been closed.
 */
using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// This class implements InvitationsNotAccessed object.
    /// </summary>
    [Serializable()]
    public class InvitationsNotAccessed : ReadOnlyBase<InvitationsNotAccessed>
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
        /// Gets the Assessment Type.
        /// </summary>
        /// <value>The Assessment Type.</value>
        public Nullable< Byte > AssessmentType { get; private set; }

        /// <summary>
        /// Gets the Remaining Days.
        /// </summary>
        /// <value>The Remaining Days.</value>
        public int RemainingDays { get; private set; }
        #endregion

        #region Data Access Portal

        /// <summary>
        /// Loads a InvitationsNotAccessed object from the database.
        /// </summary>
        /// <param name="dr">Sqldatareader.</param>
        internal static InvitationsNotAccessed GetInvitationsNotAccessed(SafeDataReader dr)
        {
            // The only way to create an item: the private constructor blocks direct construction,
            // and Fetch fills the item from the row the reader currently points at.
            InvitationsNotAccessed invitationsNotAccessed = new InvitationsNotAccessed();
            invitationsNotAccessed.Fetch(dr);
            return invitationsNotAccessed;
        }

        private InvitationsNotAccessed() { }
        /// <summary>
        /// Loads a InvitationsNotAccessed object from the data source.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            // All four column names must be present in the procedure's result set, since each is
            // looked up by name.
            InvitationGUID = dr.GetGuid("InvitationGUID");
            InvitationName = dr.GetString("InvitationName");
            // The unboxing cast needs the column to hold a byte (SQL tinyint); any other boxed
            // type throws InvalidCastException.
            AssessmentType = (Byte?)dr.GetValue("AssessmentType");
            RemainingDays = dr.GetInt32("RemainingDays");

            var args = new DataPortalHookArgs(dr);
        }
        #endregion
    } // End of class

    /// <summary>
    /// InvitationsNotAccessedList
    /// </summary>
    [Serializable()]
    public class InvitationsNotAccessedList : ReadOnlyListBase<InvitationsNotAccessedList, InvitationsNotAccessed>
    {
        #region Properties

        /// <summary>
        /// Receives the procedure's return value, not the number of loaded rows. With NoOfRowsToGet
        /// 5 and a return value of 20, Count can be at most 5 while TotalCount is 20.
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
        /// Walks the items in order and returns true at the first GUID match; it returns false when
        /// no item matches or the list is empty.
        /// </summary>
        public bool Contains(Guid invitationGUID)
        {
            foreach (InvitationsNotAccessed invitationsNotAccessed in this)
            {
                if (invitationsNotAccessed.InvitationGUID == invitationGUID)
                {
                    return true;
                }
            }
            return false;
        }

        public static InvitationsNotAccessedList GetInvitationsNotAccessedList(InvitationsNotAccessedForUserCriteria criteria)
        {
            return DataPortal.Fetch<InvitationsNotAccessedList>(criteria);
        }

        #endregion

        #region Constructor
        private InvitationsNotAccessedList() 
        {
            // The previous raising state is saved and restored so setting the three Allow flags
            // produces no list-changed reset events.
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
        /// Runs on the calling side instead of through a remote data portal, so the database must
        /// be reachable from the caller.
        /// </summary>
        [RunLocal]
        protected void DataPortal_Fetch(InvitationsNotAccessedForUserCriteria criteria)
        {
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetInvitationsNotAccessedByUser", connectionManager.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The DbType set after AddWithValue replaces the type inferred from the value;
                    // String maps to an nvarchar parameter.
                    cmd.Parameters.AddWithValue("@UserSid", criteria.UserSid).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@CurrentDate", criteria.CurrentDateTime).DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@NoOfRowsToGet", criteria.NoOfRecordsToGet).DbType = System.Data.DbType.Int32;
                    // Captures the RETURN value of the procedure; it is available only after the
                    // reader is closed.
                    SqlParameter returnParameter = cmd.Parameters.Add("RETURN_VALUE", System.Data.SqlDbType.Int);
                    returnParameter.Direction = System.Data.ParameterDirection.ReturnValue;

                    var args = new DataPortalHookArgs(cmd);
                    // The reader is disposed inside LoadCollection before the return value is read
                    // on the next step, which keeps that order necessary.
                    LoadCollection(cmd);

                    _totalCount = (int) returnParameter.Value;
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
            // Unlocks Add for the load because a read-only list refuses new items; it is locked
            // again once the rows are in.
            IsReadOnly = false;
            bool raiseEvents = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            // An empty result set ends the loop at once, leaving an empty list that is still
            // read-only.
            while (dr.Read())
            {
                this.Add(InvitationsNotAccessed.GetInvitationsNotAccessed(dr));
            }
            RaiseListChangedEvents = raiseEvents;
            IsReadOnly = true;
        }
        #endregion

        #region Criteria

        /// <summary>
        /// Immutable, serializable argument holder for the data portal call; it has no day-count
        /// value, unlike the last-accessed criteria.
        /// </summary>
        [Serializable()]
        public class InvitationsNotAccessedForUserCriteria
        {
            private string _userSid;
            private DateTime _currentDateTime;
            private int _noOfRecordsToGet;

            public string UserSid
            {
                get { return _userSid; }
            }

            public DateTime CurrentDateTime
            {
                get { return _currentDateTime; }
            }

            public int NoOfRecordsToGet
            {
                get { return _noOfRecordsToGet; }
            }


            public InvitationsNotAccessedForUserCriteria(String userSid, DateTime currentDateTime, int noOfRecordsToGet)
            {
                _userSid = userSid;
                _currentDateTime = currentDateTime;
                _noOfRecordsToGet = noOfRecordsToGet;
            }
        }  
        #endregion
    }  // End of class
}
