/*
 * Holds one link between a condition and an artifact as a CSLA child object. The owning list
 * builds it through GetConditionArtifactMap, which loads a row and marks the object old so it
 * counts as already stored. When the parent list is saved, the CSLA child data portal calls
 * Child_Insert, Child_Update or Child_DeleteSelf. Each of these opens its own connection and
 * passes the current property values to a stored procedure. The two date fields are kept as
 * SmartDate but exposed to callers as strings.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using Alvovio.AM.Util;
using Csla;
using Csla.Data;
using System.ServiceModel;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class ConditionArtifactMap : BusinessBase<ConditionArtifactMap>
    {
       

        public static readonly PropertyInfo<Guid> ConditionIdProperty =
       RegisterProperty<Guid>(p => p.ConditionId, "Condition Id");
        public Guid ConditionId
        {
            get { return GetProperty(ConditionIdProperty); }
            set { SetProperty(ConditionIdProperty, value); }
        }

        public static readonly PropertyInfo<String> ArtifactIdProperty =
       RegisterProperty<String>(p => p.ArtifactId, "Artifact Id");
        public String ArtifactId
        {
            get { return GetProperty(ArtifactIdProperty); }
            set { SetProperty(ArtifactIdProperty, value); }
        }

        public static readonly PropertyInfo<Boolean> RequiredProperty =
       RegisterProperty<Boolean>(p => p.Required, "Required");
        public Boolean Required
        {
            get { return GetProperty(RequiredProperty); }
            set { SetProperty(RequiredProperty, value); }
        }

        /// <summary>
        /// Stored as SmartDate, while the string property below converts in both directions, so an
        /// empty date reads back as an empty string and an empty string sets an empty date.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> CreatedDateProperty =
       RegisterProperty<SmartDate>(p => p.CreatedDate, "Created Date");
        public string CreatedDate
        {
            get { return GetPropertyConvert<SmartDate, String>(CreatedDateProperty); }
            set { SetPropertyConvert<SmartDate, String>(CreatedDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ModifiedDateProperty =
       RegisterProperty<SmartDate>(p => p.ModifiedDate, "Modified Date");
        public string ModifiedDate
        {
            get { return GetPropertyConvert<SmartDate, String>(ModifiedDateProperty); }
            set { SetPropertyConvert<SmartDate, String>(ModifiedDateProperty, value); }
        }

        /// <summary>
        /// Builds a child from the reader's current row, so the caller must already have called
        /// Read. MarkOld comes after Fetch and clears the new and dirty flags, so a later save runs
        /// Child_Update rather than Child_Insert. CheckRules runs last because LoadProperty does
        /// not trigger rules.
        /// </summary>
        internal static ConditionArtifactMap GetConditionArtifactMap(SafeDataReader dr)
        {
            ConditionArtifactMap obj = new ConditionArtifactMap();
            obj.MarkAsChild();
            obj.Fetch(dr);
            obj.MarkOld();
            obj.BusinessRules.CheckRules();
            return obj;
        }

        #region Constructor
        private ConditionArtifactMap() : base()
        {
            // Prevent direct creation
            MarkAsChild();
        }
        #endregion

        #region Child Data Access 

        /// <summary>
        /// SafeDataReader replaces NULL columns with defaults: Guid.Empty, an empty string and
        /// false. Passing true to GetSmartDate turns a NULL date into an empty SmartDate that
        /// counts as the minimum date.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            LoadProperty(ConditionIdProperty, dr.GetGuid("ConditionId"));
            LoadProperty(ArtifactIdProperty, dr.GetString("ArtifactId"));
            LoadProperty(RequiredProperty, dr.GetBoolean("Required"));
            LoadProperty(CreatedDateProperty, dr.GetSmartDate("CreatedDate", true));
            LoadProperty(ModifiedDateProperty, dr.GetSmartDate("ModifiedDate", true));
            var args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// The role check comes before any connection is opened or any parameter is built.
        /// </summary>
        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddConditionArtifactMap", ctx.Connection)) 
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty(ConditionIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactId", ReadProperty(ArtifactIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Required", ReadProperty(RequiredProperty)).DbType = DbType.Boolean;
                    // DBValue turns an empty SmartDate back into DBNull, so a date that was loaded
                    // from NULL is written as NULL rather than as a minimum date.
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sends every field, CreatedDate included, so the stored row gets whatever the object
        /// holds, even values that were not edited.
        /// </summary>
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateConditionArtifactMap", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty(ConditionIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactId", ReadProperty(ArtifactIdProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Required", ReadProperty(RequiredProperty)).DbType = DbType.Boolean;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }

        }

        /// <summary>
        /// Only ConditionId and ArtifactId are sent, so that pair alone decides which row the
        /// procedure removes.
        /// </summary>
        private void Child_DeleteSelf()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteConditionArtifactMap", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty(ConditionIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactId", ReadProperty(ArtifactIdProperty)).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion
    }
}
