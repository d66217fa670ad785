/*
 * Variable is a CSLA child business object that holds one variable row: its id, revision, type and
 * data type codes, description texts, value, default value, question id and OCIL id. Instances
 * come either blank from NewVariable, where the data portal runs Child_Create, or from a data
 * reader row through GetVariable, which loads the fields and marks the object old. A parent
 * collection's save then calls Child_Insert for new objects, Child_Update for old changed ones and
 * Child_DeleteSelf for deleted ones. Each of those checks admin or power-user rights, opens a
 * connection and runs one stored procedure, sending null strings and a null revision as DBNull.
 */
using Csla;
using System;
using System.Linq;
using System.Text;
using Csla.Serialization;
using Csla.Security;
using System.ComponentModel.DataAnnotations;
using Csla.Core;
using Csla.Data;
using System.Data;
using System.Data.SqlClient;
using RAMServices;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Serializable is required so the CSLA data portal can move the object between tiers.
    /// </summary>
    [Serializable()]
    public class Variable : BusinessBase<Variable>
    {
        public static readonly PropertyInfo<string> IdProperty = RegisterProperty<string>(p => p.Id);
        public string Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        /// <summary>
        /// Nullable so a missing revision can be stored; Child_Create sets it to 0, and the write
        /// methods send DBNull only when it has no value.
        /// </summary>
        public static readonly PropertyInfo<int?> RevisionProperty = RegisterProperty<int?>(p => p.Revision);
        public int? Revision
        {
            get { return GetProperty(RevisionProperty); }
            set { SetProperty(RevisionProperty, value); }
        }

        /// <summary>
        /// Held as a byte and sent with DbType.Byte, so codes must fit 0 to 255; the friendly name
        /// is what CSLA shows in rule messages.
        /// </summary>
        public static readonly PropertyInfo<byte> VariableTypeIdProperty = RegisterProperty<byte>(p => p.VariableTypeId, "Variable Type Id");
        public byte VariableTypeId
        {
            get { return GetProperty(VariableTypeIdProperty); }
            set { SetProperty(VariableTypeIdProperty, value); }
        }

        public static readonly PropertyInfo<byte> DataTypeIdProperty = RegisterProperty<byte>(p => p.DataTypeId, "Data Type Id");
        public byte DataTypeId
        {
            get { return GetProperty(DataTypeIdProperty); }
            set { SetProperty(DataTypeIdProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description);
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptionLangProperty = RegisterProperty<string>(p => p.DescriptionLang, "Description Lang");
        public string DescriptionLang
        {
            get { return GetProperty(DescriptionLangProperty); }
            set { SetProperty(DescriptionLangProperty, value); }
        }

        public static readonly PropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value);
        public string Value
        {
            get { return GetProperty(ValueProperty); }
            set { SetProperty(ValueProperty, value); }
        }

        public static readonly PropertyInfo<string> DefaultValueProperty = RegisterProperty<string>(p => p.DefaultValue, "Default Value");
        public string DefaultValue
        {
            get { return GetProperty(DefaultValueProperty); }
            set { SetProperty(DefaultValueProperty, value); }
        }

        public static readonly PropertyInfo<string> QuestionIdProperty = RegisterProperty<string>(p => p.QuestionId, "Question Id");
        public string QuestionId
        {
            get { return GetProperty(QuestionIdProperty); }
            set { SetProperty(QuestionIdProperty, value); }
        }

        /// <summary>
        /// Guid.Empty counts as no OCIL id and is written as DBNull on insert; Fetch does not load
        /// this column and Child_Update does not send it, so objects read from the database keep
        /// Guid.Empty.
        /// </summary>
        public static readonly PropertyInfo<Guid> OcilIdProperty = RegisterProperty<Guid>(p => p.OcilId, "OcilId");
        public Guid OcilId
        {
            get { return GetProperty(OcilIdProperty); }
            set { SetProperty(OcilIdProperty, value); }
        }
        /// <summary>
        /// Creates a new Variable
        /// </summary>
        /// <returns></returns>
        internal static Variable NewVariable()
        {
            // CreateChild runs Child_Create, so the new object starts with null texts and revision
            // 0 and is marked new, which makes a later save call Child_Insert.
            return DataPortal.CreateChild<Variable>();
        }
        /// <summary>
        /// Creates an instance of Variable marks all as old and chaecks the rule
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        internal static Variable GetVariable(SafeDataReader dr)
        {
            Variable variable = new Variable();
            // Repeats what the constructor already does; the object stays a child either way, so
            // it can be saved only through its parent.
            variable.MarkAsChild();
            // Fetch uses LoadProperty, which sets values without marking the object dirty, so a
            // freshly read variable is not sent back on save unless it is edited.
            variable.Fetch(dr);
            // Marking old makes IsNew false, so a later save routes to Child_Update or
            // Child_DeleteSelf instead of Child_Insert.
            variable.MarkOld();
            // Rules are checked only after all fields are loaded, so the broken-rule state matches
            // the stored values.
            variable.BusinessRules.CheckRules();
            return variable;
        }
        /// <summary>
        /// Creates an instance of  and marks as child.
        /// 
        /// </summary>
        private Variable()
        {
            // The private constructor forces callers to use NewVariable or GetVariable, and
            // marking as child stops the object from being saved as a root.
            MarkAsChild();
        }
        /// <summary>
        /// RunLocal keeps creation on the client, so a blank variable needs no trip to the server
        /// or database.
        /// </summary>
        [RunLocal]
        protected override void Child_Create()
        {
            LoadProperty(DescriptionProperty, null);
            LoadProperty(DescriptionLangProperty, null);
            LoadProperty(ValueProperty, null);
            LoadProperty(DefaultValueProperty, null);
            LoadProperty(QuestionIdProperty, null);
            // Revision starts at 0 rather than null, so inserting an unedited new variable sends
            // 0, not DBNull.
            LoadProperty(RevisionProperty, 0);
            DataPortalHookArgs args = new DataPortalHookArgs();
            base.Child_Create();
        }/// <summary>
        /// Fetches the data from the data base.
        /// </summary>
        /// <param name="dr"></param>
        private void Fetch(SafeDataReader dr)
        {
            // Column names must match the result set of the procedure that feeds the reader; a
            // missing column makes the read fail.
            LoadProperty(IdProperty, dr.GetString("Id"));
            LoadProperty(RevisionProperty, dr.GetValue("Revision"));
            LoadProperty(VariableTypeIdProperty, dr.GetByte("VariableTypeId"));
            LoadProperty(DataTypeIdProperty, dr.GetByte("DataTypeId"));
            // SafeDataReader turns a null string column into an empty string, so the IsDBNull
            // check keeps it null and a later save writes DBNull again instead of an empty string.
            LoadProperty(DescriptionProperty, !dr.IsDBNull("Description") ? dr.GetString("Description") : null);
            LoadProperty(DescriptionLangProperty, !dr.IsDBNull("DescriptionLang") ? dr.GetString("DescriptionLang") : null);
            LoadProperty(ValueProperty, !dr.IsDBNull("Value") ? dr.GetString("Value") : null);
            LoadProperty(DefaultValueProperty, !dr.IsDBNull("DefaultValue") ? dr.GetString("DefaultValue") : null);
            LoadProperty(QuestionIdProperty, !dr.IsDBNull("QuestionId") ? dr.GetString("QuestionId") : null);
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }
        /// <summary>
        /// Adds Variable to the database.
        /// 
        /// Validates if the user is administrator or power users
        /// call the stored procedure RAM.AddVariable in the Database to Add the variable.
        /// </summary>
        private void Child_Insert()
        {
            // Authorization runs before any connection is opened, so the check happens ahead of
            // any database work.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager cn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cm = SQLHelper.GetCommand("RAM.AddVariable", cn.Connection))
                {
                    cm.CommandType = CommandType.StoredProcedure;

                    cm.Parameters.AddWithValue("@Id", this.ReadProperty(IdProperty)).DbType = DbType.String;
                    // A null revision is sent as DBNull and a value such as 3 is sent as 3; the
                    // cast to object lets both branches share one type.
                    cm.Parameters.AddWithValue("@Revision", !this.ReadProperty(RevisionProperty).HasValue ? DBNull.Value : ((object)(this.ReadProperty(RevisionProperty).Value))).DbType = DbType.Int32;
                    cm.Parameters.AddWithValue("@VariableTypeId", this.ReadProperty(VariableTypeIdProperty)).DbType = DbType.Byte;
                    cm.Parameters.AddWithValue("@DataTypeId", this.ReadProperty(DataTypeIdProperty)).DbType = DbType.Byte;
                    // Each nullable text follows the same pattern: null becomes DBNull, anything
                    // else, including an empty string, is sent unchanged.
                    cm.Parameters.AddWithValue("@Description", (this.ReadProperty(DescriptionProperty) != null) ? (this.ReadProperty(DescriptionProperty)) : ((object)(DBNull.Value))).DbType = DbType.String;
                    cm.Parameters.AddWithValue("@DescriptionLang", (this.ReadProperty(DescriptionLangProperty) != null) ? (this.ReadProperty(DescriptionLangProperty)) : ((object)(DBNull.Value))).DbType = DbType.String;
                    cm.Parameters.AddWithValue("@Value", (this.ReadProperty(ValueProperty) != null) ? (this.ReadProperty(ValueProperty)) : ((object)(DBNull.Value))).DbType = DbType.String;
                    cm.Parameters.AddWithValue("@DefaultValue", (this.ReadProperty(DefaultValueProperty) != null) ? (this.ReadProperty(DefaultValueProperty)) : ((object)(DBNull.Value))).DbType = DbType.String;
                    cm.Parameters.AddWithValue("@QuestionId", (this.ReadProperty(QuestionIdProperty) != null) ? (this.ReadProperty(QuestionIdProperty)) : ((object)(DBNull.Value))).DbType = DbType.String;
                    // Only insert passes the OCIL id; Guid.Empty is sent as DBNull and any other
                    // Guid as is.
                    cm.Parameters.AddWithValue("@OcilId", (!this.ReadProperty(OcilIdProperty).Equals(Guid.Empty)) ? (this.ReadProperty(OcilIdProperty)) : ((object)(DBNull.Value))).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cm);
                    cm.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Updates the Variable to the database.
        /// 
        /// Validates if the user is administrator or power users, 
        /// call the stored procedure RAM.UpdateVariable in the Database to Update the variable.
        /// </summary>
        private void Child_Update()
        {
            // Same authorization as insert, run before the connection is opened.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager cn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cm = SQLHelper.GetCommand("RAM.UpdateVariable", cn.Connection))
                {
                    cm.CommandType = CommandType.StoredProcedure;

                    // Update sends the same fields as insert except OcilId, so a changed OcilId is
                    // not passed to the update procedure.
                    cm.Parameters.AddWithValue("@Id", this.ReadProperty(IdProperty)).DbType = DbType.String;
                    cm.Parameters.AddWithValue("@Revision", !this.ReadProperty(RevisionProperty).HasValue ? DBNull.Value : ((object)(this.ReadProperty(RevisionProperty).Value))).DbType = DbType.Int32;
                    cm.Parameters.AddWithValue("@VariableTypeId", this.ReadProperty(VariableTypeIdProperty)).DbType = DbType.Byte;
                    cm.Parameters.AddWithValue("@DataTypeId", this.ReadProperty(DataTypeIdProperty)).DbType = DbType.Byte;
                    cm.Parameters.AddWithValue("@Description", (this.ReadProperty(DescriptionProperty) != null) ? (this.ReadProperty(DescriptionProperty)) : ((object)(DBNull.Value))).DbType = DbType.String;
                    cm.Parameters.AddWithValue("@DescriptionLang", (this.ReadProperty(DescriptionLangProperty) != null) ? (this.ReadProperty(DescriptionLangProperty)) : ((object)(DBNull.Value))).DbType = DbType.String;
                    cm.Parameters.AddWithValue("@Value", (this.ReadProperty(ValueProperty) != null) ? (this.ReadProperty(ValueProperty)) : ((object)(DBNull.Value))).DbType = DbType.String;
                    cm.Parameters.AddWithValue("@DefaultValue", (this.ReadProperty(DefaultValueProperty) != null) ? (this.ReadProperty(DefaultValueProperty)) : ((object)(DBNull.Value))).DbType = DbType.String;
                    cm.Parameters.AddWithValue("@QuestionId", (this.ReadProperty(QuestionIdProperty) != null) ? (this.ReadProperty(QuestionIdProperty)) : ((object)(DBNull.Value))).DbType = DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cm);
                    cm.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Deleted the Variable from database.
        /// 
        /// Validates if the user is administrator or power users,
        /// call the stored procedure RAM.DeleteVariable in the Database to Delete the variable.
        /// </summary>
        private void Child_DeleteSelf()
        {
            // Delete requires the same admin or power-user rights as insert and update.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager cn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cm = SQLHelper.GetCommand("RAM.DeleteVariable", cn.Connection))
                {
                    cm.CommandType = CommandType.StoredProcedure;

                    // Only the Id is passed, so the delete procedure finds the row by this key
                    // alone.
                    cm.Parameters.AddWithValue("@Id", this.ReadProperty(IdProperty)).DbType = DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cm);
                    cm.ExecuteNonQuery();
                }
            }
        }
    }


}
