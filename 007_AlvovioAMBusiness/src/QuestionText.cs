/*
 * Represents one stored text of a question as a child business object that a parent list creates,
 * loads and saves. Rows read by the list become objects through GetQuestionText and Fetch, and are
 * marked old so a later save updates rather than inserts. New objects come from Child_Create,
 * which gives them a fresh Guid and the current UTC time for both dates. When the parent list is
 * saved, the framework calls Child_Insert for new objects and Child_Update for changed ones. Each
 * of these runs the admin-or-power-user check and then sends every field to a stored procedure.
 */
using System;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using System.Data;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class QuestionText : BusinessBase<QuestionText>
    {
        public static readonly PropertyInfo<Guid> IdProperty = RegisterProperty<Guid>(new PropertyInfo<Guid>("Id", "Id"));
        public Guid Id
        {
            get { return GetProperty<Guid>(IdProperty); }
            set { SetProperty<Guid>(IdProperty, value); }
        }

        public static readonly PropertyInfo<string> QuestionIdProperty = RegisterProperty<string>(new PropertyInfo<string>("QuestionId", "Question Id"));
        public string QuestionId
        {
            get { return GetProperty<string>(QuestionIdProperty); }
            set { SetProperty<string>(QuestionIdProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> CreatedDateProperty = RegisterProperty<SmartDate>(new PropertyInfo<SmartDate> ("CreatedDate", "Created Date"));
        /// <summary>
        /// Stored as a SmartDate but exposed as a string, so values are converted both ways; this
        /// lets callers such as the importer assign DateTime.UtcNow.ToString() directly.
        /// </summary>
        public string CreatedDate
        {
            get { return GetPropertyConvert<SmartDate, string>(CreatedDateProperty); }
            set { SetPropertyConvert<SmartDate, string>(CreatedDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ModifiedDateProperty = RegisterProperty<SmartDate>(new PropertyInfo<SmartDate>("ModifiedDate", "Modified Date"));
        public string ModifiedDate
        {
            get { return GetPropertyConvert<SmartDate, string>(ModifiedDateProperty); }
            set { SetPropertyConvert<SmartDate, string>(ModifiedDateProperty, value); }
        }

        /// <summary>
        /// Builds an object from the reader's current row without moving the reader, so the caller
        /// owns the loop over rows. MarkOld after loading makes a later save run Child_Update
        /// instead of Child_Insert. Rules are checked explicitly because LoadProperty does not
        /// trigger them.
        /// </summary>
        internal static QuestionText GetQuestionText(SafeDataReader dr)
        {
            QuestionText _QuestionText = new QuestionText();
            _QuestionText.MarkAsChild();
            _QuestionText.Fetch(dr);
            _QuestionText.MarkOld();
            _QuestionText.BusinessRules.CheckRules();

            return _QuestionText;
        }

        /// <summary>
        /// Private, so instances come only from the data portal or from GetQuestionText; each
        /// instance is a child and is saved through its parent list.
        /// </summary>
        private QuestionText()
        {
            MarkAsChild();
        }

        public static readonly PropertyInfo<string> TextWithReferenceIdProperty = RegisterProperty<string>(new PropertyInfo<string>("TextWithReferenceId", "TextWithReferenceId"));
        /// <summary>
        /// Read-only value that is built on each read and never stored. With ReferenceId "Q1" and
        /// Text "How old?" it returns "Q1 How old?". With a null or empty ReferenceId it returns
        /// Text alone.
        /// </summary>
        public string TextWithReferenceId
        {
            get 
            {
                string strReferenceId = this.ReferenceId;
                if (!String.IsNullOrEmpty(strReferenceId))
                {
                    return strReferenceId + " " + Text;
                }
                return GetProperty<string>(TextProperty);
            }
        }

        public static readonly PropertyInfo<string> TextProperty = RegisterProperty<string>(new PropertyInfo<string>("Text", "Text"));
        public string Text
        {
            get { return GetProperty<string>(TextProperty); }
            set { SetProperty<string>(TextProperty, value); }
        }

        public static readonly PropertyInfo<string> ReferenceIdProperty = RegisterProperty<string>(new PropertyInfo<string>("ReferenceId", "ReferenceId"));
        public string ReferenceId
        {
            get { return GetProperty<string>(ReferenceIdProperty); }
            set { SetProperty<string>(ReferenceIdProperty, value); }
        }


        /// <summary>
        /// RunLocal keeps this on the calling side without a data portal round trip. Id and both
        /// dates are set with LoadProperty, which does not mark the new object dirty or run its
        /// rules.
        /// </summary>
        [RunLocal()]
        protected override void Child_Create()
        {
            LoadProperty<Guid>(IdProperty, System.Guid.NewGuid());
            LoadProperty<SmartDate>(CreatedDateProperty, DateTime.UtcNow);
            LoadProperty<SmartDate>(ModifiedDateProperty, DateTime.UtcNow);

            DataPortalHookArgs args = new DataPortalHookArgs();
            base.Child_Create();
        }

        /// <summary>
        /// Column names must match the result set of the list's query. The true argument to
        /// GetSmartDate makes a null date column load as an empty SmartDate.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty<Guid>(IdProperty, dr.GetGuid("Id"));
            LoadProperty<string>(QuestionIdProperty, dr.GetString("QuestionId"));
            LoadProperty<string>(TextProperty, dr.GetString("Text"));
            LoadProperty<string>(ReferenceIdProperty, dr.GetString("ReferenceId"));
            LoadProperty<SmartDate>(CreatedDateProperty, dr.GetSmartDate("CreatedDate", true));
            LoadProperty<SmartDate>(ModifiedDateProperty, dr.GetSmartDate("ModifiedDate", true));
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Called by the parent list's save for a new item. The authorization check comes before
        /// the connection is opened and the stored procedure runs.
        /// </summary>
        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddQuestionText", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty<Guid>(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@QuestionId", ReadProperty<string>(QuestionIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Text", ReadProperty<string>(TextProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ReferenceId", ReadProperty<string>(ReferenceIdProperty)).DbType = DbType.String;
                    // DBValue turns an empty SmartDate into a database null, so an unset date is
                    // stored as NULL rather than as a minimum date.
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty<SmartDate>(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty<SmartDate>(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sends the same six fields as Child_Insert, Id included. CreatedDate is therefore written
        /// back as well, with whatever value the object currently holds.
        /// </summary>
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateQuestionText", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty<Guid>(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@QuestionId", ReadProperty<string>(QuestionIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Text", ReadProperty<string>(TextProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ReferenceId", ReadProperty<string>(ReferenceIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty<SmartDate>(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty<SmartDate>(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
        }
    }
}
