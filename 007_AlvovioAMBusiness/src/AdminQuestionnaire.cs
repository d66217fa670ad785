/*
 * Builds a read-only, serializable grid row of questionnaire data from one record of a
 * SafeDataReader. The internal factory creates the instance, and Fetch copies each column into a
 * property whose setter is private, so the values can change only while loading.
 */
using System;
using System.Text;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class AdminQuestionnaire : ReadOnlyBase<AdminQuestionnaire>
    {
        public Guid OcilId { get; private set; }

        public Guid DocId { get; private set; }

        public string Title { get; private set; }

        public string CreatedBy { get; private set; }

        public string PublishBy { get; private set; }

        public string Version { get; private set; }

        public int Status { get; private set; }

        public int ActiveAssessmentCount { get; private set; }

        public DateTime? CreatedDate { get;private set; }

        internal static AdminQuestionnaire GetQuestionnaireGrid(SafeDataReader dr)
        {
            var result = new AdminQuestionnaire();
            result.Fetch(dr);
            return result;
        }

        private AdminQuestionnaire() { }

        private void Fetch(SafeDataReader dr)
        {
            this.OcilId = dr.GetGuid("OcilId");
            this.DocId = dr.GetGuid("DocId");
            this.Title = dr.GetString("Title");
            // Nullable text columns are tested with IsDBNull first so that a database null stays
            // null, because SafeDataReader.GetString would otherwise return an empty string.
            this.Version = !dr.IsDBNull("Version") ? dr.GetString("Version") : null;
            this.CreatedBy = !dr.IsDBNull("CreatedBy") ? dr.GetString("CreatedBy") : null;
            this.PublishBy = !dr.IsDBNull("PublishBy") ? dr.GetString("PublishBy") : null;
            // Status is read from a 16-bit column and widened to int.
            this.Status = dr.GetInt16("Status");
            this.ActiveAssessmentCount = dr.GetInt32("ActiveAssessmentCount");
            this.CreatedDate = (DateTime?)dr.GetValue("CreatedDate");

            var args = new DataPortalHookArgs(dr);
        }
    }
}
