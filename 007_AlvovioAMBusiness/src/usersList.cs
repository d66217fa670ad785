using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Represents a list of users objects.
    /// </summary>
    [Serializable()]
    public class usersList : BusinessListBase<usersList, users>
    {
        #region Business Methods

       /// <summary>
        /// Gets or sets the record count.
        /// </summary>
        /// <value>The record count.</value>
        public int RecordCount
        {
            get;
            private set;
        }

        /// <summary>
        /// Removes a users from the available list.
        /// </summary>
        /// <param name="userGUID">GUID of the users to be removed.</param>
        public void Remove(Guid userGUID)
        {
            foreach (users users in this)
            {
                if (users.UserGUID == userGUID)
                {
                    Remove(users);
                    break;
                }
            }
        }

       /// <summary>
        /// Determines whether a particular users is in the list.
        /// </summary>
        /// <param name="userGUID">GUID of the users to search for.</param>
        /// <returns>Indicates that the users was found in the list.</returns>
        public bool Contains(Guid userGUID)
        {
            foreach (users users in this)
            {
                if (users.UserGUID == userGUID)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Finds the users whose user name or display name matches the given name.
        /// </summary>
        /// <param name="ownerName">The name to search for.</param>
        /// <returns>the users was found in the list or null, if it not.</returns>
        public users GetUserFromName(string ownerName)
        {
            foreach (users users in this)
            {
                // The match ignores case and returns the first user whose UserName or DisplayName
                // equals the name. With no match the result is null.
                if((string.Compare(ownerName, users.UserName, true) == 0) ||
                        (string.Compare(ownerName, users.DisplayName, true)==0))
                    return users;
            }
            return null;
        }

        /// <summary>
        /// Determines whether a particular users, which has been marked for deletion, is in the list.
        /// </summary>
        /// <param name="userGUID">GUID of the users to search for.</param>
        /// <returns>Indicates whether the users was found in the list.</returns>
        public bool ContainsDeleted(Guid userGUID)
        {
            foreach (users users in DeletedList)
            {
                if (users.UserGUID == userGUID)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Factory Methods

        public static usersList NewusersList()
        {
            return Csla.DataPortal.Create<usersList>();
        }
        /// <summary>
        /// Factory method. Loads a <see cref="usersList"/> collection.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="users"/> collection.</returns>
        public static usersList GetusersList()
        {
            return Csla.DataPortal.Fetch<usersList>();
        }
        /// <summary>
        /// Factory method. Loads a <see cref="usersList"/> collection.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="users"/> collection.</returns>
        public static usersList GetusersList(GetUsersListCriteria criteria)
        {
            // Checked on the client so that bad criteria fail before any data portal call is made.
            if (criteria == null)
            {
                // Handle null criteria condition
                string errormsg = "Null criteria received to get user list";
                Logger.Instance.Error(errormsg);
                throw new Exception(errormsg);
            }

            // Both query types filter by assessment, so an empty Guid is rejected rather than
            // sent.
            if (criteria.ID == Guid.Empty)
            {
                // Handle empty ID condition
                string errormsg = "AssessmentID received to get user list is empty ";
                Logger.Instance.Error(errormsg);
                throw new Exception(errormsg);
            }

            return Csla.DataPortal.Fetch<usersList>(criteria);
        }

        #endregion

        #region Constructors
        private usersList()
        {

            bool old = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = old;
        }
        #endregion

        #region Data Access Portal

        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetusersList", mgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    this.LoadCollection(cmd);
                }
            }
        }

        protected void DataPortal_Fetch(GetUsersListCriteria criteria)
        {
            // Reset first so that a failed or non-paged query reports 0 instead of a stale count.
            RecordCount = 0;
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // The command text and type are left to SetUserListCommand, which chooses the
                // procedure from criteria.Type.
                using (SqlCommand cmd = SQLHelper.GetCommand())
                {
                    cmd.Connection = mgr.Connection;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    this.SetUserListCommand(cmd, criteria);
                }
            }
        }

        /// <summary>
        /// Loads a <see cref="usersList"/> collection.
        /// </summary>
        /// <param name="cmd">The command object.</param>
        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }


        private void SetUserListCommand(SqlCommand cmd, GetUsersListCriteria criteria)
        {
            switch (criteria.Type)
            {
                case GetUsersListCriteriaType.AssessmentSchedule:
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[RAM].[GetusersForAssessmentSchedule]";
                    cmd.Parameters.AddWithValue("@AssessmentID", criteria.ID).DbType = System.Data.DbType.Guid;
                    // A null or empty filter is sent as NULL, so the procedure gets one value
                    // meaning no filter.
                    cmd.Parameters.AddWithValue("@FilterCondition", (!string.IsNullOrEmpty(criteria.FilterCondition)) ? criteria.FilterCondition : (object)DBNull.Value).DbType = System.Data.DbType.String;
                    // PageNumber and PageSize are passed through as given, with no range check.
                    cmd.Parameters.AddWithValue("@PageNumber", criteria.PageNumber).DbType = System.Data.DbType.Int32;
                    cmd.Parameters.AddWithValue("@PageSize", criteria.PageSize).DbType = System.Data.DbType.Int32;
                    // The procedure's return value carries the total record count, not a status
                    // code.
                    SqlParameter returnValue = cmd.Parameters.Add("@Return_Value", (object)System.Data.DbType.Int32);
                    returnValue.Direction = System.Data.ParameterDirection.ReturnValue;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, criteria.ID);

                    //Load the collection
                    LoadCollection(cmd);

                    //get the records count if any
                    RecordCount = int.Parse(cmd.Parameters["@Return_Value"].Value.ToString());
                    break;
                // This query sends no filter or paging parameters, so the whole list for the
                // assessment comes back at once.
                case GetUsersListCriteriaType.AssessmentSent:
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[RAM].[GetusersForAssessmentSent]";
                    cmd.Parameters.AddWithValue("@AssessmentID", criteria.ID).DbType = System.Data.DbType.Guid;
                
                    //Load the collection
                    LoadCollection(cmd);
                    break;
                // An enum value outside the two handled types is logged and raised as an error
                // rather than returning an empty list.
                default:
                    string errormsg = "Invalid criteria received for users list";
                    Logger.Instance.Error(errormsg);
                    throw new Exception(errormsg);
            }
        }

        /// <summary>
        /// Loads a <see cref="usersList"/> collection from the database.
        /// </summary>
        /// <param name="dr">The SafeDataReader to use.</param>
        private void Fetch(SafeDataReader dr)
        {
            bool old = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(users.Getusers(dr));
            }
            RaiseListChangedEvents = old;
        }

        /// <summary>
        /// The outer SqlConnectionManager keeps a single connection open for all of the child
        /// updates.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (var mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }

        #endregion

        /// <summary>
        /// Criteria to retrieve users list
        /// </summary>
        [Serializable]
        public class GetUsersListCriteria
        {
            public GetUsersListCriteria()
            {
            }

            public Guid ID
            {
                get;
                set;
            }

            public GetUsersListCriteriaType Type
            {
                get;
                set;
            }

            public string FilterCondition
            {
                get;
                set;
            }

            /// <summary>
            /// Used only by the AssessmentSchedule query.
            /// </summary>
            public int PageSize
            {
                get;
                set;
            }


            public int PageNumber
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Enum to describe what type of users list needed
        /// </summary>
        [Serializable]
        public enum GetUsersListCriteriaType
        {
            AssessmentSchedule,
            AssessmentSent
        }

    }
    
}
