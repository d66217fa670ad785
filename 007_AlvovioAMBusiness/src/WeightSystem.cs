/*
 * Represents one weight-system row as an editable CSLA child object and saves it through stored
 * procedures. A row is loaded from a data reader by GetWeightSystem, or created empty with a fresh
 * Guid by NewWeightSystem. Edits go through SetProperty, which tracks changes. When the owning
 * list saves, CSLA calls Child_Insert, Child_Update or Child_DeleteSelf depending on whether the
 * item is new, changed or deleted. Four display strings come from the same row. When a lookup list
 * has been attached, setting one of those strings also rewrites the matching numeric Id.
 */
namespace Alvovio.AM.Business
{
    using System;
    using Csla;
    using System.Data.SqlClient;
    using Csla.Serialization;
    using Csla.Data;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Data;

    /// <summary>
    /// Every instance is marked as a child, so it is saved only as part of its parent list and
    /// never on its own.
    /// </summary>
    [Serializable()]
    public class WeightSystem : BusinessBase<WeightSystem>
    {

        #region Business Methods

        /// <summary>
        /// Primary key. New objects get a random Guid in Child_Create, and fetched objects read it
        /// from the "Id" column. Child_DeleteSelf sends Guid.Empty as a database null.
        /// </summary>
        public static readonly PropertyInfo<Guid> IdProperty = RegisterProperty<Guid>(p => p.Id, "Id");
        public Guid Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        public static readonly PropertyInfo<Guid> OcilIdProperty = RegisterProperty<Guid>(p => p.OcilId, "Ocil Id");
        public Guid OcilId
        {
            get { return GetProperty(OcilIdProperty); }
            set { SetProperty(OcilIdProperty, value); }
        }

        /// <summary>
        /// Stored in a byte, so only 0 to 255 fit, and it is sent to the procedures as DbType.Byte.
        /// </summary>
        public static readonly PropertyInfo<byte> WeightTypeIdProperty = RegisterProperty<byte>(p => p.WeightTypeId, "Weight Type Id");
        public byte WeightTypeId
        {
            get { return GetProperty(WeightTypeIdProperty); }
            set { SetProperty(WeightTypeIdProperty, value); }
        }

        /// <summary>
        /// Besides direct assignment, the WeightSysName setter overwrites this when weightNameList
        /// is attached.
        /// </summary>
        public static readonly PropertyInfo<short> NameIdProperty = RegisterProperty<short>(p => p.NameId, "Name Id");
        public short NameId
        {
            get { return GetProperty(NameIdProperty); }
            set { SetProperty(NameIdProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, "Description");
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        /// <summary>
        /// The WeightColor setter overwrites this when weightColorList is attached.
        /// </summary>
        public static readonly PropertyInfo<short> ColorIdProperty = RegisterProperty<short>(p => p.ColorId, "Color Id");
        public short ColorId
        {
            get { return GetProperty(ColorIdProperty); }
            set { SetProperty(ColorIdProperty, value); }
        }

        /// <summary>
        /// The TextColor setter overwrites this when weightColorList is attached.
        /// </summary>
        public static readonly PropertyInfo<short> ForeColorIdProperty = RegisterProperty<short>(p => p.ForeColorId, "Fore Color Id");
        public short ForeColorId
        {
            get { return GetProperty(ForeColorIdProperty); }
            set { SetProperty(ForeColorIdProperty, value); }
        }

        /// <summary>
        /// A byte from 0 to 255, sent as DbType.Byte, so an int value must be cast before
        /// assigning.
        /// </summary>
        public static readonly PropertyInfo<byte> ValueProperty = RegisterProperty<byte>(p => p.Value, "Value");
        public byte Value
        {
            get { return GetProperty(ValueProperty); }
            set { SetProperty(ValueProperty, value); }
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// CreateChild runs Child_Create locally. The result is new, so the first save of its list
        /// inserts it.
        /// </summary>
        internal static WeightSystem NewWeightSystem()
        {
            return DataPortal.CreateChild<WeightSystem>();
        }

        /// <summary>
        /// Builds an item from the reader's current row. The order matters: properties are loaded
        /// first, MarkOld then clears the new and dirty flags so a save updates rather than
        /// inserts, and CheckRules runs last because LoadProperty skips validation.
        /// </summary>
        internal static WeightSystem GetWeightSystem(SafeDataReader dr)
        {
            WeightSystem obj = new WeightSystem();
            obj.MarkAsChild();
            obj.Fetch(dr);
            obj.MarkOld();
            obj.BusinessRules.CheckRules();
            return obj;
        }

        /// <summary>
        /// Private so callers must use the factories. Marking as child here means even the
        /// CSLA-created instance in NewWeightSystem is a child.
        /// </summary>
        private WeightSystem()
        {
            MarkAsChild();
        }

        [Csla.RunLocal]
        protected override void Child_Create()
        {
            // LoadProperty assigns the key without running rules or marking the property changed,
            // before base.Child_Create runs the rule checks.
            LoadProperty(IdProperty, System.Guid.NewGuid());
            var args = new DataPortalHookArgs();
            base.Child_Create();
        }

        /// <summary>
        /// Called by CSLA when the parent list saves a new item. The authorization helper runs
        /// before any connection is opened, so an exception it raises stops the insert before any
        /// SQL runs.
        /// </summary>
        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (var cmd = SQLHelper.GetCommand("RAM.AddWeightSystem", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // ReadProperty reads values without property-level authorization checks. All
                    // eight values are sent in the same order and with the same types as in
                    // Child_Update.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@OcilId", ReadProperty(OcilIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@WeightTypeId", ReadProperty(WeightTypeIdProperty)).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@NameId", ReadProperty(NameIdProperty)).DbType = DbType.Int16;
                    cmd.Parameters.AddWithValue("@Description", ReadProperty(DescriptionProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ColorId", ReadProperty(ColorIdProperty)).DbType = DbType.Int16;
                    cmd.Parameters.AddWithValue("@ForeColorId", ReadProperty(ForeColorIdProperty)).DbType = DbType.Int16;
                    cmd.Parameters.AddWithValue("@Value", ReadProperty(ValueProperty)).DbType = DbType.Byte;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Called for items that are not new but have changes. It sends every column, not only the
        /// changed ones.
        /// </summary>
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (var cmd = SQLHelper.GetCommand("RAM.UpdateWeightSystem", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@OcilId", ReadProperty(OcilIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@WeightTypeId", ReadProperty(WeightTypeIdProperty)).DbType = DbType.Byte;
                    cmd.Parameters.AddWithValue("@NameId", ReadProperty(NameIdProperty)).DbType = DbType.Int16;
                    cmd.Parameters.AddWithValue("@Description", ReadProperty(DescriptionProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ColorId", ReadProperty(ColorIdProperty)).DbType = DbType.Int16;
                    cmd.Parameters.AddWithValue("@ForeColorId", ReadProperty(ForeColorIdProperty)).DbType = DbType.Int16;
                    cmd.Parameters.AddWithValue("@Value", ReadProperty(ValueProperty)).DbType = DbType.Byte;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Called for non-new items that were removed into the list's DeletedList. New items that
        /// were removed never reach the database.
        /// </summary>
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (var cmd = SQLHelper.GetCommand("RAM.DeleteWeightSystem", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // An Id equal to Guid.Empty is passed as DBNull.Value, so a
                    // default-constructed key becomes a database null.
                    cmd.Parameters.AddWithValue("@Id", (ReadProperty(IdProperty)).Equals(Guid.Empty) ? DBNull.Value : (object)ReadProperty(IdProperty)).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Child Data Portal

        /// <summary>
        /// Reads columns by name from the current row. SafeDataReader gives default values for
        /// database nulls, for example "" for Description and 0 for the numeric Ids.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(IdProperty, dr.GetGuid("Id"));
            LoadProperty(OcilIdProperty, dr.GetGuid("OcilId"));
            LoadProperty(WeightTypeIdProperty, dr.GetByte("WeightTypeId"));
            LoadProperty(NameIdProperty, dr.GetInt16("NameId"));
            LoadProperty(DescriptionProperty, dr.GetString("Description"));
            LoadProperty(ColorIdProperty, dr.GetInt16("ColorId"));
            LoadProperty(ForeColorIdProperty, dr.GetInt16("ForeColorId"));
            LoadProperty(ValueProperty, dr.GetByte("Value"));


            // These joined display names are loaded with LoadProperty, which bypasses the custom
            // setters. Loading therefore never triggers the lookup that would rewrite NameId,
            // ColorId or ForeColorId.
            LoadProperty(WeightTypeNameProperty, dr.GetString("WeightTypeName"));
            LoadProperty(WeightSysNameProperty, dr.GetString("WeightSysName"));
            LoadProperty(WeightColorProperty, dr.GetString("WeightColor"));
            LoadProperty(TextColorProperty, dr.GetString("TextColor"));



            var args = new DataPortalHookArgs(dr);
        }
        #endregion

        #region Extra methods and properties

        /// <summary>
        /// Lookup lists used by the string setters below. Nothing in this class assigns them. While
        /// they are null, setting a name or color only stores the string.
        /// </summary>
        internal WeightColorList weightColorList;

        internal WeightNameList weightNameList;

        public static readonly PropertyInfo<string> WeightTypeNameProperty = RegisterProperty<string>(p => p.WeightTypeName, "WeightTypeName");
        public string WeightTypeName
        {
            get { return GetProperty(WeightTypeNameProperty); }
            set { SetProperty(WeightTypeNameProperty, value); }
        }

        public static readonly PropertyInfo<string> WeightSysNameProperty = RegisterProperty<string>(p => p.WeightSysName, "WeightSysName");
        public string WeightSysName
        {
            get { return GetProperty(WeightSysNameProperty); }
            // The string is stored first and then read back for the lookup. Assigning NameId goes
            // through its setter, so it is also tracked as a change.
            set
            {
                SetProperty(WeightSysNameProperty, value);
                if (weightNameList != null)
                {
                    this.NameId = weightNameList.GetWeightNameId(this.WeightSysName);
                }
            }
        }

        public static readonly PropertyInfo<string> WeightColorProperty = RegisterProperty<string>(p => p.WeightColor, "WeightColor");
        public string WeightColor
        {
            get { return GetProperty(WeightColorProperty); }
            // Translates the color text into ColorId through weightColorList when that list is
            // attached.
            set
            {
                SetProperty(WeightColorProperty, value);

                if (weightColorList != null)
                {
                    this.ColorId = weightColorList.GetColorId(this.WeightColor);
                }
            }
        }

        public static readonly PropertyInfo<string> TextColorProperty = RegisterProperty<string>(p => p.TextColor, "TextColor");
        public string TextColor
        {
            get { return GetProperty(TextColorProperty); }
            // Uses the same weightColorList as WeightColor but writes the result to ForeColorId
            // instead.
            set
            {
                SetProperty(TextColorProperty, value);
                if (weightColorList != null)
                {
                    this.ForeColorId = weightColorList.GetColorId(TextColor);
                }
            }
        }
        #endregion
    }
}
