/*
 * Represents one test action as a CSLA child object and writes it through stored procedures
 * together with its conditions. NewTestAction yields an object with a generated OCIL-style id.
 * GetTestAction builds one from a data reader row and marks it old, so a later save updates it
 * rather than inserting it. AddResultWhenTrue and AddResultWhenFalse each append both a Condition
 * and a map entry linking that condition to this action's Id. On insert or update the action row
 * is written first and then both lists are saved; insert, update and delete each begin with the
 * admin or power-user authorization check.
 */
using System;
using System.Text;
using Csla;
using System.Data.SqlClient;
using System.Data;
using Csla.Data;
using System.Transactions;
using RAMServices.Definitions;
using System.Data.SqlTypes;
using System.ServiceModel;
using RAMServices.Client;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class TestAction : BusinessBase<TestAction>
    {
        internal void DeleteTeatActionRelatedData(string testActionId)
        {
            using(SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString())){
                using (SqlCommand command = SQLHelper.GetCommand("RAM.DeleteTestActionRelatedData", connectionManager.Connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@Id", this.Id).DbType = DbType.String;
                        command.ExecuteNonQuery();
                    }
            }
        }

        #region properties
        /// <summary>
        /// Gets or sets the oci l id.
        /// </summary>
        /// <value>The oci l id.</value>
        public static readonly PropertyInfo<Guid> OcilIdProperty = RegisterProperty<Guid>(p => p.OcilId, "OcilId");
        public Guid OcilId
        {
            get { return GetProperty(OcilIdProperty); }
            set { SetProperty(OcilIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the condition list.
        /// </summary>
        /// <value>The condition list.</value>
        public static readonly PropertyInfo<ConditionList> ConditionListProperty = RegisterProperty<ConditionList>(typeof(TestAction), new PropertyInfo<ConditionList>("ConditionList Object"));
        /// <summary>
        /// Created on first read, when LoadProperty stores an empty list without marking this
        /// object as changed.
        /// </summary>
        public ConditionList ConditionList
        {
            get
            {
                if (!(FieldManager.FieldExists(ConditionListProperty)))
                {
                    LoadProperty(ConditionListProperty, ConditionList.NewConditionList());
                }
                return GetProperty(ConditionListProperty);
            }
            set { SetProperty(ConditionListProperty, value); }
        }

        /// <summary>
        /// Adds the result when true.
        /// </summary>
        public void AddResultWhenTrue(ConditionResult conditionResult) 
        {
            // Validation runs first, so an invalid value throws before any condition or map entry
            // is added.
            ValidateBooleanResult(conditionResult);
            // Example: AddResultWhenTrue(ConditionResult.PASS) adds a Condition whose
            // ConditionTypeId is (byte)Conditions.when_true and whose ResultId is
            // (byte)ConditionResult.PASS, plus a map entry pointing at that condition's Id.
            UpdateConditionList(conditionResult, Conditions.when_true);
        }

        /// <summary>
        /// Adds the result when false.
        /// </summary>
        public void AddResultWhenFalse(ConditionResult conditionResult) 
        {
            ValidateBooleanResult(conditionResult);
            UpdateConditionList(conditionResult, Conditions.when_false);
        }

        /// <summary>
        /// Gets or sets the test action condition map list.
        /// </summary>
        /// <value>The test action condition map list.</value>
        protected static readonly PropertyInfo<TestActionConditionMapList> TestActionConditionMapListProperty = RegisterProperty<TestActionConditionMapList>(typeof(TestAction), new PropertyInfo<TestActionConditionMapList>("TestActionConditionMapList Object"));
        /// <summary>
        /// Join entries between this action and its conditions, created on first read like
        /// ConditionList. Outside code fills it only through the two Add methods.
        /// </summary>
        protected TestActionConditionMapList TestActionConditionMapList
        {
            get
            {
                if (!(FieldManager.FieldExists(TestActionConditionMapListProperty)))
                {
                    LoadProperty(TestActionConditionMapListProperty, TestActionConditionMapList.NewTestActionConditionMapList());
                }
                return GetProperty(TestActionConditionMapListProperty);
            }
            set { SetProperty(TestActionConditionMapListProperty, value); }
        }

        /// <summary>
        /// Saves the properties.
        /// </summary>
        protected virtual void SaveProperties()
        {
            // Conditions are saved before the map list, so condition rows are written before the
            // entries that refer to them. Both getters create an empty list on first read, so
            // these checks fail only if null was assigned through a setter.
            if (ConditionList != null)
            {
                ConditionList.Save();
            }

            if (TestActionConditionMapList != null)
            {
                TestActionConditionMapList.Save();
            }
        }

        /// <summary>
        /// For new objects this has the form built in Child_Create, and map entries copy the value
        /// when they are added.
        /// </summary>
        public static readonly PropertyInfo<String> IdProperty = RegisterProperty<String>(p => p.Id, "Id");
        public String Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        public static readonly PropertyInfo<int?> RevisionProperty = RegisterProperty<int?>(p => p.Revision, "Revision");
        public int? Revision
        {
            get { return GetProperty(RevisionProperty); }
            set { SetProperty(RevisionProperty, value); }
        }

        public static readonly PropertyInfo<String> QuestionIdProperty = RegisterProperty<String>(p => p.QuestionId, "Question Id");
        public String QuestionId
        {
            get { return GetProperty(QuestionIdProperty); }
            set { SetProperty(QuestionIdProperty, value); }
        }

        public static readonly PropertyInfo<String> TitleProperty = RegisterProperty<String>(p => p.Title, "Title");
        public String Title
        {
            get { return GetProperty(TitleProperty); }
            set { SetProperty(TitleProperty, value); }
        }

        public static readonly PropertyInfo<String> TitleLangProperty = RegisterProperty<String>(p => p.TitleLang, "Title Lang");
        public String TitleLang
        {
            get { return GetProperty(TitleLangProperty); }
            set { SetProperty(TitleLangProperty, value); }
        }

        public static readonly PropertyInfo<byte> TypeIdProperty = RegisterProperty<byte>(p => p.TypeId, "Type Id");
        public byte TypeId
        {
            get { return GetProperty(TypeIdProperty); }
            set { SetProperty(TypeIdProperty, value); }
        }

        #endregion

        #region methods

        #region Factory methods
        internal static TestAction NewTestAction()
        {
            // CreateChild runs Child_Create below, so the returned object already has its
            // generated Id and its default values.
            return DataPortal.CreateChild<TestAction>();
        }

        internal static TestAction GetTestAction(SafeDataReader dr)
        {
            // MarkOld after loading marks the row as already stored, so a later save calls
            // Child_Update instead of Child_Insert. CheckRules then evaluates the business rules
            // against the loaded values.
            TestAction child = new TestAction();
            child.MarkAsChild();
            child.Fetch(dr);
            child.MarkOld();
            child.BusinessRules.CheckRules();

            return child;
        }

        private TestAction()
        {
            MarkAsChild();
        }
        #endregion

        #region DataAccess portal
        /// <summary>
        /// RunLocal keeps creation on the calling side of the data portal; the method does no
        /// database work.
        /// </summary>
        [RunLocal()]
        protected override void Child_Create()
        {
            // Example: a new Guid g gives the Id "ocil:" + g + ":" + the type string for
            // PatternType.TestActionId + ":1".
            Id = "ocil:" + Guid.NewGuid().ToString() + ":" + OcilHelper.GetOcilTypeString(PatternType.TestActionId) + ":1";
            OcilHelper.IsValidOcilPattern(PatternType.TestActionId, Id, false);

            LoadProperty<string>(TitleProperty, null);
            LoadProperty<string>(TitleLangProperty, null);
            // Revision starts at 0 rather than null, so inserting a new action sends 0 instead of
            // DBNull.
            LoadProperty<int?>(RevisionProperty, 0);
            DataPortalHookArgs args = new DataPortalHookArgs();
            base.Child_Create();
        }

        private void Fetch(SafeDataReader dr)
        {
            
            LoadProperty<String>(IdProperty, dr.GetString("Id"));
            LoadProperty<int?>(RevisionProperty, (int?)dr.GetValue("Revision"));
            LoadProperty<String>(QuestionIdProperty, dr.GetString("QuestionId"));
            // Title and TitleLang are nullable columns and become null properties here;
            // QuestionId, Id and TypeId are read directly.
            LoadProperty<String>(TitleProperty, !dr.IsDBNull("Title") ? dr.GetString("Title") : null);
            LoadProperty<String>(TitleLangProperty, !dr.IsDBNull("TitleLang") ? dr.GetString("TitleLang") : null);
            LoadProperty<byte>(TypeIdProperty, dr.GetByte("TypeId"));

            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }

        private void Child_Update()
        {           
            // The authorization check comes before the connection is opened and the update command
            // is built.
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.UpdateTestAction", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.String;
                    // A null Revision, Title or TitleLang is sent as DBNull.Value. OcilId is not
                    // sent by this update, only by the insert.
                    command.Parameters.AddWithValue("@Revision", ReadProperty(RevisionProperty) == null ? DBNull.Value : (object)ReadProperty(RevisionProperty).Value).DbType = DbType.Int32;                   
                    command.Parameters.AddWithValue("@QuestionId", ReadProperty(QuestionIdProperty)).DbType = DbType.String;
                    command.Parameters.AddWithValue("@Title", (ReadProperty(TitleProperty) != null ? (object)ReadProperty(TitleProperty) : DBNull.Value)).DbType = DbType.String;
                    command.Parameters.AddWithValue("@TitleLang", (ReadProperty(TitleLangProperty) != null ? (object)ReadProperty(TitleLangProperty) : DBNull.Value)).DbType = DbType.String;
                    command.Parameters.AddWithValue("@TypeId", ReadProperty(TypeIdProperty)).DbType = DbType.Byte;

                    DataPortalHookArgs args = new DataPortalHookArgs(command);
                    command.ExecuteNonQuery();
                }
            }
            // Conditions and maps are saved only after ExecuteNonQuery returns; if the update
            // throws, neither list is saved.
            SaveProperties();
        }

        private void Child_DeleteSelf()
        {
            // Deleting requires the same authorization as insert and update; this method runs no
            // SQL itself.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
        }

        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.AddTestAction", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.String;
                    command.Parameters.AddWithValue("@Revision", ReadProperty(RevisionProperty) == null ? DBNull.Value : (object)ReadProperty(RevisionProperty).Value).DbType = DbType.Int32;                   
                    command.Parameters.AddWithValue("@QuestionId", ReadProperty(QuestionIdProperty)).DbType = DbType.String;
                    command.Parameters.AddWithValue("@Title", (ReadProperty(TitleProperty) != null ? (object)ReadProperty(TitleProperty) : DBNull.Value)).DbType = DbType.String;
                    command.Parameters.AddWithValue("@TitleLang", (ReadProperty(TitleLangProperty) != null ? (object)ReadProperty(TitleLangProperty) : DBNull.Value)).DbType = DbType.String;
                    command.Parameters.AddWithValue("@TypeId", ReadProperty(TypeIdProperty)).DbType = DbType.Byte;
                    // Guid.Empty, the default for an unset OcilId, is stored as DBNull, so the
                    // column is null unless a caller assigned an id.
                    command.Parameters.AddWithValue("@OcilId", (ReadProperty(OcilIdProperty) != Guid.Empty) ? (object)ReadProperty(OcilIdProperty) : DBNull.Value).DbType = DbType.Guid;

                    DataPortalHookArgs args = new DataPortalHookArgs(command);
                    command.ExecuteNonQuery();
                }
            }
            // Conditions and maps are saved after the action row, on insert and in Child_Update.
            SaveProperties();
        }
        #endregion

        /// <summary>
        /// Updates the condition list.
        /// </summary>
        /// <param name="conditionResult">The condition result.</param>
        /// <param name="condition">The condition.</param>
        private Condition UpdateConditionList(ConditionResult conditionResult, Conditions condition)
        {
            Condition conditionItem = ConditionList.AddNew();
            // The condition gets a fresh Guid here, before the map entry is created, because the
            // map entry stores that id.
            conditionItem.Id = Guid.NewGuid();
            // Both enum values are narrowed to byte before being stored on the condition.
            conditionItem.ConditionTypeId = (Byte)condition;
            conditionItem.ResultId = (Byte)conditionResult;
            UpdateTestActionConditionMap(conditionItem.Id);
            return conditionItem;
        }

        /// <summary>
        /// Updates the test action condition map.
        /// </summary>
        /// <param name="ConditionId">The condition id.</param>
        /// <returns></returns>
        private TestActionConditionMap UpdateTestActionConditionMap(Guid ConditionId)
        {
            TestActionConditionMap testActionConditionMapItem = this.TestActionConditionMapList.AddNew();
            testActionConditionMapItem.ConditionId = ConditionId;
            // The Id is copied at the moment the entry is added, so it must already be set, as
            // Child_Create and Fetch do. Later changes to Id are not carried into existing
            // entries.
            testActionConditionMapItem.TestActionId = this.Id;
            return testActionConditionMapItem;
        }

        /// <summary>
        /// Adds the condition list.
        /// </summary>
        private void AddConditionList()
        {
            if (this.ConditionList == null)
            {
                this.ConditionList = ConditionList.NewConditionList();
            }
        }

        /// <summary>
        /// Validates the boolean result.
        /// </summary>
        /// <param name="conditionResult">The condition result.</param>
        private void ValidateBooleanResult(ConditionResult conditionResult)
        {
            // Only PASS and FAIL are accepted; any other ConditionResult value throws a plain
            // Exception and leaves both lists unchanged.
            if (conditionResult != ConditionResult.PASS && conditionResult != ConditionResult.FAIL)
            {
                throw new Exception("Invalid boolean result value");
            }
        }
        #endregion
    }
}
