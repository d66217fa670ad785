/*
 * Loads a read-only list of a user's invitations past their due date from
 * RAM.GetInvitationsPastDueDateForUser. GetInvitationsPastDueDateList sends an
 * InvitationsPastDueDateForUserCriteria through the CSLA data portal to DataPortal_Fetch. That
 * method binds the user, a date and a row limit, and reads each row into an InvitationsPastDueDate
 * item with a GUID, name, optional assessment type and overdue day count. It then stores the
 * procedure's return value in TotalCount once the reader is closed.
 */
using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// This class implements invitations past due date object.
    /// </summary>
    [Serializable()]
    public class InvitationsPastDueDate : ReadOnlyBase<InvitationsPastDueDate>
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
        /// Gets the Overdue Days.
        /// </summary>
        /// <value>The Overdue Days.</value>
        public int OverdueDays { get; private set; }
        
        #endregion

        #region Data Access Portal

        /// <summary>
        /// Loads a InvitationsPastDueDate object from the database.
        /// </summary>
        /// <param name="dr">Sqldatareader.</param>
        internal static InvitationsPastDueDate GetInvitationsPastDueDate(SafeDataReader dr)
        {
            // Items exist only through this factory, each copied from the row the reader is on.
            InvitationsPastDueDate invitationsPastDueDate = new InvitationsPastDueDate();
            invitationsPastDueDate.Fetch(dr);
            return invitationsPastDueDate;
        }

        private InvitationsPastDueDate() { }
        /// <summary>
        /// Loads a invitationsPastDueDate object from the data source.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            // Each of these four columns is fetched by name, so the result set must supply them
            // all.
            InvitationGUID = dr.GetGuid("InvitationGUID");
            InvitationName = dr.GetString("InvitationName");
            // The unboxing cast requires a byte (SQL tinyint) column value; any other boxed type
            // raises InvalidCastException.
            AssessmentType = (Byte?)dr.GetValue("AssessmentType");
            // OverdueDays is read as an int exactly as the procedure returns it; no date
            // arithmetic happens here.
            OverdueDays = dr.GetInt32("OverdueDays");

            var args = new DataPortalHookArgs(dr);
        }
        #endregion
    } // End of class

    /// <summary>
    /// invitationsPastDueDateList
    /// </summary>
    [Serializable()]
    public class InvitationsPastDueDateList : ReadOnlyListBase<InvitationsPastDueDateList, InvitationsPastDueDate>
    {
        #region Properties

        /// <summary>
        /// Gets the procedure's return value, not the row count: with 2 rows read and a return of
        /// 9, Count is 2 and TotalCount 9.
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
        /// Returns true at the first item whose GUID matches; false when none does.
        /// </summary>
        public bool Contains(Guid invitationGUID)
        {
            foreach (InvitationsPastDueDate invitationsPastDueDate in this)
            {
                if (invitationsPastDueDate.InvitationGUID == invitationGUID)
                {
                    return true;
                }
            }
            return false;
        }

        public static InvitationsPastDueDateList GetInvitationsPastDueDateList(InvitationsPastDueDateForUserCriteria criteria)
        {
            return DataPortal.Fetch<InvitationsPastDueDateList>(criteria);
        }

        #endregion

        #region Constructor
        private InvitationsPastDueDateList() 
        {
            // The earlier raising flag is kept so clearing the Allow flags triggers no reset
            // notification and leaves the setting as it was.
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
        /// Runs in the calling process rather than on a remote data portal server.
        /// </summary>
        [RunLocal]
        protected void DataPortal_Fetch(InvitationsPastDueDateForUserCriteria criteria)
        {
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetInvitationsPastDueDateForUser", connectionManager.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserSid", criteria.UserSid).DbType = System.Data.DbType.String;
                    // The date comes from the criteria, not from the database clock, so callers
                    // decide what counts as now.
                    cmd.Parameters.AddWithValue("@CurrentDate", criteria.CurrentDateTime).DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@NoOfRowsToGet", criteria.NoOfRecordsToGet).DbType = System.Data.DbType.Int32;
                    // The procedure's RETURN value is readable here only after the reader is
                    // disposed.
                    SqlParameter returnParameter = cmd.Parameters.Add("RETURN_VALUE", System.Data.SqlDbType.Int);
                    returnParameter.Direction = System.Data.ParameterDirection.ReturnValue;

                    var args = new DataPortalHookArgs(cmd);
                    // LoadCollection closes the reader before the return value is read on the next
                    // step, and that order must stay.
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
            // Clears read-only mode for the loop, since a read-only list rejects Add, and sets it
            // again at the end.
            IsReadOnly = false;
            bool raiseEvents = RaiseListChangedEvents;
            // Stops per-row list-changed events; the caller's earlier setting comes back after
            // loading.
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(InvitationsPastDueDate.GetInvitationsPastDueDate(dr));
            }
            RaiseListChangedEvents = raiseEvents;
            IsReadOnly = true;
        }
        #endregion

        #region Criteria

        /// <summary>
        /// Serializable argument carrier for the data portal; the constructor order is user, date,
        /// row limit.
        /// </summary>
        [Serializable()]
        public class InvitationsPastDueDateForUserCriteria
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


            public InvitationsPastDueDateForUserCriteria(String userSid, DateTime currentDateTime, int noOfRecordsToGet)
            {
                _userSid = userSid;
                _currentDateTime = currentDateTime;
                _noOfRecordsToGet = noOfRecordsToGet;
            }
        }  
        #endregion
    }  // End of class
}
