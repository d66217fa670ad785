/*
 * Holds one note tied to a parent record by the string Id, with audit dates and users, as a CSLA
 * child object. NotesList creates notes through GetNotes while reading rows. CSLA saves them
 * through Child_Insert, Child_Update and Child_DeleteSelf during the list's save. Dates are stored
 * as SmartDate but exposed as strings. Every write first calls the admin-or-power-user check and
 * then opens its own connection for a RAM stored procedure.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq.Expressions;

using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Notes Entity
    /// </summary>
    [Serializable]
    public class Notes : BusinessBase<Notes>
    {
        #region Properties

        /// <summary>
        /// This is the parent's id, shared by all notes of that parent: lists are fetched by it and
        /// the delete procedure is called with it.
        /// </summary>
        public static readonly PropertyInfo<string> IdProperty = RegisterProperty<string>(p => p.Id, "Id");
        /// <summary>
        /// .
        /// </summary>
        public string Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        public static readonly PropertyInfo<string> NoteProperty = RegisterProperty<string>(p => p.Note, "Note");
        /// <summary>
        /// .
        /// </summary>
        public string Note
        {
            get { return GetProperty(NoteProperty); }
            set { SetProperty(NoteProperty, value); }
        }

        /// <summary>
        /// The default is a null DateTime?, which becomes an empty SmartDate, so a new note has no
        /// created date until one is set.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> CreatedDateProperty = RegisterProperty<SmartDate>(p => p.CreatedDate, "Created Date", (DateTime?)null);
        /// <summary>
        /// .
        /// </summary>
        public string CreatedDate
        {
            // Exposed as a string: the getter formats the SmartDate and the setter parses text, so
            // an empty string maps to an empty date.
            get { return GetPropertyConvert<SmartDate, string>(CreatedDateProperty); }
            set { SetPropertyConvert<SmartDate, string>(CreatedDateProperty, value); }
        }

        public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(p => p.CreatedBy, "Created By", null);
        /// <summary>
        /// .
        /// </summary>
        public string CreatedBy
        {
            get { return GetProperty(CreatedByProperty); }
            set { SetProperty(CreatedByProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ModifiedDateProperty = RegisterProperty<SmartDate>(p => p.ModifiedDate, "Modified Date", (DateTime?)null);
        /// <summary>
        /// .
        /// </summary>
        public string ModifiedDate
        {
            get { return GetPropertyConvert<SmartDate, string>(ModifiedDateProperty); }
            set { SetPropertyConvert<SmartDate, string>(ModifiedDateProperty, value); }
        }

        public static readonly PropertyInfo<string> ModifiedByProperty = RegisterProperty<string>(p => p.ModifiedBy, "Modified By", null);
        /// <summary>
        /// .
        /// </summary>
        public string ModifiedBy
        {
            get { return GetProperty(ModifiedByProperty); }
            set { SetProperty(ModifiedByProperty, value); }
        }

        /// <summary>
        /// Fetch does not read this column, so notes loaded from the database keep Guid.Empty here;
        /// in the shown code only Import sets it.
        /// </summary>
        public static readonly PropertyInfo<Guid> OcilIdProperty = RegisterProperty<Guid>(p => p.OcilId, "OcilId");
        /// <summary>
        /// .
        /// </summary>
        public Guid OcilId
        {
            get { return GetProperty(OcilIdProperty); }
            set { SetProperty(OcilIdProperty, value); }
        }

        #endregion
        #region Factory Methods

        /// <summary>
        /// Factory Method to retrieve Notes
        /// </summary>
        /// <returns></returns>
        internal static Notes GetNotes(SafeDataReader dr)
        {
            // Builds the note directly from the row the list's reader is currently on, instead of
            // going through the data portal.
            var item = new Notes();
            item.MarkAsChild();
            item.Fetch(dr);
            // MarkOld flags the note as existing and unchanged, so a later save treats it as a
            // stored row rather than a new one.
            item.MarkOld();
            // Rules run last, after every field is loaded, because LoadProperty skips them.
            item.BusinessRules.CheckRules();
            return item;
        }

        /// <summary>
        /// Intialize with required values - for Data Binding use
        /// </summary>
        private Notes() { MarkAsChild(); }

        #endregion
        #region Server-Side Data Access

        private void Fetch(SafeDataReader dr)
        {
            // SafeDataReader.GetString yields an empty string for a NULL Id or Note.
            LoadProperty(IdProperty, dr.GetString("Id"));
            LoadProperty(NoteProperty, dr.GetString("Note"));
            // The IsDBNull guard turns a NULL column into an empty SmartDate; the true flag makes
            // an empty date compare as the smallest date.
            LoadProperty(CreatedDateProperty, !dr.IsDBNull("CreatedDate") ? dr.GetSmartDate("CreatedDate", true) : (SmartDate)(DateTime?)null);
            LoadProperty(CreatedByProperty, !dr.IsDBNull("CreatedBy") ? dr.GetString("CreatedBy") : null);
            LoadProperty(ModifiedDateProperty, !dr.IsDBNull("ModifiedDate") ? dr.GetSmartDate("ModifiedDate", true) : (SmartDate)(DateTime?)null);
            LoadProperty(ModifiedByProperty, !dr.IsDBNull("ModifiedBy") ? dr.GetString("ModifiedBy") : null);
            var args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Insert a new Notes
        /// </summary>
        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddNotes", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Note", ReadProperty(NoteProperty)).DbType = DbType.String;
                    // DBValue sends an empty SmartDate as DBNull, so a note without dates stores
                    // NULL.
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@CreatedBy", ReadProperty(CreatedByProperty) != null ? ReadProperty(CreatedByProperty) : (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedBy", ReadProperty(ModifiedByProperty) != null ? ReadProperty(ModifiedByProperty) : (object)DBNull.Value).DbType = DbType.String;
                    // Guid.Empty means no OcilId and is written as NULL.
                    cmd.Parameters.AddWithValue("@OcilId", !ReadProperty(OcilIdProperty).Equals(Guid.Empty) ? ReadProperty(OcilIdProperty) : (object)DBNull.Value).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Update an Notes
        /// </summary>
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateNotes", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Sends the same fields as Child_Insert except @OcilId.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Note", ReadProperty(NoteProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@CreatedBy", ReadProperty(CreatedByProperty) != null ? ReadProperty(CreatedByProperty) : (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedBy", ReadProperty(ModifiedByProperty) != null ? ReadProperty(ModifiedByProperty) : (object)DBNull.Value).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Self delete the Notes
        /// </summary>
        private void Child_DeleteSelf()
        {
            // CSLA calls this for stored notes that were removed from the list and are waiting in
            // its DeletedList; only @Id is passed to the delete procedure.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteNotes", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
