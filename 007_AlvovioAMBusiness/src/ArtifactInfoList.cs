using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.Logging;





namespace Alvovio.AM.Business
{
    /// <summary>
    /// ArtifactInfoList (read only list).<br/>
    /// </summary>
    [Serializable]
    public class ArtifactInfoList : ReadOnlyListBase<ArtifactInfoList, ArtifactInfo>
    {

        #region Public methods

        /// <summary>
        /// Always returns false whatever the list holds.
        /// </summary>
        public bool Contains()
        {
            return false;
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Criteria class for the data portal. It is marked Serializable because the portal may
        /// copy it across a boundary, and all three values are read-only once built.
        /// </summary>
        [Serializable]
        public class ArtifactInfoListForAssetIdCriteria
        {
            Guid _invitationId;
            string _questionId;
            Guid _assetId;

            public Guid InvitationId
            {
                get
                {
                    return _invitationId;
                }
            }
            public string QuestionId
            {
                get
                {
                    return _questionId;
                }
            }
            public Guid AssetId
            {
                get
                {
                    return _assetId;
                }
            }

            public ArtifactInfoListForAssetIdCriteria(Guid invitationId, string questionId, Guid assetId)
            {
                _questionId = questionId;
                _invitationId = invitationId;
                _assetId = assetId;
            }
        }

        /// <summary>
        /// Factory method. Loads a <see cref="ArtifactInfoList"/> collection.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="ArtifactInfoList"/> collection.</returns>
        public static ArtifactInfoList GetArtifactInfoList(ArtifactInfoListForAssetIdCriteria criteria)
        {
            // Null or empty criteria are logged and rejected here, before the database is called,
            // so the procedure always gets all three keys.
            if (criteria == null)
            {
                var message = "Null criteria received to get artifactinfo list";
                Logger.Instance.Error(message);
                throw new Exception(message);
            }
            else if (criteria.InvitationId == Guid.Empty || string.IsNullOrEmpty(criteria.QuestionId) || criteria.AssetId == Guid.Empty)
            {
                var message = "Parameters received to get artifactinfo list are invalid";
                Logger.Instance.Error(message);
                throw new Exception(message);
            }
            // The call is sent to DataPortal_Fetch(ArtifactInfoListForAssetIdCriteria), which is
            // chosen by the type of the criteria.
            return DataPortal.Fetch<ArtifactInfoList>(criteria);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ArtifactInfoList"/> class.
        /// </summary>
        /// <remarks> Do not use to create a Csla object. Use factory methods instead.</remarks>
        private ArtifactInfoList()
        {
            // Use factory methods and do not use direct creation.
            bool rlce = RaiseListChangedEvents;
            // List change events are off while the flags are set, so that no bound UI gets events
            // during construction.
            RaiseListChangedEvents = false;
            // The flags make the list read-only to binding: no adding, editing or removing.
            AllowNew = false;
            AllowEdit = false;
            AllowRemove = false;
            RaiseListChangedEvents = rlce;
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Loads a <see cref="ArtifactInfoList"/> collection from the database.
        /// </summary>
        protected void DataPortal_Fetch(ArtifactInfoListForAssetIdCriteria criteria)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetArtifactsForAssetQuestionInvitation", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationId", criteria.InvitationId).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@QuestionId", criteria.QuestionId).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@AssetId", criteria.AssetId).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    this.LoadCollection(cmd);
                }
            }
        }

        private void LoadCollection(SqlCommand cmd)
        {
            using (var dataReader = new SafeDataReader(cmd.ExecuteReader()))
                Fetch(dataReader);
        }
        private void Fetch(SafeDataReader dr)
        {
            // Set the list to not be read only so we can add items during the CSLA Read operation.
            this.IsReadOnly = false;

            // Turn off list change events. Otherwise the performance of adding items to the collection suffers.
            bool rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            // With no rows the list stays empty; nothing is thrown.
            while (dr.Read())
            {
                Add(ArtifactInfo.GetArtifactInfo(dr));
            }

            // Turn back on list change events.
            RaiseListChangedEvents = rlce;

            // Set the list back to read only.
            this.IsReadOnly = true;

        }


        #endregion
    }
}
