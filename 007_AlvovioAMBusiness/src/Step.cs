/*
 * Represents one step as a CSLA child business object whose fields live in registered PropertyInfo
 * slots, with a lazily loaded ReferenceList attached. A parent builds existing steps from a
 * SafeDataReader through GetStep, and the data portal calls Child_Create for new ones. Saving a
 * step runs Child_Insert, Child_Update or Child_DeleteSelf, each of which first calls the
 * admin-or-power-user check and then runs one stored procedure. Insert and update then save the
 * reference list through SaveProperties, so the list is written only after the step row.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using System.DirectoryServices;
using System.Security.Principal;
using System.Security.AccessControl;
using System.ComponentModel;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class Step : BusinessBase<Step>
    {
        #region Collection Business Methods

        /// <summary>
        /// Registering the list lets the getter ask the field manager whether it has been loaded
        /// yet, which makes the first access different from later ones.
        /// </summary>
        public static readonly PropertyInfo<ReferenceList> ReferenceListProperty = RegisterProperty<ReferenceList>(p => p.ReferenceList, "ReferenceList");

        ReferenceList _referenceList;

        /// <summary>
        /// Loads the list on first read: a new step gets an empty list, and an existing step
        /// fetches the list for its Id. Either result is put into the field manager, so later reads
        /// return the cached field. The setter replaces the field and the field-manager slot
        /// together.
        /// </summary>
        public ReferenceList ReferenceList
        {
            get
            {
                if (!FieldManager.FieldExists(ReferenceListProperty))
                {

                    if (IsNew)
                    {
                        _referenceList = ReferenceList.NewReferenceList();
                    }
                    else
                    {
                        // The list is looked up by the string form of the step's Guid.
                        _referenceList = ReferenceList.GetReferenceList(Id.ToString());
                    }

                    //populate the FieldManager with the child collection
                    LoadProperty<ReferenceList>(ReferenceListProperty, _referenceList);
                }
                return _referenceList;

            }
            set
            {
                _referenceList = value;
                LoadProperty<ReferenceList>(ReferenceListProperty, _referenceList);
            }
        }

        /// <summary>
        /// _referenceList stays null until the getter or setter has run, so a step whose list was
        /// never touched saves no references. The field is replaced with the object that Save
        /// returns.
        /// </summary>
        protected virtual void SaveProperties()
        {
            if (_referenceList != null)
            {

                _referenceList = _referenceList.Save();

            }
        }

        #endregion

        #region Business Methods

        /// <summary>
        /// The key is assigned by Child_Create for new steps or read by Fetch for stored ones, and
        /// every stored procedure below is keyed by it.
        /// </summary>
        public static readonly PropertyInfo<Guid> IdProperty = RegisterProperty<Guid>(p => p.Id, "Id");
        public Guid Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        /// <summary>
        /// Defaults to null, which the insert and update commands send as DBNull.
        /// </summary>
        public static readonly PropertyInfo<Guid?> ParentIdProperty = RegisterProperty<Guid?>(p => p.ParentStepId, "Parent Step Id", null);
        public Guid? ParentStepId
        {
            get { return GetProperty(ParentIdProperty); }
            set { SetProperty(ParentIdProperty, value); }
        }

        public static readonly PropertyInfo<Guid> InstructionIdProperty = RegisterProperty<Guid>(p => p.InstructionId, "Instruction Id");
        public Guid InstructionId
        {
            get { return GetProperty(InstructionIdProperty); }
            set { SetProperty(InstructionIdProperty, value); }
        }

        /// <summary>
        /// Defaults to null, and a null value is written as DBNull rather than as an empty string.
        /// </summary>
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, "Description", null);
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptionLangProperty = RegisterProperty<string>(p => p.DescriptionLang, "Description Lang", null);
        public string DescriptionLang
        {
            get { return GetProperty(DescriptionLangProperty); }
            set { SetProperty(DescriptionLangProperty, value); }
        }

        public static readonly PropertyInfo<bool> IsDoneProperty = RegisterProperty<bool>(p => p.IsDone, "Is Done");
        public bool IsDone
        {
            get { return GetProperty(IsDoneProperty); }
            set { SetProperty(IsDoneProperty, value); }
        }

        public static readonly PropertyInfo<bool> IsRequiredProperty = RegisterProperty<bool>(p => p.IsRequired, "Is Required");
        public bool IsRequired
        {
            get { return GetProperty(IsRequiredProperty); }
            set { SetProperty(IsRequiredProperty, value); }
        }


        /// <summary>
        /// Stored as a SmartDate but exposed as a string, so callers read and write it as text. The
        /// insert and update commands pass its DBValue.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> CreatedDateProperty = RegisterProperty<SmartDate>(p => p.CreatedDate, "Created Date");
        public string CreatedDate
        {
            get { return GetPropertyConvert<SmartDate, string>(CreatedDateProperty); }
            set { SetPropertyConvert<SmartDate, string>(CreatedDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ModifiedDateProperty = RegisterProperty<SmartDate>(p => p.ModifiedDate, "Modified Date");
        public string ModifiedDate
        {
            get { return GetPropertyConvert<SmartDate, string>(ModifiedDateProperty); }
            set { SetPropertyConvert<SmartDate, string>(ModifiedDateProperty, value); }
        }
       
        #endregion

        #region Factory Methods

        /// <summary>
        /// The order matters here. Fetch uses LoadProperty, which runs no rules, so CheckRules runs
        /// afterwards to validate the loaded values. MarkOld makes the next save an update instead
        /// of an insert.
        /// </summary>
        internal static Step GetStep(SafeDataReader dr)
        {
            Step child = new Step();
            child.MarkAsChild();
            child.Fetch(dr);
            child.MarkOld();
            child.BusinessRules.CheckRules();
            return child;
        }

        /// <summary>
        /// The private constructor forces creation through GetStep or the data portal. MarkAsChild
        /// means the step is saved through its parent, not on its own.
        /// </summary>
        private Step()
        {
            MarkAsChild();
        }

        /// <summary>
        /// RunLocal keeps creation on the client. A new Guid is loaded without rule checks, so the
        /// key exists before any insert.
        /// </summary>
        [RunLocal]
        protected override void Child_Create()
        {
            LoadProperty(IdProperty, Guid.NewGuid());          
            var args = new DataPortalHookArgs();        
            base.Child_Create();
        }

        #endregion

        #region Data Access


        /// <summary>
        /// Columns are read by name. Description and DescriptionLang are checked with IsDBNull
        /// first because SafeDataReader.GetString turns database nulls into empty strings, and this
        /// keeps null as null.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(IdProperty, dr.GetGuid("Id"));
            // A null ParentStepId column has to end up as a null Guid?, which matches the
            // parameterless root case the insert writes.
            LoadProperty(ParentIdProperty, (Guid?)dr.GetValue("ParentStepId"));
            LoadProperty(InstructionIdProperty, dr.GetGuid("InstructionId"));                        
            LoadProperty(DescriptionProperty, !dr.IsDBNull("Description") ? dr.GetString("Description").ToString() : null);
            LoadProperty(DescriptionLangProperty, !dr.IsDBNull("DescriptionLang") ? dr.GetString("DescriptionLang").ToString() : null);
            LoadProperty(IsDoneProperty, dr.GetBoolean("IsDone"));
            LoadProperty(IsRequiredProperty, dr.GetBoolean("IsRequired"));
            LoadProperty(CreatedDateProperty, dr.GetDateTime("CreatedDate"));
            LoadProperty(ModifiedDateProperty, dr.GetDateTime("ModifiedDate"));

            var args = new DataPortalHookArgs(dr);


        }

        /// <summary>
        /// Called by the data portal when a new child is saved through its parent. The
        /// authorization call comes before any connection or command is created.
        /// </summary>
        private void Child_Insert()
        {
            // 203600 - Prevent users from modifying the knowledge base at runtime.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddStep", cm.Connection))
                {


                    cmd.CommandType = CommandType.StoredProcedure;                    
                    cmd.Parameters.AddWithValue("@Id", this.ReadProperty(IdProperty)).DbType = DbType.Guid;
                    // A Guid? with no value is sent as DBNull. The explicit DbType keeps the
                    // parameter typed as Guid even when its value is DBNull.
                    cmd.Parameters.AddWithValue("@ParentStepId", !this.ReadProperty(ParentIdProperty).HasValue ? DBNull.Value : (object)this.ReadProperty(ParentIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@InstructionId", this.ReadProperty(InstructionIdProperty)).DbType = DbType.Guid;
                    // The cast to object is needed so both branches of the conditional share a
                    // type with DBNull.Value.
                    cmd.Parameters.AddWithValue("@Description", this.ReadProperty(DescriptionProperty) != null ? (object)this.ReadProperty(DescriptionProperty) : DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@DescriptionLang", this.ReadProperty(DescriptionLangProperty) != null ? (object)this.ReadProperty(DescriptionLangProperty) : DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@IsDone", this.ReadProperty(IsDoneProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@IsRequired", this.ReadProperty(IsRequiredProperty)).DbType = DbType.Boolean;
                    // DBValue supplies the database form of the SmartDate, so the parameter does
                    // not depend on the string conversion used by the public property.
                    cmd.Parameters.AddWithValue("@CreatedDate", this.ReadProperty(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", this.ReadProperty(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
            // Runs after the using blocks, so the step row is written before its references are
            // saved.
            SaveProperties();
        }

        /// <summary>
        /// Called for a step that was fetched or already inserted. It sends the same full parameter
        /// set as the insert, so every column is rewritten, including CreatedDate.
        /// </summary>
        private void Child_Update()
        {
            // 203600 - Prevent users from modifying the knowledge base at runtime.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateStep", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;                    
                    cmd.Parameters.AddWithValue("@Id", this.ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ParentStepId", !this.ReadProperty(ParentIdProperty).HasValue ? DBNull.Value : (object)this.ReadProperty(ParentIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@InstructionId", this.ReadProperty(InstructionIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Description", this.ReadProperty(DescriptionProperty) != null ? (object)this.ReadProperty(DescriptionProperty) : DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@DescriptionLang", this.ReadProperty(DescriptionLangProperty) != null ? (object)this.ReadProperty(DescriptionLangProperty) : DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@IsDone", this.ReadProperty(IsDoneProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@IsRequired", this.ReadProperty(IsRequiredProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@CreatedDate", this.ReadProperty(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", this.ReadProperty(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;


                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }

            // Saves references after the step row is updated, matching the insert order.
            SaveProperties();
        }

        /// <summary>
        /// Sends only the Id. Unlike insert and update, it does not call SaveProperties, so the
        /// reference list is not saved here.
        /// </summary>
        private void Child_DeleteSelf()
        {
            // 203600 - Prevent users from modifying the knowledge base at runtime.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteStep", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", this.ReadProperty(IdProperty)).DbType = DbType.Guid;
                    
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion
    }
}
