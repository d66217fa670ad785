/*
 * Read-only summary of a questionnaire, filled from the current SafeDataReader row by
 * GetQuestionnaireInfo.
 */
using System;
using System.Linq.Expressions;
using System.Text;
using System.Data;
using Csla;
using Csla.Data;


namespace Alvovio.AM.Business
{
    [Serializable()]
    public class QuestionnaireInfo : ReadOnlyBase<QuestionnaireInfo>
    {
        public string QuestionnaireName
        {
            get;
            private set;
        }

        public string QuestionnaireId
        {
            get;
            private set;
        }

        public bool? ChildOnly
        {
            get;
            private set;
        }

        #region Factory Methods
        internal static QuestionnaireInfo GetQuestionnaireInfo(SafeDataReader dr)
        {
            QuestionnaireInfo item = new QuestionnaireInfo();
            item.Fetch(dr);
            return item;
        }
        #endregion


        #region Data Access

        private QuestionnaireInfo()
        {/* Prevent direct creation */}

        private void Fetch(SafeDataReader dr)
        {
            // The explicit null check is needed because SafeDataReader.GetString turns a database
            // null into an empty string; a null name stays null here, while QuestionnaireId below
            // becomes an empty string.
            QuestionnaireName = (!dr.IsDBNull("QuestionnaireName")) ? dr.GetString("QuestionnaireName") : null;
            QuestionnaireId = dr.GetString("QuestionnaireId");
            // SafeDataReader.GetValue returns null for a database null, so the cast leaves
            // ChildOnly null instead of throwing.
            ChildOnly = (bool?)dr.GetValue("ChildOnly");
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }


        #endregion
    }
}
