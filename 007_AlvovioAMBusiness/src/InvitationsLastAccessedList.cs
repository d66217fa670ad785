/*
 * Loads a read-only list of invitations for one user from the stored procedure
 * RAM.GetInvitationsLastAccessedByUser. A caller builds an InvitationsLastAccessedForUserCriteria
 * and passes it to GetInvitationsLastAccessedList, which goes through the CSLA data portal to
 * DataPortal_Fetch. That method binds the criteria to procedure parameters and turns every result
 * row into an InvitationsLastAccessed item via LoadCollection and Fetch. Once the rows are read,
 * it stores the procedure's return value in TotalCount. Items cannot change after loading, and the
 * list accepts Add only while its Fetch loop runs.
 */
using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// This class implements InvitationsLastAccessed object.
    /// </summary>
    [Serializable()]
    public class InvitationsLastAccessed : ReadOnlyBase<InvitationsLastAccessed>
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
        /// Loads a InvitationsLastAccessed object from the database.
        /// </summary>
        /// <param name="dr">Sqldatareader.</param>
        internal static InvitationsLastAccessed GetInvitationsLastAccessed(SafeDataReader dr)
        {
            // Items are built only through this factory and the private constructor, so each one
            // comes from a reader row that the list's Read loop has already positioned.
            InvitationsLastAccessed invitationsLastAccessed = new InvitationsLastAccessed();
            invitationsLastAccessed.Fetch(dr);
            return invitationsLastAccessed;
        }

        private InvitationsLastAccessed() { }
        /// <summary>
        /// Loads a InvitationsLastAccessed object from the data source.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            // Columns are read by name, so the result set must carry all six of these column
            // names; their order in the result set does not matter.
            InvitationGUID = dr.GetGuid("InvitationGUID");
            InvitationName = dr.GetString("InvitationName");
            // GetValue returns the boxed column value and the cast unboxes it, so the column's CLR
            // type must be byte (SQL tinyint); a boxed value of any other type fails with
            // InvalidCastException.
            AssessmentType = (Byte?)dr.GetValue("AssessmentType");
            RemainingDays = dr.GetInt32("RemainingDays");
            ProgressPercent = dr.GetInt32("ProgressPercent");
            IsDelegated = dr.GetBoolean("IsDelegated");

            var args = new DataPortalHookArgs(dr);
        }
        #endregion
    } // End of class

    /// <summary>
    /// InvitationsLastAccessedList
    /// </summary>
    [Serializable()]
    public class InvitationsLastAccessedList : ReadOnlyListBase<InvitationsLastAccessedList, InvitationsLastAccessed>
    {
        #region Properties

        /// <summary>
        /// Holds the procedure's return value from the last DataPortal_Fetch and is unrelated to
        /// Count. For example, if the reader yields 3 rows and the procedure returns 10, Count is 3
        /// and TotalCount is 10; before any fetch it is 0.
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
        /// Method to check if a particular invitation guid exists in the list of invitations last accessed
        /// </summary>
        /// <param name="invitationGUID">Invitation Guid</param>
        /// <returns>true/false</returns>
        public bool Contains(Guid invitationGUID)
        {
            // Linear scan by GUID that stops at the first match; an empty list returns false.
            foreach (InvitationsLastAccessed invitationsLastAccessed in this)
            {
                if (invitationsLastAccessed.InvitationGUID == invitationGUID)
                {
                    return true;
                }
            }
            return false;
        }

        public static InvitationsLastAccessedList GetInvitationsLastAccessedList(InvitationsLastAccessedForUserCriteria criteria)
        {
            // The data portal creates the list through the private constructor and calls the
            // DataPortal_Fetch overload whose parameter type matches this criteria type.
            return DataPortal.Fetch<InvitationsLastAccessedList>(criteria);
        }

        #endregion

        #region Constructor
        private InvitationsLastAccessedList() 
        {
            // Raising is turned off while the Allow flags change, because a binding list raises a
            // list-changed reset each time one of these flags is set; afterwards the previous
            // value is put back rather than forced to true.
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
        /// RunLocal makes the data portal run this fetch in the calling process rather than on a
        /// remote data portal server.
        /// </summary>
        [RunLocal]
        protected void DataPortal_Fetch(InvitationsLastAccessedForUserCriteria criteria)
        {
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetInvitationsLastAccessedByUser", connectionManager.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // AddWithValue infers a type from the value, and the DbType assigned right
                    // after overrides it; each name must match a parameter of the procedure.
                    cmd.Parameters.AddWithValue("@UserSid", criteria.UserSid).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@CurrentDate", criteria.CurrentDateTime).DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@NoOfDaysBeforeLastAccess", criteria.NoOfDaysBeforeLastAccess).DbType = System.Data.DbType.Int32;
                    cmd.Parameters.AddWithValue("@NoOfRowsToGet", criteria.NoOfRecordsToGet).DbType = System.Data.DbType.Int32;
                    // A ReturnValue-direction parameter captures the procedure's RETURN value,
                    // which is separate from the rows it selects.
                    SqlParameter returnParameter = cmd.Parameters.Add("RETURN_VALUE", System.Data.SqlDbType.Int);
                    returnParameter.Direction = System.Data.ParameterDirection.ReturnValue;

                    var args = new DataPortalHookArgs(cmd);
                    // LoadCollection disposes the reader before the return value is read below;
                    // ADO.NET fills return and output parameters only once the reader is closed,
                    // so moving the read above this call would see no value.
                    LoadCollection(cmd);

                    // Set only after every row has loaded, so an exception during loading leaves
                    // TotalCount at its earlier value.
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
            // ReadOnlyListBase rejects Add while IsReadOnly is true, so the flag is lifted only
            // for this loop and set again after it.
            IsReadOnly = false;
            bool raiseEvents = RaiseListChangedEvents;
            // Suppresses one list-changed notification per added row; the caller's setting is
            // restored after the loop.
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(InvitationsLastAccessed.GetInvitationsLastAccessed(dr));
            }
            RaiseListChangedEvents = raiseEvents;
            IsReadOnly = true;
        }
        #endregion

        #region Criteria

        /// <summary>
        /// Serializable so the criteria can travel through the data portal; its values are fixed by
        /// the constructor and exposed only through getters.
        /// </summary>
        [Serializable()]
        public class InvitationsLastAccessedForUserCriteria
        {
            private string _userSid;
            private DateTime _currentDateTime;
            private int _noOfRecordsToGet;
            private int _noOfDaysBeforeLastAccess;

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

            public int NoOfDaysBeforeLastAccess
            {
                get { return _noOfDaysBeforeLastAccess; }
            }

            /// <summary>
            /// The argument order is user, date, days before last access, then rows to get. Both
            /// trailing ints share a type, so swapping them still compiles but sends each value to
            /// the other procedure parameter.
            /// </summary>
            public InvitationsLastAccessedForUserCriteria(String userSid, DateTime currentDateTime,
                                                          int noOfDaysBeforeLastAccess, int noOfRecordsToGet)
            {
                _userSid = userSid;
                _currentDateTime = currentDateTime;
                _noOfDaysBeforeLastAccess = noOfDaysBeforeLastAccess;
                _noOfRecordsToGet = noOfRecordsToGet;
            }
        }  
        #endregion
    }  // End of class
}
