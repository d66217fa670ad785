/*
 * Loads one stored answer for a test action within a result, keyed by a string test-action id and
 * a result Guid. The public factory checks the criteria and goes through the CSLA data portal to
 * DataPortal_Fetch. That method runs RAM.FetchQuestionResultTestActionDetail and copies the
 * columns through the private Fetch. An internal factory lets the list build a child from a reader
 * that is already on a row, so both paths share one column mapping.
 */
using System;

using Csla;
using Csla.Data;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    #region Criteria

    /// <summary>
    /// criteria for fetching QuestionResultTestActionDetail object
    /// </summary>
    public class QuestionResultTestActionDetailCriteria
    {
        /// <summary>
        /// The public factory requires this: it rejects null or empty before any database call.
        /// </summary>
        public string TestActionId { get; set; }

        /// <summary>
        /// The single-object factory does not check this, so Guid.Empty reaches the procedure as it
        /// is.
        /// </summary>
        public Guid ResultId { get; set; }

    }
    #endregion

    [Serializable]
    public class QuestionResultTestActionDetail : BusinessBase<QuestionResultTestActionDetail>, IQuestionResultTestActionDetail
    {
        #region Business Methods

        public static readonly PropertyInfo<string> TestActionIdProperty   = RegisterProperty<string>(p => p.TestActionId, "TestAction Id");
        public string TestActionId
        {
            get { return GetProperty(TestActionIdProperty); }
            set { SetProperty(TestActionIdProperty, value); }
        }

        public static readonly PropertyInfo<Guid> ResultIdProperty   = RegisterProperty<Guid>(p => p.ResultId, "Result Id");
        public Guid ResultId
        {
            get { return GetProperty(ResultIdProperty); }
            set { SetProperty(ResultIdProperty, value); }
        }

        /// <summary>
        /// This field is named TestActionTypeIdProperty but is bound to TypeId and loaded from the
        /// TypeId column.
        /// </summary>
        public static readonly PropertyInfo<Byte> TestActionTypeIdProperty = RegisterProperty<Byte>(p => p.TypeId, "TypeId");
        public Byte TypeId
        {
            get { return GetProperty(TestActionTypeIdProperty); }
            set { SetProperty(TestActionTypeIdProperty, value); }
        }

        public static readonly PropertyInfo<string> ResponseProperty = RegisterProperty<string>(p => p.Response, "Response");
        public string Response
        {
            get { return GetProperty(ResponseProperty); }
            set { SetProperty(ResponseProperty, value); }
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Throws ArgumentNullException when the criteria or its TestActionId is null or empty.
        /// Otherwise the data portal creates the object and calls DataPortal_Fetch with the same
        /// criteria.
        /// </summary>
        public static QuestionResultTestActionDetail GetQuestionResultTestActionDetail(QuestionResultTestActionDetailCriteria criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException("Criteria parameter is null");
            }

            if (string.IsNullOrEmpty(criteria.TestActionId))
            {
                throw new ArgumentNullException("Test Action Id is empty or null");
            }

            return DataPortal.Fetch<QuestionResultTestActionDetail>(criteria);
        }

        /// <summary>
        /// Reads only the current row, so the caller must already have called Read. MarkOld clears
        /// the new and dirty flags so the object counts as existing data. CheckRules then validates
        /// the loaded values.
        /// </summary>
        internal static QuestionResultTestActionDetail GetQuestionResultTestActionDetail(Csla.Data.SafeDataReader dr)
        {
            QuestionResultTestActionDetail user = new QuestionResultTestActionDetail();
            user.MarkAsChild();
            user.Fetch(dr);
            user.MarkOld();
            user.BusinessRules.CheckRules();
            return user;
        }
        #endregion
        #region Data Access - Fetch

        /// <summary>
        /// Exceptions are logged and not rethrown, so the portal still returns the object with
        /// whatever values were loaded.
        /// </summary>
        protected void DataPortal_Fetch(QuestionResultTestActionDetailCriteria criteria)
        {
            try
            {
                FetchQuestionResultTestActionDetail(criteria.TestActionId, criteria.ResultId);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        protected void FetchQuestionResultTestActionDetail(string TestActionID, Guid ResultID)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.FetchQuestionResultTestActionDetail", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TestActionId", TestActionID));
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ResultId", ResultID));

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);

                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        // Each row overwrites all four properties, so the last row wins. With no
                        // rows, the properties keep their defaults.
                        while (dr.Read())
                        {
                            Fetch(dr);
                        }
                    }
                }
            }
        }


        #endregion
        /// <summary>
        /// LoadProperty sets values without marking the object dirty. SafeDataReader turns database
        /// nulls into defaults such as an empty string.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {

            LoadProperty(ResultIdProperty, dr.GetGuid("ResultId"));
            LoadProperty(TestActionIdProperty, dr.GetString("TestActionId"));
            LoadProperty(ResponseProperty, dr.GetString("Response"));
            LoadProperty(TestActionTypeIdProperty, dr.GetByte("TypeId"));
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }

    }
}
