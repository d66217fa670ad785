/*
 * Holds one stored answer to a question as a CSLA child business object, loaded from a data reader
 * row and saved through stored procedures. A parent gets a new instance from NewQuestionResult or
 * an existing one from GetQuestionResult. The CSLA child data portal later calls Child_Insert,
 * Child_Update or Child_DeleteSelf, depending on whether the object is new, changed or deleted.
 * Each save opens its own connection, maps the registered properties to procedure parameters and
 * sends null answers as DBNull.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    [Serializable]
	public class QuestionResult : BusinessBase<QuestionResult>
	{
		#region Static Methods

		/// <summary>
		/// Goes through DataPortal.CreateChild, so CSLA runs Child_Create below and returns the
		/// object flagged as new and as a child.
		/// </summary>
		internal static QuestionResult NewQuestionResult()
		{
			return DataPortal.CreateChild<QuestionResult>();
		}

		/// <summary>
		/// Builds an existing answer from the reader's current row. The caller must already have
		/// moved the reader onto that row, since Fetch reads columns by name and never calls Read.
		/// </summary>
		internal static QuestionResult GetQuestionResult(SafeDataReader dr)
		{
			QuestionResult questionResult = new QuestionResult();
			questionResult.MarkAsChild();
			questionResult.Fetch(dr);
            // MarkOld flags the object as existing and unchanged, so the next save of its parent
            // routes it to Child_Update rather than Child_Insert.
            questionResult.MarkOld();
            // Rules run here because LoadProperty does not trigger them, so broken rules show in
            // IsValid as soon as the object is returned.
            questionResult.BusinessRules.CheckRules();
			return questionResult;
		}
		
        #endregion

        #region Constructors

        private QuestionResult()
            : base()
        {
            // The object is flagged as a child here as well, so it is saved only through its
            // parent and never on its own.
            MarkAsChild();
        }

        #endregion

        #region Child Create & Fetch

        /// <summary>
        /// RunLocal keeps creation on the calling side instead of sending it to a remote data
        /// portal; nothing here touches the database.
        /// </summary>
        [RunLocal]
        protected override void Child_Create()
		{
			// new Guid() is Guid.Empty. ResultId, QuestionId, BooleanAnswer and NumericAnswer keep
			// their defaults.
			LoadProperty<Guid>(IdProperty, new Guid());
			LoadProperty<string>(ResponseProperty, null);
			LoadProperty<string>(ChoiceAnswerIdProperty, null);
			LoadProperty<string>(StringAnswerProperty, null);
            new DataPortalHookArgs();
            base.Child_Create();
		}

        /// <summary>
        /// Nullable text columns are tested with IsDBNull and loaded as null, so a missing Response
        /// stays null rather than becoming an empty string.
        /// </summary>
        private void Fetch(SafeDataReader dr)
		{
			// Load the properties
            LoadProperty<Guid>(IdProperty, dr.GetGuid("Id"));
            LoadProperty<Guid>(ResultIdProperty, dr.GetGuid("ResultId"));
            LoadProperty<string>(QuestionIdProperty, dr.GetString("QuestionId"));
            LoadProperty<string>(ResponseProperty, !dr.IsDBNull("Response") ? dr.GetString("Response") : null);
            LoadProperty<bool?>(BooleanAnswerProperty, (bool?)dr.GetValue("BooleanAnswer"));
            LoadProperty<string>(ChoiceAnswerIdProperty, !dr.IsDBNull("ChoiceAnswerId") ? dr.GetString("ChoiceAnswerId") : null);
            LoadProperty<decimal?>(NumericAnswerProperty, (decimal?)dr.GetValue("NumericAnswer"));
            LoadProperty<string>(StringAnswerProperty, !dr.IsDBNull("StringAnswer") ? dr.GetString("StringAnswer") : null);
            new DataPortalHookArgs(dr);
		}

        #endregion

        #region Child Insert & Update & Delete
		[RunLocal]
		private void Child_Insert()
		{
			using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddQuestionResult", mgr.Connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ResultId", ReadProperty<Guid>(ResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@QuestionId", ReadProperty<string>(QuestionIdProperty)).DbType = DbType.String;
                    // The (object) cast gives both branches of the conditional one type, so
                    // DBNull.Value can stand in for a null string. DbType is set after
                    // AddWithValue so the parameter type does not depend on the value, which
                    // matters when the value is DBNull.
                    cmd.Parameters.AddWithValue("@Response", ReadProperty<string>(ResponseProperty) != null ? ReadProperty<string>(ResponseProperty) : (object)DBNull.Value).DbType = DbType.String;
                    // For example, a null BooleanAnswer is sent as DBNull.Value and true is sent
                    // as true. NumericAnswer below follows the same pattern with decimal.
                    cmd.Parameters.AddWithValue("@BooleanAnswer", !ReadProperty<bool?>(BooleanAnswerProperty).HasValue ? DBNull.Value : (object)ReadProperty<bool?>(BooleanAnswerProperty).Value).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@ChoiceAnswerId", ReadProperty<string>(ChoiceAnswerIdProperty) != null ? ReadProperty<string>(ChoiceAnswerIdProperty) : (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@NumericAnswer", !ReadProperty<decimal?>(NumericAnswerProperty).HasValue ? DBNull.Value : (object)ReadProperty<decimal?>(NumericAnswerProperty).Value).DbType = DbType.Decimal;
                    cmd.Parameters.AddWithValue("@StringAnswer", ReadProperty<string>(StringAnswerProperty) != null ? ReadProperty<string>(StringAnswerProperty) : (object)DBNull.Value).DbType = DbType.String;
					new DataPortalHookArgs(cmd);
					// The using blocks dispose the command and the connection manager even if the
					// procedure throws.
					cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Called by the child data portal when the object is old, not deleted and dirty. It sends
		/// the same parameter set as Child_Insert, but to the update procedure.
		/// </summary>
		[RunLocal]
		private void Child_Update()
		{
			using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateQuestionResult", mgr.Connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ResultId", ReadProperty<Guid>(ResultIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@QuestionId", ReadProperty<string>(QuestionIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Response", ReadProperty<string>(ResponseProperty) != null ? ReadProperty<string>(ResponseProperty) : (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@BooleanAnswer", !ReadProperty<bool?>(BooleanAnswerProperty).HasValue ? DBNull.Value : (object)ReadProperty<bool?>(BooleanAnswerProperty).Value).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@ChoiceAnswerId", ReadProperty<string>(ChoiceAnswerIdProperty) != null ? ReadProperty<string>(ChoiceAnswerIdProperty) : (object)DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@NumericAnswer", !ReadProperty<decimal?>(NumericAnswerProperty).HasValue ? DBNull.Value : (object)ReadProperty<decimal?>(NumericAnswerProperty).Value).DbType = DbType.Decimal;
                    cmd.Parameters.AddWithValue("@StringAnswer", ReadProperty<string>(StringAnswerProperty) != null ? ReadProperty<string>(StringAnswerProperty) : (object)DBNull.Value).DbType = DbType.String;
					new DataPortalHookArgs(cmd);
					cmd.ExecuteNonQuery();
				}
			}
		}

		[RunLocal]
		private void Child_DeleteSelf()
		{
			using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteQuestionResult", mgr.Connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					// An Id equal to Guid.Empty, such as the value Child_Create loads, is sent as
					// DBNull.Value instead of the empty Guid.
					cmd.Parameters.AddWithValue("@Id", ReadProperty<Guid>(IdProperty).Equals(Guid.Empty) ? DBNull.Value : (object)ReadProperty<Guid>(IdProperty)).DbType = DbType.Guid;
					new DataPortalHookArgs(cmd);
					cmd.ExecuteNonQuery();
				}
			}
		}

        #endregion
    
        #region Properties
        /// <summary>
        /// Each property is registered once, statically, with a lambda naming it and a friendly
        /// name used in rule messages. GetProperty and SetProperty apply CSLA's checks, dirty
        /// tracking and rules, while the data methods above use LoadProperty and ReadProperty to
        /// skip them.
        /// </summary>
        public static readonly PropertyInfo<System.Guid> IdProperty = RegisterProperty<System.Guid>(p => p.Id, "Id");
        public System.Guid Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }
        public static readonly PropertyInfo<System.Guid> ResultIdProperty = RegisterProperty<System.Guid>(p => p.ResultId, "Result Id");
        public System.Guid ResultId
        {
            get { return GetProperty(ResultIdProperty); }
            set { SetProperty(ResultIdProperty, value); }
        }
        public static readonly PropertyInfo<System.String> QuestionIdProperty = RegisterProperty<System.String>(p => p.QuestionId, "Question Id");
        public System.String QuestionId
        {
            get { return GetProperty(QuestionIdProperty); }
            set { SetProperty(QuestionIdProperty, value); }
        }
        public static readonly PropertyInfo<System.String> ResponseProperty = RegisterProperty<System.String>(p => p.Response, "Response");
        public System.String Response
        {
            get { return GetProperty(ResponseProperty); }
            set { SetProperty(ResponseProperty, value); }
        }
        public static readonly PropertyInfo<System.Nullable<System.Boolean>> BooleanAnswerProperty = RegisterProperty<System.Nullable<System.Boolean>>(p => p.BooleanAnswer, "Boolean Answer");
        public System.Nullable<System.Boolean> BooleanAnswer
        {
            get { return GetProperty(BooleanAnswerProperty); }
            set { SetProperty(BooleanAnswerProperty, value); }
        }
        public static readonly PropertyInfo<System.String> ChoiceAnswerIdProperty = RegisterProperty<System.String>(p => p.ChoiceAnswerId, "Choice Answer Id");
        public System.String ChoiceAnswerId
        {
            get { return GetProperty(ChoiceAnswerIdProperty); }
            set { SetProperty(ChoiceAnswerIdProperty, value); }
        }
        public static readonly PropertyInfo<System.Nullable<System.Decimal>> NumericAnswerProperty = RegisterProperty<System.Nullable<System.Decimal>>(p => p.NumericAnswer, "Numeric Answer");
        public System.Nullable<System.Decimal> NumericAnswer
        {
            get { return GetProperty(NumericAnswerProperty); }
            set { SetProperty(NumericAnswerProperty, value); }
        }
        public static readonly PropertyInfo<System.String> StringAnswerProperty = RegisterProperty<System.String>(p => p.StringAnswer, "String Answer");
        public System.String StringAnswer
        {
            get { return GetProperty(StringAnswerProperty); }
            set { SetProperty(StringAnswerProperty, value); }
        }
        
        /// <summary>
        /// This list and the two below are plain fields, not registered properties. Setting them
        /// does not mark the object dirty, the data methods here neither load nor save them, and
        /// each starts null.
        /// </summary>
        private List<Guid> _assetList = null;
        public List<Guid> AssetList
        {
            get { return _assetList; }
            set { _assetList = value; }
        }

        private List<DelegatesAssetAndArtifacts> _delegatesAssetsAndArtifacts = null;
        public List<DelegatesAssetAndArtifacts> DelegatesAssetsArtifacts
        {
            get { return _delegatesAssetsAndArtifacts; }
            set { _delegatesAssetsAndArtifacts = value; }
        }

        private List<DelegatesAssetAndArtifacts> _delegatesAssetsAndArtifactsToBeDeleted = null;
        public List<DelegatesAssetAndArtifacts> DelegatesAssetsArtifactsToBeDeleted
        {
            get { return _delegatesAssetsAndArtifactsToBeDeleted; }
            set { _delegatesAssetsAndArtifactsToBeDeleted = value; }
        }
        #endregion//Properties    
    }
}
