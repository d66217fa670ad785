/*
 * Holds one questionnaire result as a CSLA child business object made of an Id, a questionnaire
 * id, a result string and the id of the result it belongs to. A parent gets a new instance from
 * NewQuestionnaireResult or an existing one from a reader row through GetQuestionnaireResult. The
 * child data portal then calls Child_Insert, Child_Update or Child_DeleteSelf, depending on
 * whether the object is new or deleted. Insert and update each open their own connection and pass
 * all four properties, Id included, to a stored procedure.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    [Serializable]
	public class QuestionnaireResult : BusinessBase<QuestionnaireResult>
	{
		#region Static Methods

		internal static QuestionnaireResult NewQuestionnaireResult()
		{
			return DataPortal.CreateChild<QuestionnaireResult>();
		}

		/// <summary>
		/// The reader must already be on the wanted row. MarkOld afterwards makes the next save of
		/// the parent route this object to Child_Update.
		/// </summary>
		internal static QuestionnaireResult GetQuestionnaireResult(SafeDataReader dr)
		{
			QuestionnaireResult questionnaireResult = new QuestionnaireResult();
			questionnaireResult.MarkAsChild();
			questionnaireResult.Fetch(dr);
            questionnaireResult.MarkOld();
            questionnaireResult.BusinessRules.CheckRules();
			return questionnaireResult;
		}
		
        #endregion

        #region Constructors

        private QuestionnaireResult()
            : base()
        {
            // The object is flagged as a child so it is saved only through its parent.
            MarkAsChild();
        }

        #endregion

        #region Child Create & Fetch

        [RunLocal]
        protected override void Child_Create()
		{
			// A fresh Guid is generated here, so a new result already has a non-empty key when
			// Child_Insert sends it as @Id.
			LoadProperty<Guid>(IdProperty, Guid.NewGuid());
            new DataPortalHookArgs();
            base.Child_Create();
		}

        /// <summary>
        /// SafeDataReader.GetString returns an empty string for a database null, so QuestionnaireId
        /// and Result load as "" rather than null.
        /// </summary>
        private void Fetch(SafeDataReader dr)
		{
			// Load the properties
            LoadProperty<Guid>(IdProperty, dr.GetGuid("Id"));
            LoadProperty<string>(QuestionnaireIdProperty, dr.GetString("QuestionnaireId"));
            LoadProperty<string>(ResultProperty, dr.GetString("Result"));
            LoadProperty<Guid>(ResultIdProperty, dr.GetGuid("ResultId"));
            new DataPortalHookArgs(dr);
		}

        #endregion

        #region Child Insert & Update & Delete
		[RunLocal]
		private void Child_Insert()
		{
			using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddQuestionnaireResult", mgr.Connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					// The Id goes to the insert procedure as a parameter, so the key created in
					// Child_Create is the one stored.
					cmd.Parameters.AddWithValue("@Id", ReadProperty<Guid>(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@QuestionnaireId", ReadProperty<string>(QuestionnaireIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Result", ReadProperty<string>(ResultProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ResultId", ReadProperty<Guid>(ResultIdProperty)).DbType = DbType.Guid;
					new DataPortalHookArgs(cmd);
					cmd.ExecuteNonQuery();
				}
			}
		}

		[RunLocal]
		private void Child_Update()
		{
			using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateQuestionnaireResult", mgr.Connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					// Update sends the same four parameters as insert, and is called only for
					// objects that are old, dirty and not deleted.
					cmd.Parameters.AddWithValue("@Id", ReadProperty<Guid>(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@QuestionnaireId", ReadProperty<string>(QuestionnaireIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Result", ReadProperty<string>(ResultProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ResultId", ReadProperty<Guid>(ResultIdProperty)).DbType = DbType.Guid;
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
				using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteQuestionnaireResult", mgr.Connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					// An Id of Guid.Empty is sent as DBNull.Value; any other Id is sent as itself.
					cmd.Parameters.AddWithValue("@Id", ReadProperty<Guid>(IdProperty).Equals(Guid.Empty) ? DBNull.Value : (object)ReadProperty<Guid>(IdProperty)).DbType = DbType.Guid;
					new DataPortalHookArgs(cmd);
					cmd.ExecuteNonQuery();
				}
			}
		}

        #endregion
    
        #region Properties
        /// <summary>
        /// Properties are registered statically with friendly names used in rule messages. The data
        /// methods read and load them directly, bypassing rules and dirty tracking.
        /// </summary>
        public static readonly PropertyInfo<System.Guid> IdProperty = RegisterProperty<System.Guid>(p => p.Id, "Id");
        public System.Guid Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }
        public static readonly PropertyInfo<System.String> QuestionnaireIdProperty = RegisterProperty<System.String>(p => p.QuestionnaireId, "Questionnaire Id");
        public System.String QuestionnaireId
        {
            get { return GetProperty(QuestionnaireIdProperty); }
            set { SetProperty(QuestionnaireIdProperty, value); }
        }
        public static readonly PropertyInfo<System.String> ResultProperty = RegisterProperty<System.String>(p => p.Result, "Result");
        public System.String Result
        {
            get { return GetProperty(ResultProperty); }
            set { SetProperty(ResultProperty, value); }
        }
        public static readonly PropertyInfo<System.Guid> ResultIdProperty = RegisterProperty<System.Guid>(p => p.ResultId, "Result Id");
        public System.Guid ResultId
        {
            get { return GetProperty(ResultIdProperty); }
            set { SetProperty(ResultIdProperty, value); }
        }
        #endregion//Properties    
    }
}
