using System;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;
using System.Data.SqlClient;
using System.Data;

namespace Alvovio.AM.Business
{
    public class VwOcilQuestionnaireList : BusinessListBase<VwOcilQuestionnaireList, VwOcilQuestionnaire>
    {

        public static VwOcilQuestionnaireList GetVwOcilQuestionnaireList(VwOcilQuestionnaireListCriteria criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException("Criteria parameter is null");
            }

            return DataPortal.Fetch<VwOcilQuestionnaireList>(criteria);
        }

        #if !BUSINESSTEST
        /// <summary>
        /// Loads a collection of questionnaire that forms an OCIL
        /// </summary>
        protected void DataPortal_Fetch(VwOcilQuestionnaireListCriteria criteria)
        {
            try
            {
                FetchQuestionnaireInfoForOCIL(criteria.OCILId);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Fetch all the questionnaire in OCIL
        /// </summary>
        protected void FetchQuestionnaireInfoForOCIL(Guid OCILID)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.FetchQuestionnaireInfoForOCIL", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@OcilId", OCILID));
                    new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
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

            while (dr.Read())
            {
                this.Add(VwOcilQuestionnaire.GetVwOcilQuestionnaire(dr));
            }

        }
        #endif    // !BUSINESSTEST
    }

    public class VwOcilQuestionnaireListCriteria
    {
        public Guid OCILId { get; set; }
    }
}
