namespace Alvovio.AM.Business
{
    using System;
    using System.Text;

    using Csla;
    using Csla.Data;
    using Alvovio.Logging;
    using Alvovio.AM.Business.Interfaces;

    /// <summary>
    /// This is a read only class for displaying Assessment list. This is the type of class
    /// consumed by grids on the UI. This is populated from a non-transactional proc - GetAssessmentGrid".
    /// Its read only business class and disallows edits, where as its corresponding class 
    /// Assessment has transactional and more business logic support. The Assessment object is 
    /// populated by "GetAssessment" method. This class is mapped into the Grid.
    /// </summary>
    [Serializable]
    public class AssessmentGrid : ReadOnlyBase<AssessmentGrid>
    {
        #region Business Methods

        /// <summary>
        /// Gets the Assessment Id
        /// </summary>
        public Guid AssessmentId { get; private set; }
        /// <summary>
        /// Gets the Name
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Gets the type of the assessment.
        /// </summary>
        public AssessmentType AssessmentType { get; private set; }
        /// <summary>
        /// Gets the Created Date
        /// </summary>
        public DateTime CreatedDate { get; private set; }
        /// <summary>
        /// Gets the Created By
        /// </summary>
        public string CreatedBy { get; private set; }
        /// <summary>
        /// Gets the DueDate
        /// </summary>
        public DateTime? DueDate { get; private set; }
        /// <summary>
        /// Gets the Count of total invitations.
        /// </summary>
        public int TotalInvitationCount { get; private set; }
        /// <summary>
        /// Gets the Count of total submitted invitations
        /// </summary>
        public int TotalInvitationSumitted { get; private set; }
        /// <summary>
        /// Gets the Percent Completion.
        /// </summary>
        public double Percentage { get; private set; }

        /// <summary>
        /// Gets the Questionnaire Name
        /// </summary>
        public string QuestionnaireName{get; private set;}
        /// <summary>
        /// Gets the Questionnaire Version
        /// </summary>
        public string QuestionnaireVersion { get; private set; }
        /// <summary>
        /// Gets the Minimum passing percent
        /// This will be zero if Questionnaire based assessments
        /// </summary>
        public double MinimumPassingPercentage { get; private set; }
        /// <summary>
        /// This will be zero if Questionnaire based assessments
        /// </summary>
        public int TotalNumberOfChances { get; private set; }

        /// <summary>
        /// Gets the submitted count for assetment based assetments
        /// Whether an asset has atleast one complete submission for the assessments
        /// </summary>
        public int SubmittedAssetComplAssmt { get; private set; }

        /// <summary>
        /// Gets or Sets the ReportId
        /// </summary>
        public Guid ReportId { get; set; }

        /// <summary>
        /// Gets or Sets the ReportName
        /// </summary>
        public string ReportName { get; set; }

        /// <summary>
        /// Gets or Sets the LastAccessBy.
        /// </summary>
        public string LastAccessBy { get; set; }

        /// <summary>
        /// Gets or Sets the LastAccess Date
        /// </summary>
        public DateTime? LastAccessDate { get; set; }

        /// <summary>
        /// Gets or Sets the Prereq count
        /// </summary>
        public int PrerequisiteCount { get; set; }

        /// <summary>
        /// Gets or Sets the Scheduled date.
        /// </summary>
        public DateTime? ScheduleDateTime { get; set; }


        public int ScheduleStatus { get; set; }

        /// <summary>
        /// Gets the DocumentId
        /// </summary>
        public Guid DocumentId { get; private set; }
        #endregion

        /// <summary>
        /// Full grid row; the columns that only some procedures return are read through try blocks
        /// or LoadObject.
        /// </summary>
        internal static AssessmentGrid GetAssessmentGrid(SafeDataReader dr)
        {
            AssessmentGrid obj = new AssessmentGrid();
            obj.Fetch(dr);
            return obj;
        }

        /// <summary>
        /// Report rows carry only identity and last-access fields; the other properties keep their
        /// defaults.
        /// </summary>
        internal static AssessmentGrid GetAssessmentGridForReport(SafeDataReader dr)
        {
            AssessmentGrid obj = new AssessmentGrid();
            obj.FetchForReport(dr);
            return obj;
        }

        internal static AssessmentGrid GetAssessmentGridForNameList(SafeDataReader dr)
        {
            AssessmentGrid obj = new AssessmentGrid();
            obj.FetchForNameList(dr);
            return obj;
        }

        private AssessmentGrid()
        {
        }

        private void Fetch(SafeDataReader dr)
        {
            this.AssessmentId = dr.GetGuid("AssessmentId");
            this.Name = dr.GetString("Name");
            this.AssessmentType = (AssessmentType)dr.GetByte("AssessmentType");
            this.CreatedDate = dr.GetDateTime("CreatedDate");
            this.CreatedBy = dr.IsDBNull("CreatedBy") ? null : dr.GetString("CreatedBy");
            // A NULL due date becomes null through the cast; a column holding any type other than
            // DateTime makes the cast throw.
            this.DueDate = (DateTime?)dr.GetValue("DueDate");
            this.TotalInvitationCount = dr.GetInt32("TotalCount");
            this.TotalInvitationSumitted = dr.GetInt32("SubmittedCount");
            // The value must come back as a boxed Int32, and it is then widened to double, so any
            // fraction is lost before it gets here.
            this.Percentage = (Int32)dr.GetValue("Percentage");
            // Optional columns: if a column is missing or holds another type, the property keeps
            // its default, 0 or null.
            try
            {
                this.PrerequisiteCount = dr.GetInt32("PrerequisiteCount");
            }
            catch (System.Exception)
            {
            }

            try
            {
                this.SubmittedAssetComplAssmt = dr.GetInt32("SubmittedAssetComplAssmt");
            }
            catch (System.Exception)
            {
            }
            try
            {
                this.ScheduleDateTime = (DateTime?)dr.GetValue("ScheduleDateTime");
            }
            catch (System.Exception)
            {
            }
            try
            {
                // Unboxing to int fails for NULL or for another integer type, and the default of 0
                // then stays.
                this.ScheduleStatus = (int)dr.GetValue("ScheduleStatus");
            }
            catch (System.Exception)
            {
            }
            try
            {
                this.DocumentId = dr.GetGuid("DocumentId");
            }
            catch (System.Exception)
            {
            }

            // Called after AssessmentId is set so the log in LoadObject can name the assessment.
            this.LoadAdditionalProperties(dr);

            // Hook to allow user code to proceed after the data load  
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }

        private void FetchForReport(SafeDataReader dr)
        {
            this.AssessmentId = dr.GetGuid("AssessmentId");
            this.Name = dr.GetString("Name");
            this.AssessmentType = (AssessmentType)dr.GetByte("AssessmentType");
            
            this.ReportId = dr.GetGuid("ReportId");
            this.ReportName = dr.GetString("ReportName");
            this.LastAccessBy = dr.GetString("LastAccessBy");
            // NULLs in these report columns are not checked for and fail to load.
            this.LastAccessDate = dr.GetDateTime("LastAccessDate");
            // Hook to allow user code to proceed after the data load  
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }

        private void FetchForNameList(SafeDataReader dr)
        {
            this.AssessmentId = dr.GetGuid("AssessmentId");
            this.Name = dr.GetString("Name");
            this.AssessmentType = (AssessmentType)dr.GetByte("AssessmentType");
            // Hook to allow user code to proceed after the data load  
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }
        /// <summary>
        /// Any additional properties are loaded here.
        /// </summary>
        /// <param name="dr"></param>
        protected virtual void LoadAdditionalProperties(SafeDataReader dr)
        {
            // Defaults to an empty string, while QuestionnaireVersion stays null when its column
            // is missing.
            this.QuestionnaireName = "";
            if (LoadObject("QuestionnaireName", dr) != null)
            {
                this.QuestionnaireName = dr.GetString("QuestionnaireName");
            }

            if (LoadObject("QuestionnaireVersion", dr) != null)
            {
                this.QuestionnaireVersion = dr.GetString("QuestionnaireVersion");
            }

            this.MinimumPassingPercentage = 0;
            if (LoadObject("MinimumPassingPercentage", dr) != null)
            {
                // The stored fraction is scaled to a percent, e.g. 0.75 becomes 75. A missing
                // column or a NULL value both give 0.
                this.MinimumPassingPercentage = dr.IsDBNull("MinimumPassingPercentage") ? 0 : (double)dr.GetDecimal("MinimumPassingPercentage") * 100;
            }

            this.TotalNumberOfChances = 0;
            if (LoadObject("TotalAllowedChances", dr) != null)
            {
                this.TotalNumberOfChances = dr.IsDBNull("TotalAllowedChances") ? 0 : dr.GetInt32("TotalAllowedChances");
            }
        }

        /// <summary>
        /// Returns null only when the column is missing; a column that is present but NULL returns
        /// DBNull, not null.
        /// </summary>
        protected object LoadObject(string name, SafeDataReader dr)
        {
            try
            {
                return dr.GetValue(name);
            }
            catch (IndexOutOfRangeException)
            {
                Logger.Instance.Verbose("Unable to get '{0}', for assetment id '{1}', setting to empty", name, this.AssessmentId);
                return null;
            }
        }
    }
}
