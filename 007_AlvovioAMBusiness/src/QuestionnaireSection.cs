/*
 * Turns the current row of a data reader into a read-only section: the factory creates an instance
 * and fills its three properties from the row. The setters are private, so the values can't be
 * changed from outside once read.
 */
using System;
using Csla;
using Csla.Serialization;
using Csla.Data;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// QuestionnaireSection (read only object).<br />
    /// This is a generated base class of <see cref="QuestionnaireSection"/> business object.
    /// </summary>
    [Serializable()]
    public partial class QuestionnaireSection : ReadOnlyBase<QuestionnaireSection>
    {
        #region Business Properties

        public string Id { get; private set; }

        public string Name { get; private set; }

        public bool IsQuestionnaire { get; private set; }
        #endregion

        #region Factory Methods

        /// <summary>
        /// The reader must already be on a row, because this method never calls Read; the caller
        /// advances the reader once per section.
        /// </summary>
        internal static QuestionnaireSection GetQuestionnaireSection(SafeDataReader dr)
        {
            QuestionnaireSection child = new QuestionnaireSection();
            child.Fetch(dr);
            return child;
        }
        #endregion

        #region Constructor

        private QuestionnaireSection()
        { /* require use of factory method */ }
        #endregion
        #region Data Access methods
        private void Fetch(SafeDataReader dr)
        {
            // Columns are read by name, so the result set must supply Id, Name and
            // IsQuestionnaire.
            Id = dr.GetString("Id");
            Name = dr.GetString("Name");
            IsQuestionnaire = dr.GetBoolean("IsQuestionnaire");
            // The hook runs after all three properties are loaded.
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
            OnFetchRead(args);
        }
        #endregion

    }
}
