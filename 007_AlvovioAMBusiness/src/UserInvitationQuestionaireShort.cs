using System;
using System.Linq;
using System.Reflection;
using Csla;
using Csla.Data;
using static Alvovio.AM.Business.Utils.Helper;

namespace Alvovio.AM.Business
{
	/// <summary>
	/// UserInvitationQuestionaireShort business object.
	/// </summary>
	[Serializable()]
    public class UserInvitationQuestionaireShort : BusinessBase<UserInvitationQuestionaireShort>,IUserInvitationQuestinnaire
    {
        #region Business Methods

        public static readonly PropertyInfo<Guid> OCILIdProperty = RegisterProperty<Guid>(p => p.OCILId, "OCIL Id");
        /// <summary>
        /// Gets the OCIL Id.
        /// </summary>
        /// <value>The ID.</value>
        public Guid OCILId
        {
            get { return GetProperty<Guid>(OCILIdProperty); }
            set { SetProperty<Guid>(OCILIdProperty, value); }
        }

        public static readonly PropertyInfo<Guid> InvitationGUIDProperty = RegisterProperty<Guid>(p => p.InvitationGUID, "Invitation GUID");
        /// <summary>
        /// Gets the Invitation GUID.
        /// </summary>
        /// <value>The  Invitation GUID.</value>
        public Guid InvitationGUID
        {
            get { return GetProperty<Guid>(InvitationGUIDProperty); }
            set { SetProperty<Guid>(InvitationGUIDProperty, value); }
        }

        public static readonly PropertyInfo<String> TitleProperty = RegisterProperty<String>(p => p.Title, "OCIL Title");
        /// <summary>
        /// Gets the Title.
        /// </summary>
        /// <value>The Title.</value>
        public String Title
        {
            get { return GetProperty<String>(TitleProperty); }
            set { SetProperty<String>(TitleProperty, value); }
        }

        public static readonly PropertyInfo<String> InvitationNameProperty = RegisterProperty<String>(p => p.InvitationName, "Invitation Name");
        /// <summary>
        /// Gets the Invitation Name.
        /// </summary>
        /// <value>The Invitation Name.</value>
        public String InvitationName
        {
            get { return GetProperty<String>(InvitationNameProperty); }
            set { SetProperty<String>(InvitationNameProperty, value); }
        }


        /// <summary>
        /// Factory method. Loads a <see cref="UserInvitationQuestionaireShort"/> object, based on given parameters.
        /// </summary>
        /// <param name="criteria">The criteria of the UserInvitationQuestionaireShort to fetch.</param>
        /// <returns>A reference to the fetched <see cref="UserInvitationQuestionaireShort"/> object.</returns>
		public static UserInvitationQuestionaireShort GetQuestionnaire(UserInvitationQuestionaireCriteria criteria)
		{
			// Both checks run before any database call, so bad input fails fast in the caller.
			if (criteria == null)
			{
				throw new System.ArgumentNullException("Criteria parameter is null");
			}

			if(string.IsNullOrEmpty(criteria.InvitationID))
			{
				throw new System.ArgumentNullException("Invitation Id is empty or null");
			}

			// The format is checked here because the fetch builds a Guid from this string.
			if (!IsGuid.IsMatch(criteria.InvitationID))
			{
				throw new FormatException("Invitation Id is not valid GUID");
			}
			
			return DataPortal.Fetch<UserInvitationQuestionaireShort>(criteria);
		}

        /// <summary>
        /// Factory method. Loads a <see cref="UserInvitationQuestionaireShort"/> object from the given SafeDataReader.
        /// </summary>
        /// <param name="dr">The SafeDataReader to use.</param>
        /// <returns>A reference to the fetched <see cref="UserInvitationQuestionaireShort"/> object.</returns>
        internal static UserInvitationQuestionaireShort GetQuestionnaire(SafeDataReader dr)
        {
            // Child load: the object is marked as a child before loading and marked old
            // afterwards, so CSLA treats it as existing data, not a new insert. Rules run against
            // the loaded values.
            UserInvitationQuestionaireShort obj = new UserInvitationQuestionaireShort();
            obj.MarkAsChild();
            obj.Fetch(dr);
            obj.MarkOld();
            obj.BusinessRules.CheckRules();
            return obj;
        }

		/// <summary>
		/// Exceptions are logged and swallowed. On failure the caller receives an object holding
		/// default values (empty GUIDs, null strings) rather than an error.
		/// </summary>
		protected void DataPortal_Fetch(UserInvitationQuestionaireCriteria criteria)
        {
            try
            {
				FetchQuestionnaireInfoForUser(criteria.InvitationID);
            }
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
            }
         } 
         
        protected void FetchQuestionnaireInfoForUser(string InvitationID)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.FetchUserQuestionnaireInfo", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The parameter name must match the stored procedure's declared name exactly.
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InvitaionGUID", new Guid(InvitationID)));

                    var args = new DataPortalHookArgs(cmd);

                    using (var dr = new Csla.Data.SafeDataReader(cmd.ExecuteReader()))
                    {
                        // Each row overwrites the properties, so the last row wins. With no rows,
                        // the defaults remain.
                        while (dr.Read())
                        {
                            Fetch(dr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads a <see cref="UserInvitationQuestionaireShort"/> object from the given <see cref="SafeDataReader"/>.
        /// </summary>
        /// <param name="dr">The SafeDataReader to use.</param>
        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            LoadProperty(OCILIdProperty, dr.GetGuid("Id"));
            LoadProperty(InvitationGUIDProperty, dr.GetGuid("InvitationGUID"));
            LoadProperty(TitleProperty, dr.GetString("Title"));
            LoadProperty(InvitationNameProperty, dr.GetString("InvitationName"));

            var args = new DataPortalHookArgs(dr);
      
         }
        


        #endregion
    }

	/// <summary>
	/// InvitationID must be a non-empty GUID string. GetQuestionnaire enforces this.
	/// </summary>
	public class UserInvitationQuestionaireCriteria
	{
		public string InvitationID
		{
			get;
			set;
		}

		public string OcilID
		{
			get;
			set;
		}
	}
}
