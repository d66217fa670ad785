/*
 * Fetches a read-only list of a user's invitations nearing their due date from
 * RAM.GetInvitationsReachingDueDateForUser. The static factory sends an
 * InvitationsReachingDueDateForUserCriteria through the CSLA data portal to DataPortal_Fetch. That
 * method binds four parameters and reads each row into an InvitationsReachingDueDate item carrying
 * remaining days, progress percent and a delegated flag. Once the reader has closed, it saves the
 * procedure's return value in TotalCount. The criteria constructor takes its two int values in a
 * different order from the last-accessed criteria.
 */
using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// This class implements invitations reaching due date object.
    /// </summary>
    [Serializable()]
    public class InvitationsReachingDueDate : ReadOnlyBase<InvitationsReachingDueDate>
    {

        #region Properties

        /// <summary>
		/// Gets the Inviatation GUID.
		/// </summary>
		/// <value>The Inviatation GUID.</value>
		public Guid InvitationGUID { get; private set; }

        /// <summary>
        /// Gets the Invitation Name.
        /// </summary>
        /// <value>The Invitation Name.</value>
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

        /// <summary>
        /// Gets the Progress Percent.
        /// </summary>
        /// <value>The Progress Percent.</value>
        public int ProgressPercent { get; private set; }


        /// <summary>
        /// Gets the Is delegated or not
        /// </summary>
        /// <value>Is delegated or not.</value>
        public bool IsDelegated { get; private set; }

        #endregion

        #region Data Access Portal

        /// <summary>
        /// Loads a InvitationsReachingDueDate object from the database.
        /// </summary>
        /// <param name="dr">Sqldatareader.</param>
        internal static InvitationsReachingDueDate GetInvitationsReachingDueDate(SafeDataReader dr)
        {
            // The private constructor leaves this factory as the only way to make an item, always
            // from the reader's current row.
            InvitationsReachingDueDate invitationsReachingDueDate = new InvitationsReachingDueDate();
            invitationsReachingDueDate.Fetch(dr);
            return invitationsReachingDueDate;
        }

        private InvitationsReachingDueDate() { }
        /// <summary>
        /// Loads a InvitationsReachingDueDate object from the data source.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            // All six column names must be in the result set, because each is read by name.
            InvitationGUID = dr.GetGuid("InvitationGUID");
            InvitationName = dr.GetString("InvitationName");
            // The column value is unboxed, so it must be a byte (SQL tinyint); other boxed types
            // throw InvalidCastException.
            AssessmentType = (Byte?)dr.GetValue("AssessmentType");
            RemainingDays = dr.GetInt32("RemainingDays");
            ProgressPercent = dr.GetInt32("ProgressPercent");
            // GetBoolean expects a SQL bit column for IsDelegated.
            IsDelegated = dr.GetBoolean("IsDelegated");

            var args = new DataPortalHookArgs(dr);
        }
        #endregion
    } // End of class

    /// <summary>
    /// InvitationsReachingDueDateList
    /// </summary>
    [Serializable()]
    public class InvitationsReachingDueDateList : ReadOnlyListBase<InvitationsReachingDueDateList, InvitationsReachingDueDate>
    {
        #region Properties

        /// <summary>
        /// Stores the procedure's return value after loading. For example, with NoOfRowsToGet 5, a
        /// reader yielding 5 rows and a return of 30, Count is 5 and TotalCount 30.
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
        /// Linear GUID lookup; the first match returns true, and no match or an empty list gives
        /// false.
        /// </summary>
        public bool Contains(Guid invitationGUID)
        {
            foreach (InvitationsReachingDueDate invitationsReachingDueDate in this)
            {
                if (invitationsReachingDueDate.InvitationGUID == invitationGUID)
                {
                    return true;
                }
            }
            return false;
        }

        public static InvitationsReachingDueDateList GetInvitationsReachingDueDateList(InvitationsReachingDueDateForUserCriteria criteria)
        {
            return DataPortal.Fetch<InvitationsReachingDueDateList>(criteria);
        }

        #endregion

        #region Constructor
        private InvitationsReachingDueDateList() 
        {
            // Holding back list-changed events while the Allow flags are cleared avoids reset
            // notifications, and the earlier setting is restored.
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
        /// The fetch runs in the caller's process, not through a remote data portal.
        /// </summary>
        [RunLocal]
        protected void DataPortal_Fetch(InvitationsReachingDueDateForUserCriteria criteria)
        {
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetInvitationsReachingDueDateForUser", connectionManager.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserSid", criteria.UserSid).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@CurrentDate", criteria.CurrentDateTime).DbType = System.Data.DbType.DateTime;
                    // Sends the day window from the criteria; it pairs with @CurrentDate, which
                    // the caller also supplies.
                    cmd.Parameters.AddWithValue("@NoOfDaysBeforeDueDate", criteria.NoOfDaysBeforeDueDate).DbType = System.Data.DbType.Int32;
                    cmd.Parameters.AddWithValue("@NoOfRowsToGet", criteria.NoOfRecordsToGet).DbType = System.Data.DbType.Int32;
                    // Receives the procedure's RETURN value, filled only after the reader below is
                    // closed.
                    SqlParameter returnParameter = cmd.Parameters.Add("RETURN_VALUE", System.Data.SqlDbType.Int);
                    returnParameter.Direction = System.Data.ParameterDirection.ReturnValue;

                    var args = new DataPortalHookArgs(cmd);
                    // Loading finishes and the reader is disposed before the return value is read,
                    // so this call must come before the assignment.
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
            // Lifts read-only mode only while rows are added, because Add is refused on a
            // read-only list.
            IsReadOnly = false;
            bool raiseEvents = RaiseListChangedEvents;
            // Avoids one list-changed event per row; the previous raising state is restored after
            // the loop.
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(InvitationsReachingDueDate.GetInvitationsReachingDueDate(dr));
            }
            RaiseListChangedEvents = raiseEvents;
            IsReadOnly = true;
        }
        #endregion

        #region Criteria

        /// <summary>
        /// Serializable so it can be passed through the data portal; values are set once in the
        /// constructor.
        /// </summary>
        [Serializable()]
        public class InvitationsReachingDueDateForUserCriteria
        {
            private string _userSid;
            private DateTime _currentDateTime;
            private int _noOfRecordsToGet;
            private int _noOfDaysBeforeDueDate;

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

            public int NoOfDaysBeforeDueDate
            {
                get { return _noOfDaysBeforeDueDate; }
            }

            public InvitationsReachingDueDateForUserCriteria(String userSid, DateTime currentDateTime, 
                                                              int noOfRecordsToGet, int noOfDaysBeforeDueDate)
            {
                _userSid = userSid;
                _currentDateTime = currentDateTime;
                _noOfRecordsToGet = noOfRecordsToGet;
                _noOfDaysBeforeDueDate = noOfDaysBeforeDueDate;
            }
        }  
        #endregion
    }  // End of class
}
