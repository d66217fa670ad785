/*
 * Builds one read-only invitation record from the current row of a data reader through the
 * internal GetAssessmentInvitation factory, which creates the object and copies the row's columns
 * into its properties. Most columns are read directly, while Result and NumOfChances are first
 * probed through LoadObject so that rows lacking those columns still load.
 */
#region using directives

using System;
using Csla;
using System.Data.SqlClient;
using Csla.Data;
using System.Data;
using System.Xml.Xsl;
using System.Linq;
using System.Text;
using Alvovio.Logging;

#endregion

namespace Alvovio.AM.Business
{
    [Serializable]
    public class AssessmentInvitation : ReadOnlyBase<AssessmentInvitation>
    {
        public Guid InvitationGUID { get; private set; }

        public DateTime? ExpirationDate { get; private set; }

        public int Status { get; private set; }

        public string WorkflowComments { get; private set; }
        public byte WorkflowAction { get; private set; }
        public string WorkflowActionPerformedBy { get; private set; }

        public string UserName { get; private set; }

        public int Progress { get; private set; }

        public double UserScore { get; private set; }

        public string Result {get; private set; }

        public int AttemptsLeft {get; private set; }

        public int AssetCount { get; private set; }

        /// <summary>
        /// Reads only the reader's current row; it neither advances nor closes the reader.
        /// </summary>
        internal static AssessmentInvitation GetAssessmentInvitation(SafeDataReader dr)
        {
            AssessmentInvitation assessmentInvite = new AssessmentInvitation();
            assessmentInvite.Fetch(dr);
            return assessmentInvite;
        }


        #region constructors

        private AssessmentInvitation()
        { /* require use of factory method */
        }
        #endregion

        private void Fetch(SafeDataReader dr)
        {
            InvitationGUID = dr.GetGuid("InvitationGUID");
            ExpirationDate = (DateTime?)dr.GetValue("ExpirationDate");
            Status = dr.GetInt32("Status");
            // WorkflowComments and WorkflowActionPerformedBy may be NULL and then become null
            // strings, while the other columns are read as required.
            WorkflowComments = !dr.IsDBNull("WorkflowComments") ? dr.GetString("WorkflowComments") : null;
            WorkflowAction = dr.GetByte("WorkflowAction");
            WorkflowActionPerformedBy = !dr.IsDBNull("WorkflowActionPerformedBy") ? dr.GetString("WorkflowActionPerformedBy") : null;
            UserName = dr.GetString("UserName");
            Progress = dr.GetInt32("Progress");
            UserScore = dr.GetDouble("UserScore");

            // Result is optional: when the column is absent, LoadObject returns null and Result
            // keeps null, and when it is present a NULL value also yields null.
            if (LoadObject("Result", dr) != null)
            {
                Result = !dr.IsDBNull("Result") ? dr.GetString("Result") : null;
            }

            // When NumOfChances is absent, AttemptsLeft keeps its default of 0.
            if (LoadObject("NumOfChances", dr) != null)
            {
                AttemptsLeft = dr.GetInt32("NumOfChances");
            }

            AssetCount = dr.GetInt32("AssetCount");
            var hookArgs = new DataPortalHookArgs(dr);
           
        }

        /// <summary>
        /// Tries to load the column from the data reader, if present it will load, or else returns null
        /// </summary>
        protected object LoadObject(string name, SafeDataReader dr)
        {
            // A name that is not a column of the result set surfaces as IndexOutOfRangeException
            // and is turned into a null return; other exceptions propagate to the caller.
            try
            {                
                return dr.GetValue(name);
            }
            catch (IndexOutOfRangeException)
            {
                Logger.Instance.Verbose("Unable to get '{0}', setting to empty", name);
                return null;
            }
        }
    }

}
