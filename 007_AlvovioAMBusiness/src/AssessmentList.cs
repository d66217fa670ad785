using System;
using System.Collections.Generic;
using System.Linq;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;


namespace Alvovio.AM.Business
{
    /// <summary>
    /// Editable list of assessments. The same row mapper fills it for the full list, a single id,
    /// an OCIL, or the top N by last access.
    /// </summary>
    [Serializable]
    public class AssessmentList : BusinessListBase<AssessmentList, Assessment>
    {
        /// <summary>
        /// Removes only the first match. Through CSLA, a removed child moves to DeletedList, so the
        /// next save deletes it.
        /// </summary>
        public void Remove(Guid assessmentId)
        {
            foreach (Assessment assessment in this)
            {
                if (assessment.AssessmentId == assessmentId)
                {
                    Remove(assessment);
                    break;
                }
            }
        }

        public bool Contains(Guid assessmentId)
        {
            foreach (Assessment assessment in this)
            {
                if (assessment.AssessmentId == assessmentId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the children removed since the last save. It can be true while Contains is false.
        /// </summary>
        public bool ContainsDeleted(Guid assessmentId)
        {
            foreach (Assessment assessment in DeletedList)
            {
                if (assessment.AssessmentId == assessmentId)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Factory method. Creates a new <see cref="AssessmentList"/> collection.
        /// </summary>
        /// <returns>A reference to the created <see cref="AssessmentList"/> collection.</returns>
        public static AssessmentList NewAssessmentList()
        {
            // CSLA Create with no DataPortal_Create of its own here, so it relies on the base
            // behaviour.
            return DataPortal.Create<AssessmentList>();
        }

        /// <summary>
        /// Factory method. Loads a <see cref="AssessmentList"/> collection.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="AssessmentList"/> collection.</returns>
        public static AssessmentList GetAssessmentList()
        {
            return DataPortal.Fetch<AssessmentList>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssessmentList"/> class.
        /// Prevents direct creation.
        /// </summary>
        private AssessmentList()
        {
            /* require use of factory method */
            bool enableEvent = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = enableEvent;
        }

        #region Data Access Portal
        /// <summary>
        /// Loads a <see cref="AssessmentList"/> collection from the database.
        /// </summary>
        protected void DataPortal_Fetch()
        {
            using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.GetAssessmentList", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    new DataPortalHookArgs(command);
                    LoadCollection(command);
                }
            } // releases connection
        }

        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            } // releases reader
        }

        /// <summary>
        /// Updates in the database all changes made to the <see cref="AssessmentList"/> collection.
        /// </summary>
        protected override void DataPortal_Update()
        {
            // The connection manager is kept open around Child_Update so that each child's update
            // can reuse the same connection.
            using (var connManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            } // releases connection
        }

        /// <summary>
        /// Factory method. Loads a <see cref="AssessmentList"/> collection for the given assessment.
        /// </summary>
        /// <param name="assessmentId">The assessment id.</param>
        /// <returns>A reference to the fetched <see cref="AssessmentList"/> collection.</returns>
        public static AssessmentList GetAssessment(Guid assessmentId)
        {
            // Returns a list rather than a single object, holding zero or one rows from
            // RAM.GetAssessment.
            return Csla.DataPortal.Fetch<AssessmentList>(assessmentId);
        }

        /// <summary>
        /// Loads a <see cref="AssessmentList"/> collection from the database.
        /// </summary>
        /// <param name="assessmentId">The assessment id.</param>
        protected void DataPortal_Fetch(Guid assessmentId)
        {
            using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.GetAssessment", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@AssessmentId", assessmentId).DbType = DbType.Guid;
                    // Unlike the other fetches, the hook args here also carry the id.
                    new DataPortalHookArgs(command, assessmentId);
                    LoadCollection(command);
                }
            } // releases connection
        }

        /// <summary>
        /// CSLA picks this overload for an int criteria.
        /// </summary>
        protected void DataPortal_Fetch(int AssessmentCount)
        {
            using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.GetTopNAssessmentListOnLastAccess", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // The count is sent as Int16, so values above 32767 overflow when the command
                    // runs.
                    command.Parameters.AddWithValue("@AssessmentCount", AssessmentCount).DbType = DbType.Int16;

                    new DataPortalHookArgs(command, AssessmentCount);
                    LoadCollection(command);
                }
            } // releases connection
        }



        /// <summary>
        /// Factory method to retrieve all Assessments corresponding to an OCIL
        /// </summary>
        /// <param name="ocilId">Id of an OCIL in String.</param>
        /// <returns>A reference to the fetched <see cref="AssessmentList"/> object.</returns>
        public static AssessmentList GetAllAssessmentsForOcil(String ocilId)
        {
            // A string criteria routes to the ocil overload. GetAssessmentSummaryList in the other
            // list uses the same pattern with its own type.
            return DataPortal.Fetch<AssessmentList>(ocilId);
        }

        /// <summary>
        /// Protected Data Portal Fetch method to Execute Stored Procedure to retrieve all Assessments corresponding to an OCIL
        /// </summary>
        /// <param name="ocilId">Id of an OCIL in String.</param>
        protected void DataPortal_Fetch(String ocilId)
        {
            using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.GetAssessmentForOcil", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;

                    // Added without an explicit DbType, so the type is inferred from the string. A
                    // null ocilId gives the parameter a null value, which ADO.NET omits when the
                    // command runs.
                    command.Parameters.Add(new SqlParameter("@Ocil", ocilId));

                    new DataPortalHookArgs(command);
                    LoadCollection(command);
                }
            } // releases connection
        }



        /// <summary>
        /// Gets the given number of assessments, ordered by last access.
        /// </summary>
        /// <returns> Assessment Class List.</returns>
        public static AssessmentList GetTopNAssessmentListOnLastAccess(int AssessmentCount)
        {
            return Csla.DataPortal.Fetch<AssessmentList>(AssessmentCount);
        }

        /// <summary>
        /// Fills the <see cref="AssessmentList"/> collection from the
        /// records in the data reader.
        /// </summary>
        /// <param name="dr">The data reader holding the rows for the collection.</param>
        private void Fetch(SafeDataReader dr)
        {
            // List events are muted during the bulk Add so that bound UI is not notified once per
            // row.
            bool savedState = RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            while (dr.Read())
            {
                Add(Assessment.GetAssessmentForAssessmentList(dr));
            }

            RaiseListChangedEvents = savedState;
        }
        #endregion
    }
}
