/*
 * Represents one reference with an id, a text value, an href and an optional language, as a CSLA
 * child object that ReferenceList builds from a SafeDataReader. The factory fills the fields and
 * marks the object old. When the list is saved, Child_Insert, Child_Update or Child_DeleteSelf
 * each check authorization, open their own connection scope and call one stored procedure with all
 * four values. Lang is the one field whose database null is read and written as a null instead of
 * passing through SafeDataReader's plain string read.
 */
using System;
using System.Linq.Expressions;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Reference (editable child object).
    /// </summary>
    /// <remarks>
    /// This class is an item of <see cref="ReferenceList"/> collection.
    /// </remarks>
    [Serializable]
    public partial class Reference : BusinessBase<Reference>
    {

        #region Properties

        #region Id
        /// <summary>
        /// Maintains metadata about <see cref="Id"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> IdProperty = RegisterProperty<string>(p => p.Id, "Id");
        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>The Id.</value>
        public string Id
        {
            get { return GetProperty(IdProperty); }
            // Id is shared by all references of one parent: ReferenceList.Import and Copy set it
            // to a parent id, and ReferenceList's fetch by id filters on it.
            set { SetProperty(IdProperty, value); }
        }

        #endregion

        #region Value
        /// <summary>
        /// Maintains metadata about <see cref="Value"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value, "Value");
        /// <summary>
        /// Gets or sets the Value.
        /// </summary>
        /// <value>The Value.</value>
        public string Value
        {
            get { return GetProperty(ValueProperty); }
            set { SetProperty(ValueProperty, value); }
        }

        #endregion

        #region HRef
        /// <summary>
        /// Maintains metadata about <see cref="HRef"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> HRefProperty = RegisterProperty<string>(p => p.HRef, "HRef");
        /// <summary>
        /// Gets or sets the HRef.
        /// </summary>
        /// <value>The HRef.</value>
        public string HRef
        {
            get { return GetProperty(HRefProperty); }
            // On import, HRef is set only from an href attribute; when that attribute is absent,
            // the property keeps whatever value the new item started with.
            set { SetProperty(HRefProperty, value); }
        }

        #endregion

        #region Lang
        /// <summary>
        /// Maintains metadata about <see cref="Lang"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> LangProperty = RegisterProperty<string>(p => p.Lang, "Lang", null);
        /// <summary>
        /// Gets or sets the Lang.
        /// </summary>
        /// <value>The Lang.</value>
        public string Lang
        {
            get { return GetProperty(LangProperty); }
            // LangProperty is registered with a null default, so a new Reference starts with no
            // language, and the write methods then send a database null for it.
            set { SetProperty(LangProperty, value); }
        }

        #endregion

        #endregion

        #region Factory Methods

        /// <summary>
        /// Builds one item from the reader's current row; the caller must already have called Read
        /// on the reader.
        /// </summary>
        internal static Reference GetReference(SafeDataReader dr)
        {
            Reference obj = new Reference();
            obj.MarkAsChild();
            obj.Fetch(dr);
            // MarkOld clears the new and dirty flags, so a later save updates this row instead of
            // inserting it again.
            obj.MarkOld();
            // check all object rules and property rules
            obj.BusinessRules.CheckRules();
            return obj;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Private, so instances are created only through the factory or CSLA's data portal; the
        /// factory repeats MarkAsChild.
        /// </summary>
        private Reference()
        {
            /* require use of factory method */
            MarkAsChild();
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Fields are loaded without change notifications or dirty marking; the factory then runs
        /// the rules.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(IdProperty, dr.GetString("Id"));
            LoadProperty(ValueProperty, dr.GetString("Value"));
            LoadProperty(HRefProperty, dr.GetString("HRef"));
            // Lang is checked for DBNull first so that a null column stays null in the object; a
            // plain GetString on SafeDataReader would replace the null with a string, and the
            // writes below would then store text instead of NULL.
            LoadProperty(LangProperty, !dr.IsDBNull("Lang") ? dr.GetString("Lang") : null);
            var args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Runs for new items when the owning list saves; authorization is checked before the
        /// connection scope is opened.
        /// </summary>
        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddReference", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Value", ReadProperty(ValueProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@HRef", ReadProperty(HRefProperty)).DbType = DbType.String;
                    // A null Lang is swapped for DBNull.Value because SqlClient does not send a
                    // parameter whose value is null. The casts to object give both branches of the
                    // conditional the same type.
                    cmd.Parameters.AddWithValue("@Lang", (ReadProperty(LangProperty) != null) ? (object)ReadProperty(LangProperty) : (object)DBNull.Value).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs for loaded items that have become dirty and sends the same four values as
        /// Child_Insert, including the same null handling for Lang.
        /// </summary>
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateReference", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Value", ReadProperty(ValueProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@HRef", ReadProperty(HRefProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Lang", (ReadProperty(LangProperty) != null) ? (object)ReadProperty(LangProperty) : (object)DBNull.Value).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Unlike QuestionVariableMap's delete, this one passes every field, including Lang with
        /// the same null handling, so the stored procedure receives the whole row and not only the
        /// id.
        /// </summary>
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteReference", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Value", ReadProperty(ValueProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@HRef", ReadProperty(HRefProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Lang", (ReadProperty(LangProperty) != null) ? (object)ReadProperty(LangProperty) : (object)DBNull.Value).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
