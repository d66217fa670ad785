/*
 * Maps a questionnaire to a test action as an editable CSLA child. The map carries a negate flag,
 * created and modified timestamps, and a flag saying whether the target is itself a questionnaire.
 * Objects come either from the reader factory, used by the list's fetch, or from the constructor,
 * which stamps both dates with the current UTC time. On save, the parent list calls Child_Insert,
 * Child_Update or Child_DeleteSelf. Each runs the ValidateHelper admin-or-power-user check before
 * touching the database. The question ID and child questionnaire ID aren't registered properties.
 * They are plain fields filled only by Fetch, so they aren't change-tracked or sent on save.
 */
using System;
using System.Text;
using Csla;
using Csla.Data;
using System.Data;
using System.Data.SqlClient;
using Csla.Validation;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class QuestionnaireTestActionMap : BusinessBase<QuestionnaireTestActionMap>
    {
        #region Properties
    
        /// <summary>
        /// Filled only from the reader's QuestionId column. Objects that were not fetched keep it
        /// null.
        /// </summary>
        string _questionId;
        /// <summary>
        /// Loaded from the same TestActionId column as TestActionIdProperty. Later changes to
        /// TestActionId don't update this field.
        /// </summary>
        string _childQuestionnaireId;
        public static readonly PropertyInfo<string> QuestionnaireIdProperty =
           RegisterProperty<string>(p => p.QuestionnaireId, "Questionnaire Id");
        public string QuestionnaireId
        {
            get
            {
                return GetProperty(QuestionnaireIdProperty);
            }
            set
            {
                SetProperty(QuestionnaireIdProperty, value);
            }
        }

        public static readonly PropertyInfo<string> TestActionIdProperty =
           RegisterProperty<string>(p => p.TestActionId, "Test Action Id");
        public string TestActionId
        {
            get
            {
                return GetProperty(TestActionIdProperty);
            }
            set
            {
                SetProperty(TestActionIdProperty, value);
            }
        }

        /// <summary>
        /// When true, the test action's result is to be taken inverted. Import sets it from the
        /// negate attribute.
        /// </summary>
        public static readonly PropertyInfo<bool> NegateProperty =
          RegisterProperty<bool>(p => p.Negate, "Negate");
        public bool Negate
        {
            get
            {
                return GetProperty(NegateProperty);
            }
            set
            {
                SetProperty(NegateProperty, value);
            }
        }

        /// <summary>
        /// Stored as a SmartDate but exposed as a string. The getter formats the date, and the
        /// setter parses the given text back into a SmartDate.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> CreatedDateProperty =
        RegisterProperty<SmartDate>(p => p.CreatedDate, "Created Date");
        public string CreatedDate
        {
            get
            {
                return GetPropertyConvert<SmartDate, string>(CreatedDateProperty);
            }
            set
            {
                SetPropertyConvert<SmartDate, string>(CreatedDateProperty, value);
            }
        }

        public static readonly PropertyInfo<SmartDate> ModifiedDateProperty =
        RegisterProperty<SmartDate>(p => p.ModifiedDate, "Modified Date");
        public string ModifiedDate
        {
            get
            {
                return GetPropertyConvert<SmartDate, string>(ModifiedDateProperty);
            }
            set
            {
                SetPropertyConvert<SmartDate, string>(ModifiedDateProperty, value);
            }
        }

        /// <summary>
        /// Set by Import when the test action ID matches the questionnaire ID pattern. The target
        /// is then another questionnaire rather than a test action.
        /// </summary>
        public static readonly PropertyInfo<bool> IsQuestionnaireProperty =
         RegisterProperty<bool>(p => p.IsQuestionnaire, "is Questionnaire");
        public bool IsQuestionnaire
        {
            get
            {
                return GetProperty(IsQuestionnaireProperty);
            }
            set
            {
                SetProperty(IsQuestionnaireProperty, value);
            }
        }

        #endregion
        #region Factory Methods
        /// <summary>
        /// Builds an existing map from the current reader row. MarkOld makes a later save update or
        /// delete it rather than insert it.
        /// </summary>
        internal static QuestionnaireTestActionMap GetQuestionnaireTestActionMap(SafeDataReader dr)
        {
            QuestionnaireTestActionMap qnrTestActionMap = new QuestionnaireTestActionMap();
            qnrTestActionMap.MarkAsChild();
            qnrTestActionMap.Fetch(dr);
            qnrTestActionMap.MarkOld();
            qnrTestActionMap.BusinessRules.CheckRules();
            return qnrTestActionMap;
        }


        #endregion
        #region Data Access

        /// <summary>
        /// Protected rather than private, so CSLA or derived types can construct it. Both dates go
        /// through the string setters. For example, DateTime.UtcNow.ToString() gives
        /// culture-formatted text, which SetPropertyConvert parses back into a SmartDate. Because
        /// SetProperty is used, a new object is already marked dirty.
        /// </summary>
        protected QuestionnaireTestActionMap()
        { 
            // require use of factory method
            CreatedDate = DateTime.UtcNow.ToString();
            ModifiedDate = DateTime.UtcNow.ToString();
            MarkAsChild();
        }

        /// <summary>
        /// The authorization check comes first, so an unauthorized save fails before any connection
        /// is opened.
        /// </summary>
        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddQuestionnaireTestActionMap", connMgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionnaireId", ReadProperty(QuestionnaireIdProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@TestActionId", ReadProperty(TestActionIdProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@Negate", ReadProperty(NegateProperty)).DbType = System.Data.DbType.Boolean;
                    // DBValue turns an empty SmartDate into DBNull, so an unset date is stored as
                    // null rather than as a minimum date.
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@isQuestionnaire", ReadProperty(IsQuestionnaireProperty)).DbType = System.Data.DbType.Boolean;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sends all six column values, which lets the procedure overwrite every stored field. The
        /// ModifiedDate it sends is the one the object already holds, so this method does not
        /// refresh it.
        /// </summary>
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateQuestionnaireTestActionMap", connMgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionnaireId", ReadProperty(QuestionnaireIdProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@TestActionId", ReadProperty(TestActionIdProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@Negate", ReadProperty(NegateProperty)).DbType = System.Data.DbType.Boolean;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@isQuestionnaire", ReadProperty(IsQuestionnaireProperty)).DbType = System.Data.DbType.Boolean;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Only the questionnaire ID and test action ID pair is sent. That pair is the only thing
        /// identifying which map row to remove.
        /// </summary>
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteQuestionnaireTestActionMapArg2", connMgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionnaireId", ReadProperty(QuestionnaireIdProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@TestActionId", ReadProperty(TestActionIdProperty)).DbType = System.Data.DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Read-only, with no setter, and filled by Fetch only.
        /// </summary>
        public string QuestionId
        {
            get
            {
                return _questionId;
            }
        }

        public string ChildQuestionnaireId
        {
            get
            {
                return _childQuestionnaireId;
            }
        }

        /// <summary>
        /// The true argument to GetSmartDate treats a null or minimum date as an empty SmartDate,
        /// which DBValue turns back into DBNull on save.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(QuestionnaireIdProperty, dr.GetString("QuestionnaireId"));
            LoadProperty(TestActionIdProperty, dr.GetString("TestActionId"));
            LoadProperty(NegateProperty, dr.GetBoolean("Negate"));
            LoadProperty(CreatedDateProperty, dr.GetSmartDate("CreatedDate", true));
            LoadProperty(ModifiedDateProperty, dr.GetSmartDate("ModifiedDate", true));
            // The column is read as isQuestionnaire, with a lower-case i. This matches the
            // @isQuestionnaire parameter name used on save.
            LoadProperty(IsQuestionnaireProperty, dr.GetBoolean("isQuestionnaire"));
            _questionId = dr.GetString("QuestionId");
            // The child questionnaire ID is the test action ID column itself. When IsQuestionnaire
            // is true, that value names the linked questionnaire.
            _childQuestionnaireId = dr.GetString("TestActionId");
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }
        #endregion
    }
}
