/*
 * Loads summary counts for one result from the RAM.GetResultStatusInfoForResultId stored procedure
 * into a CSLA business object. There are two static factories. One passes a result id straight to
 * the data portal. The other passes a criteria object holding an invitation id, which is first
 * resolved to a Result whose Id is then used. Both fetch paths end in FetchResultCountInfo, which
 * opens its own connection and copies each returned row into the properties through Fetch.
 * Exceptions raised during either fetch are logged and not rethrown, so the caller still gets an
 * object, with anything not loaded left at its default.
 */
using System;
using Csla;
using System.Data.SqlClient;
using System.Data;
using Csla.Data;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class ResultStatusInfo : BusinessBase<ResultStatusInfo>
    {
        #region properties
        /// <summary>
        /// Wraps the invitation id so the data portal routes the fetch to the criteria overload of
        /// DataPortal_Fetch. A bare Guid would go to the result-id overload, so the separate type
        /// is what tells the two paths apart.
        /// </summary>
        [Serializable]
        public class ResultStatusInfoCriteria
        {
            public Guid InvitationId { get; set; }

            public ResultStatusInfoCriteria(Guid invitationId)
            {
                this.InvitationId = invitationId;
            }
        }

        #region Property Def

        /// <summary>
        /// Each value is registered with CSLA, so the public getters and setters go through the
        /// field manager. Fetch fills them with LoadProperty, which sets the value without the rule
        /// checks and dirty marking that SetProperty triggers.
        /// </summary>
        public static readonly PropertyInfo<int> TotalQuestionCountProperty = RegisterProperty<int>(p => p.TotalQuestionCount, "Total Question Count");
        public int TotalQuestionCount
        {
            get { return GetProperty(TotalQuestionCountProperty); }
            set { SetProperty(TotalQuestionCountProperty, value); }
        }

        public static readonly PropertyInfo<int> ScoringQuestionCountProperty = RegisterProperty<int>(p => p.ScoringQuestionCount, "Scoring Question Count");
        public int ScoringQuestionCount
        {
            get { return GetProperty(ScoringQuestionCountProperty); }
            set { SetProperty(ScoringQuestionCountProperty, value); }
        }


        public static readonly PropertyInfo<int> CorrectAnswerCountProperty = RegisterProperty<int>(p => p.CorrectAnswerCount, "Correct Question Count");
        public int CorrectAnswerCount
        {
            get { return GetProperty(CorrectAnswerCountProperty); }
            set { SetProperty(CorrectAnswerCountProperty, value); }
        }

        public static readonly PropertyInfo<int> AnsweredQuestionCountProperty = RegisterProperty<int>(p => p.AnsweredQuestionCount, "Answer Question Count");
        public int AnsweredQuestionCount
        {
            get { return GetProperty(AnsweredQuestionCountProperty); }
            set { SetProperty(AnsweredQuestionCountProperty, value); }
        }


        /// <summary>
        /// Nullable, so a null value from the procedure can stay null here instead of becoming 0.
        /// </summary>
        public static readonly PropertyInfo<double?> PassingPercentageProperty = RegisterProperty<double?>(p => p.PassingPercentage, "Passing Percentage");
        public double? PassingPercentage
        {
            get { return GetProperty(PassingPercentageProperty); }
            set { SetProperty(PassingPercentageProperty, value); }
        }


        public static readonly PropertyInfo<bool> ResultStatusProperty = RegisterProperty<bool>(p => p.ResultStatus, "Result Status");
        public bool ResultStatus
        {
            get { return GetProperty(ResultStatusProperty); }
            set { SetProperty(ResultStatusProperty, value); }
        }

        #endregion

        #endregion

        #region methods

        #region Factory methods

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultStatusInfo"/> class.
        /// </summary>
        public ResultStatusInfo() 
        {
        }

        #endregion

        /// <summary>
        /// Gets the result status info.
        /// </summary>
        /// <param name="reustlId">result id of the result.</param>
        /// <returns>result status info</returns>
        public static ResultStatusInfo GetResultStatusInfo(Guid reustlId)
        {
            // Passing a Guid makes the data portal call DataPortal_Fetch(Guid).
            ResultStatusInfo resultSatusInfo = DataPortal.Fetch<ResultStatusInfo>(reustlId);
            return resultSatusInfo;
        }

        /// <summary>
        /// Gets the result status info.
        /// </summary>
        /// <param name="criteria">criteria holding the invitation id of the result.</param>
        /// <returns>result status info</returns>
        public static ResultStatusInfo GetResultStatusInfo(ResultStatusInfoCriteria criteria)
        {
            // Passing the criteria type makes the data portal call
            // DataPortal_Fetch(ResultStatusInfoCriteria).
            ResultStatusInfo resultSatusInfo = DataPortal.Fetch<ResultStatusInfo>(criteria);
            return resultSatusInfo;
        }

        /// <summary>
        /// Fetches the result status info for the result id.
        /// </summary>
        protected void DataPortal_Fetch(Guid reustlId)
        {
            // Example: if the connection cannot be opened, the error goes to the logger. The
            // returned object then keeps TotalQuestionCount 0, PassingPercentage null and
            // ResultStatus false.
            try
            {
               FetchResultCountInfo(reustlId);
            }   
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Fetches the result status info for the invitation id.
        /// </summary>
        protected void DataPortal_Fetch(ResultStatusInfoCriteria criteria)
        {
            try
            {
                // The invitation id is turned into a result id by loading the Result through its
                // own criteria. If that lookup throws, or returns null so that reading result.Id
                // throws, the catch below logs it and no counts are loaded.
                ResultCriteria resultCriteria = new ResultCriteria();
                resultCriteria.InvitationId = criteria.InvitationId;
                Result result = Result.GetResult(resultCriteria);
                FetchResultCountInfo(result.Id);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Fetches the result count information.
        /// </summary>
        /// <param name="reustlId">The result id.</param>
        protected void FetchResultCountInfo(Guid reustlId)
        {
            // The connection and the command are disposed by their using blocks whether the read
            // finishes or throws.
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.GetResultStatusInfoForResultId", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add(new SqlParameter("@ResultId", reustlId));

                    DataPortalHookArgs args = new DataPortalHookArgs(command);
                    using (SafeDataReader reader = new SafeDataReader(command.ExecuteReader()))
                    {
                        // Every returned row is loaded over the same properties, so with several
                        // rows the last one wins. With no rows nothing is loaded and every count
                        // stays 0.
                        while (reader.Read())
                            Fetch(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the specified dr.
        /// </summary>
        /// <param name="dr">The dr.</param>
        private void Fetch(SafeDataReader dr)
        {
            // Columns are read by name, so the procedure's result set must expose these six
            // columns under exactly these names.
            LoadProperty<int>(TotalQuestionCountProperty, dr.GetInt32("TotalQuestionCount"));
            LoadProperty<int>(AnsweredQuestionCountProperty, dr.GetInt32("AnsweredQuestionCount"));
            LoadProperty<int>(ScoringQuestionCountProperty, dr.GetInt32("ScoringQuestionCount"));
            LoadProperty<int>(CorrectAnswerCountProperty, dr.GetInt32("CorrectAnswerCount"));
            LoadProperty<double?>(PassingPercentageProperty, (double?)dr.GetValue("PassingPercentage"));
            LoadProperty(ResultStatusProperty, (bool?)dr.GetValue("ResultStatus"));
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }
        #endregion

        #endregion
    }
}
