#pragma warning disable 1591

using System;
using System.Linq.Expressions;
using Csla;
using Csla.Validation;
using Csla.Security;
using Csla.Data;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// ArtifactResult (editable child object).<br/>
    /// This is a generated <see cref="ArtifactResult"/> business object.
    /// This class is an item of <see cref="ArtifactResultList"/> collection.
    /// </summary>
    [Serializable]

    public class ArtifactResult : BusinessBase<ArtifactResult>
    {
        #region Properties

        /// <summary>
        /// Maintains metadata about <see cref="Id"/> property.
        /// </summary>
        public static readonly PropertyInfo<System.Guid> IdProperty = RegisterProperty<System.Guid>(p => p.Id, "Id");
        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>The Id.</value>
        public System.Guid Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }
        /// <summary>
        /// Maintains metadata about <see cref="ArtifactId"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> ArtifactIdProperty = RegisterProperty<string>(p => p.ArtifactId, "Artifact Id");
        /// <summary>
        /// StringName: Artifact Id
        /// InitialValue: null
        /// IsReadOnly: false
        /// IsMandatory: false
        /// MaxLength: 2147483647
        /// MinLength: 0
        /// ValueRange: min=, max=
        /// AllowTextSearch: true
        /// Gets / sets the value of the <see cref="ArtifactId" /> property.
        /// </summary>
        /// <value>The value of the <see cref="ArtifactId" /> property.</value>

        public string ArtifactId
        {
            get { return GetProperty(ArtifactIdProperty); }
            set { SetProperty(ArtifactIdProperty, value); }
        }
        /// <summary>
        /// Maintains metadata about <see cref="Timestamp"/> property.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> TimestampProperty = RegisterProperty<SmartDate>(p => p.Timestamp, "Timestamp");
        /// <summary>
        /// StringName: Timestamp
        /// InitialValue: null
        /// IsReadOnly: false
        /// IsMandatory: false
        /// FormatString: G
        /// Gets / sets the value of the <see cref="Timestamp" /> property.
        /// </summary>
        /// <value>The value of the <see cref="Timestamp" /> property.</value>
        public string Timestamp
        {
            // Timestamp is stored as a SmartDate and exposed as a string. The string conversion
            // uses SmartDate's own text format.
            get { return GetPropertyConvert<SmartDate, string>(TimestampProperty); }
            set { SetPropertyConvert<SmartDate, String>(TimestampProperty, value); }
        }
        /// <summary>
        /// Maintains metadata about <see cref="Provider"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> ProviderProperty = RegisterProperty<string>(p => p.Provider, "Provider");
        /// <summary>
        /// StringName: Provider
        /// InitialValue: null
        /// IsReadOnly: false
        /// IsMandatory: false
        /// MaxLength: 2147483647
        /// MinLength: 0
        /// ValueRange: min=, max=
        /// AllowTextSearch: true
        /// Gets / sets the value of the <see cref="Provider" /> property.
        /// </summary>
        /// <value>The value of the <see cref="Provider" /> property.</value>
        public string Provider
        {
            get { return GetProperty(ProviderProperty); }
            set { SetProperty(ProviderProperty, value); }
        }
        /// <summary>
        /// Maintains metadata about <see cref="SubmitterUserId"/> property.
        /// </summary>
        public static readonly PropertyInfo<System.Guid?> SubmitterUserIdProperty = RegisterProperty<System.Guid?>(p => p.SubmitterUserId, "Submitter User Id");
        /// <summary>
        /// StringName: Submitter User Id
        /// InitialValue: null
        /// IsReadOnly: false
        /// IsMandatory: false
        /// MaxLength: 2147483647
        /// MinLength: 0
        /// ValueRange: min=, max=
        /// AllowTextSearch: true
        /// Gets / sets the value of the <see cref="SubmitterUserId" /> property.
        /// </summary>
        /// <value>The value of the <see cref="SubmitterUserId" /> property.</value>
        public System.Guid? SubmitterUserId
        {
            get { return GetProperty(SubmitterUserIdProperty); }
            set { SetProperty(SubmitterUserIdProperty, value); }
        }
        #endregion
        #region Factory Methods

        internal static ArtifactResult NewArtifactResult()
        {
            return DataPortal.CreateChild<ArtifactResult>();
        }

        /// <summary>
        /// The object is marked old after Fetch, so a later save runs Child_Update rather than
        /// Child_Insert. The rules are checked once the properties have been loaded.
        /// </summary>
        internal static ArtifactResult GetArtifactResult(SafeDataReader dr)
        {
            ArtifactResult obj = new ArtifactResult();
            // The constructor already calls MarkAsChild. Calling it again here leaves the object
            // still marked as a child.
            obj.MarkAsChild();
            obj.Fetch(dr);
            obj.MarkOld();
            obj.BusinessRules.CheckRules();
            return obj;
        }

        #endregion

        #region Constructor

        private ArtifactResult()
        {
            MarkAsChild();
        }

        #endregion

        #region Data Access

        [RunLocal]
        protected override void Child_Create()
        {
            // The Id is made on the client at create time. Link rows can then use it as
            // ArtifactResultId before the record itself is inserted.
            LoadProperty(IdProperty, System.Guid.NewGuid());
            // A new record starts with an empty SmartDate, not the current time. The Timestamp
            // stays NULL in the database unless a caller sets it.
            LoadProperty(TimestampProperty, new SmartDate());
            LoadProperty(ProviderProperty, null);
            var args = new DataPortalHookArgs();
            base.Child_Create();
        }


        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(IdProperty, dr.GetGuid("Id"));
            LoadProperty(ArtifactIdProperty, dr.GetString("ArtifactId"));
            // A NULL Timestamp loads as an empty SmartDate, not as a minimum date. Saving sends
            // that empty date back through DBValue.
            LoadProperty(TimestampProperty, dr.IsDBNull("Timestamp") ? new SmartDate() : dr.GetSmartDate("Timestamp", true));
            LoadProperty(ProviderProperty, dr.IsDBNull("Provider") ? null : dr.GetString("Provider"));
            // The cast goes from the raw column value to Guid?, and the SubmitterUserId column may
            // be NULL.
            LoadProperty(SubmitterUserIdProperty, (System.Guid?)dr.GetValue("SubmitterUserId"));
            var args = new DataPortalHookArgs(dr);
        }

        private void Child_Insert()
        {
            // Each insert, update or delete opens its connection through SqlConnectionManager.
            // Within one data portal call, nested uses of the same connection string share one
            // open connection.
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddArtifactResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactId", ReadProperty(ArtifactIdProperty)).DbType = DbType.String;
                    // DBValue turns an empty SmartDate into DBNull, so a record whose Timestamp
                    // was never set saves a NULL Timestamp.
                    cmd.Parameters.AddWithValue("@Timestamp", ReadProperty(TimestampProperty).DBValue).DbType = DbType.DateTime;
                    // A null Provider is sent as DBNull. An empty string is sent as is.
                    cmd.Parameters.AddWithValue("@Provider", ReadProperty(ProviderProperty) == null ? (object)DBNull.Value : ReadProperty(ProviderProperty)).DbType = DbType.String;
                    // SubmitterUserId is nullable. Both a null value and Guid.Empty are sent as
                    // DBNull, so the database never stores an empty Guid as a submitter.
                    cmd.Parameters.AddWithValue("@SubmitterUserId", ((ReadProperty(SubmitterUserIdProperty) ?? System.Guid.Empty).Equals(System.Guid.Empty) ? DBNull.Value : (object)ReadProperty(SubmitterUserIdProperty))).DbType = DbType.Guid;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
            // The children are saved only after ExecuteNonQuery succeeds. If the stored procedure
            // throws, no child or link is written.
            SaveProperties();
        }

        private void Child_Update()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateArtifactResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactId", ReadProperty(ArtifactIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Timestamp", ReadProperty(TimestampProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@Provider", ReadProperty(ProviderProperty) == null ? (object)DBNull.Value : ReadProperty(ProviderProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@SubmitterUserId", ((ReadProperty(SubmitterUserIdProperty) ?? System.Guid.Empty).Equals(System.Guid.Empty) ? DBNull.Value : (object)ReadProperty(SubmitterUserIdProperty))).DbType = DbType.Guid;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
            SaveProperties();
        }

        private void Child_DeleteSelf()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteArtifactResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The delete is keyed only by Id. An empty Guid is sent as DBNull.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty).Equals(System.Guid.Empty) ? DBNull.Value : (object)ReadProperty(IdProperty)).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion


        /// <summary>
        /// Maintains metadata about <see cref="QuestionId"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> QuestionIdProperty = RegisterProperty<string>(p => p.QuestionId, "QuestionId");
        /// <summary>
        /// StringName: QuestionId
        /// InitialValue: null
        /// IsReadOnly: false
        /// IsMandatory: false
        /// MaxLength: 2147483647
        /// MinLength: 0
        /// ValueRange: min=, max=
        /// AllowTextSearch: true
        /// Gets / sets the value of the <see cref="QuestionId" /> property.
        /// </summary>
        /// <value>The value of the <see cref="QuestionId" /> property.</value>
        public string QuestionId
        {
            get { return GetProperty(QuestionIdProperty); }
            set { SetProperty(QuestionIdProperty, value); }
        }


        /// <summary>
        /// Maintains metadata about <see cref="IsAttached"/> property.
        /// </summary>
        public static readonly PropertyInfo<bool> IsAttachedProperty = RegisterProperty<bool>(p => p.IsAttached, "IsAttached");
        /// <summary>
        /// StringName: IsAttached
        /// InitialValue: false
        /// IsReadOnly: false
        /// IsMandatory: false
        /// FormatString: 
        /// Gets / sets the value of the <see cref="IsAttached" /> property.
        /// </summary>
        /// <value>The value of the <see cref="IsAttached" /> property.</value>
        public bool IsAttached
        {
            get { return GetProperty(IsAttachedProperty); }
            set { SetProperty(IsAttachedProperty, value); }
        }


        /// <summary>
        /// Maintains metadata about child <see cref="ArtifactValueRoot"/> property.
        /// </summary>
        public static readonly PropertyInfo<ArtifactValueRoot> ArtifactValueRootProperty = RegisterProperty<ArtifactValueRoot>
            (typeof(ArtifactResult), new PropertyInfo<ArtifactValueRoot>("ArtifactValueRoot Object"));

        private ArtifactValueRoot _artifactValueRoot = null;

        /// <summary>
        /// Gets the ArtifactValueRoot object.
        /// </summary>
        /// <value>The ArtifactValueRoot object.</value>
        public ArtifactValueRoot ArtifactValueRoot
        {
            get
            {
                // The value root is loaded lazily and only once per object. A new record gets an
                // empty root. A fetched record loads its root by this Id on first access.
                if (!FieldManager.FieldExists(ArtifactValueRootProperty))
                {
                    if (this.IsNew)
                    {
                        _artifactValueRoot = ArtifactValueRoot.NewArtifactValueRoot();
                        LoadProperty(ArtifactValueRootProperty, _artifactValueRoot);
                    }
                    else
                    {
                        _artifactValueRoot = ArtifactValueRoot.GetArtifactValueRoot(this.Id);
                        LoadProperty(ArtifactValueRootProperty, _artifactValueRoot);
                    }
                }
                return _artifactValueRoot;
            }
        }
        internal static ArtifactResult GetArtifactResultWithQuestionId(SafeDataReader dr)
        {
            ArtifactResult obj = new ArtifactResult();
            obj.MarkAsChild();
            obj.FetchWithQuestionId(dr);
            obj.MarkOld();
            obj.BusinessRules.CheckRules();
            return obj;
        }

        public void FetchWithQuestionId(SafeDataReader dr)
        {
            // This expects the reader to also have QuestionId and IsAttached columns. The shared
            // columns are then read by Fetch.
            LoadProperty(QuestionIdProperty, dr.GetString("QuestionId"));
            LoadProperty<bool>(IsAttachedProperty, dr.GetBoolean("IsAttached"));
            Fetch(dr);
        }

		internal static ArtifactResult GetArtifactResultWithIsAttached(SafeDataReader dr)
		{
			ArtifactResult obj = new ArtifactResult();
            obj.MarkAsChild();
			obj.FetchWithIsAttached(dr);
            obj.MarkOld();
            obj.BusinessRules.CheckRules();
            return obj;
		}

        public void FetchWithIsAttached(SafeDataReader dr)
        {
            LoadProperty(IsAttachedProperty, dr.GetBoolean("IsAttached"));
            Fetch(dr);
        }

        /// <summary>
        /// Maintains metadata about child <see cref="ResultArtifactResultMapList"/> property.
        /// </summary>
        public static readonly PropertyInfo<ResultArtifactResultMapList> ResultArtifactResultMapListProperty = RegisterProperty<ResultArtifactResultMapList>
            (typeof(ArtifactResult), new PropertyInfo<ResultArtifactResultMapList>("ResultArtifactResultMapList Object"));

        private ResultArtifactResultMapList _resultArtifactResultMapList = null;

        /// <summary>
        /// Get the ResultToArtifactResultMap object.
        /// </summary>
        public ResultArtifactResultMapList ResultToArtifactResultMap
        {
            get
            {
                // The first read fetches the links stored under this Id. If this record is new and
                // unsaved, that read runs against an Id that is not yet in the database.
                if (!FieldManager.FieldExists(ResultArtifactResultMapListProperty))
                {
                    _resultArtifactResultMapList = ResultArtifactResultMapList.GetResultArtifactResultMapList(new ResultArtifactResultMapList.ArtifactResultIdCriteria(Id));
                    LoadProperty(ResultArtifactResultMapListProperty, _resultArtifactResultMapList);
                }

                return _resultArtifactResultMapList;
            }
        }

        /// <summary>
        /// Maintains metadata about child <see cref="TestActionArtifactResultMapList"/> property.
        /// </summary>
        public static readonly PropertyInfo<TestActionArtifactResultMapList> TestActionArtifactResultMapListProperty = RegisterProperty<TestActionArtifactResultMapList>
            (typeof(ArtifactResult), new PropertyInfo<TestActionArtifactResultMapList>("TestActionArtifactResultMapList Object"));

        private TestActionArtifactResultMapList _testActionArtifactResultMapList = null;

        /// <summary>
        /// Gets the TestActionArtifactResultMapLst object.
        /// </summary>
        /// <value>The TestActionArtifactResultMapLst object.</value>
        public TestActionArtifactResultMapList TestActionArtifactResultMapLst
        {
            get
            {
                if (!FieldManager.FieldExists(TestActionArtifactResultMapListProperty))
                {
                    _testActionArtifactResultMapList = TestActionArtifactResultMapList.GetTestActionArtifactResultMapList(
                        new TestActionArtifactResultMapList.TestActionArtifactResultMapListForArtifactResultId(Id));
                    LoadProperty(TestActionArtifactResultMapListProperty, _testActionArtifactResultMapList);
                }
                return _testActionArtifactResultMapList;
            }
        }

        /// <summary>
        /// Maintains metadata about child <see cref="QuestionnaireArtifactResultMapList"/> property.
        /// </summary>
        public static readonly PropertyInfo<QuestionnaireArtifactResultMapList> QuestionnaireArtifactResultMapListProperty = RegisterProperty<QuestionnaireArtifactResultMapList>
            (typeof(ArtifactResult), new PropertyInfo<QuestionnaireArtifactResultMapList>("QuestionnaireArtifactResultMapList Object"));

        private QuestionnaireArtifactResultMapList _questionnaireArtifactResultMapList = null;

        /// <summary>
        /// Gets the QuestionnaireArtifactResultMapLst object.
        /// </summary>
        /// <value>The QuestionnaireArtifactResultMapLst object.</value>
        public QuestionnaireArtifactResultMapList QuestionnaireArtifactResultMapLst
        {
            get
            {
                if (!FieldManager.FieldExists(QuestionnaireArtifactResultMapListProperty))
                {
                    _questionnaireArtifactResultMapList = QuestionnaireArtifactResultMapList.GetQuestionnaireArtifactResultMapList
                        (new QuestionnaireArtifactResultMapList.QuestionnaireArtifactResultMapListForArtifactResultIdCriteria(Id));
                    LoadProperty(QuestionnaireArtifactResultMapListProperty, _questionnaireArtifactResultMapList);
                }
                return _questionnaireArtifactResultMapList;
            }
        }

        public void AddResultArtifactResultMap(System.Guid resultId)
        {

            // Checks only the private field, not FieldManager. If the ResultToArtifactResultMap
            // getter has already loaded the list, new links are added to that loaded list.
            // Otherwise a fresh empty list is created here and registered through
            // LoadProperty, so the getter returns it instead of fetching from the database.
            if (_resultArtifactResultMapList == null)
            {
                _resultArtifactResultMapList = ResultArtifactResultMapList.NewResultArtifactResultMapList();
                LoadProperty(ResultArtifactResultMapListProperty, _resultArtifactResultMapList);
            }
            // Each call adds one new link row, and earlier links are not checked. Calling twice
            // with the same resultId queues two links for the same pair.
            ResultArtifactResultMap resultArtifactResultMap = _resultArtifactResultMapList.AddNew();
            resultArtifactResultMap.ResultId = resultId;
            resultArtifactResultMap.ArtifactResultId = this.Id;
        }

        public void AddTestActionArtifactResultMap(TestActionResultList testActionResultList)
        {
            if (_testActionArtifactResultMapList == null)
            {
                this._testActionArtifactResultMapList = TestActionArtifactResultMapList.NewTestActionArtifactResultMapList();
                LoadProperty(TestActionArtifactResultMapListProperty, _testActionArtifactResultMapList);
            }
            // One link is added for each test action result, keyed by its Id. An empty list adds
            // no links.
            foreach (TestActionResult tmr in testActionResultList)
            {
                TestActionArtifactResultMap testActionArtifactResultMap = _testActionArtifactResultMapList.AddNew();
                testActionArtifactResultMap.ArtifactResultId = this.Id;
                testActionArtifactResultMap.TestActionResultId = tmr.Id;
            }
        }

        public void AddQuestionnaireArtifactResultMap(HashSet<Guid> questionnaireResultIds)
        {
            if (_questionnaireArtifactResultMapList == null)
            {
                this._questionnaireArtifactResultMapList = QuestionnaireArtifactResultMapList.NewQuestionnaireArtifactResultMapList();
                LoadProperty(QuestionnaireArtifactResultMapListProperty, _questionnaireArtifactResultMapList);
            }

            // The HashSet stops the same questionnaire result id from appearing twice in one call.
            // Ids already linked by an earlier call or stored in the database are not checked. An
            // empty set adds nothing, but the list is still created when it was null.
            foreach (Guid qresid in questionnaireResultIds)
            {
                QuestionnaireArtifactResultMap questionnaireArtifactResultMap = _questionnaireArtifactResultMapList.AddNew();
                questionnaireArtifactResultMap.ArtifactResultId = this.Id;
                questionnaireArtifactResultMap.QuestionnaireResultId = qresid;
            }
        }

        /// <summary>
        /// Save current property valus when this object is being saved.
        /// </summary>
        protected virtual void SaveProperties()
        {
            // Runs after the row insert or update, so the child value root and the link lists are
            // written only once this record's row has been written. Each field is replaced with
            // what Save returns, because later saves must work on that returned object. A list
            // that was never read or added to stays null and is skipped.
            if (_artifactValueRoot != null)
                _artifactValueRoot = _artifactValueRoot.Save();
            if (_resultArtifactResultMapList != null)
                _resultArtifactResultMapList = _resultArtifactResultMapList.Save();
            if (_testActionArtifactResultMapList != null)
                _testActionArtifactResultMapList = _testActionArtifactResultMapList.Save();
            if (_questionnaireArtifactResultMapList != null)
                _questionnaireArtifactResultMapList = _questionnaireArtifactResultMapList.Save();

        }
    }
}
#pragma warning restore 1591
