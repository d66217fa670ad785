/*
 * Read-only row holding a byte Id and a Model string, built only by GetQuestionModel from the
 * current row of a SafeDataReader that the caller has already advanced.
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
    public class QuestionModel : ReadOnlyBase<QuestionModel>
    {
        public byte Id
        {
            get;
            private set;
        }

        public string Model
        {
            get;
            private set;
        }

        #region Factory Methods
        internal static QuestionModel GetQuestionModel(SafeDataReader dr)
        {
            QuestionModel item = new QuestionModel();
            item.Fetch(dr);
            return item;
        }
        #endregion



        #region Data Access

        private QuestionModel()
        { /* Prevent direct creation */ }

        private void Fetch(SafeDataReader dr)
        {
            // SafeDataReader turns database nulls into 0 and an empty string here, so a null
            // column cannot be told apart from those values.
            Id = dr.GetByte("Id");
            Model = dr.GetString("Model");
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }


        #endregion
    }
}
