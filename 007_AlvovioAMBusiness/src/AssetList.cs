/*
 * Keeps an in-memory collection of Asset children loaded from the database, and lets callers look
 * them up, remove them or check the deleted list by asset id. Static GetAssetList overloads check
 * their input, then hand a criteria object to the CSLA data portal, which picks the
 * DataPortal_Fetch overload whose parameter type matches. Each fetch builds a stored-procedure
 * command. LoadCollection runs it and passes the reader to Fetch, which adds one Asset per row.
 * Loading turns list-change notifications off and restores the earlier setting afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Common;
using Csla;
using Csla.Data;
using System.Xml.Serialization;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class AssetList : BusinessListBase<AssetList, Asset>
    {
        #region Business Methods
        /// <summary>
        /// Removes only the first asset whose id matches; an unknown id does nothing. The break is
        /// required because changing the list inside a foreach would make the next iteration throw.
        /// Under CSLA, a removed asset that was already saved moves to DeletedList, which is the
        /// list ContainsDeleted searches.
        /// </summary>
        public void Remove(Guid assetId)
        {
            foreach (Asset Asset in this)
            {
                if (Asset.AssetId == assetId)
                {
                    Remove(Asset);
                    break;
                }
            }
        }

        /// <summary>
        /// Scans the list in order, so the cost grows with its size; an empty list gives false.
        /// </summary>
        public bool Contains(Guid assetId)
        {
            foreach (Asset Asset in this)
            {
                if (Asset.AssetId == assetId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first asset with the id, or null when none matches, so callers must check
        /// for null.
        /// </summary>
        public Asset Get(Guid assetId)
        {
            foreach (Asset Asset in this)
            {
                if (Asset.AssetId == assetId)
                {
                    return Asset;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches only items removed since the last save, not the live list; an id that is still
        /// in the list gives false here.
        /// </summary>
        public bool ContainsDeleted(Guid assetId)
        {
            foreach (Asset Asset in DeletedList)
            {
                if (Asset.AssetId == assetId)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Creates the list through the data portal rather than with new, because the constructor
        /// is private.
        /// </summary>
        public static AssetList NewAssetList()
        {
            return DataPortal.Create<AssetList>();
        }

        /// <summary>
        /// With no criteria the portal routes to the parameterless DataPortal_Fetch, which loads
        /// every row that procedure returns.
        /// </summary>
        public static AssetList GetAssetList()
        {
            return DataPortal.Fetch<AssetList>();
        }

        /// <summary>
        /// Private, so lists come only from the factories. Notifications are paused while the Allow
        /// flags change and then put back to their previous value, so setup raises no change event.
        /// </summary>
        private AssetList()
        {
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = rlce;
        }
        #endregion

        #region Data Access

        /// <summary>
        /// Reads the full asset list through a stored procedure that takes no parameters.
        /// </summary>
        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetAssetList", mgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// The using block disposes the reader once Fetch has consumed every row.
        /// </summary>
        private void LoadCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// Each row becomes an Asset through Asset.GetAsset; with 3 rows the list grows by 3 and no
        /// ListChanged event is raised for them. Saving rlce instead of forcing true keeps a
        /// caller's choice to keep events off.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(Asset.GetAsset(dr));
            }
            RaiseListChangedEvents = rlce;
        }

        /// <summary>
        /// RunLocal makes the portal run this save in the calling process instead of on a remote
        /// server. Child_Update lets CSLA save each child according to whether it is new, changed
        /// or deleted.
        /// </summary>
        [Csla.RunLocalAttribute]
        protected override void DataPortal_Update()
        {
            using (var mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }

        public void Add(AssetInfo asset)
        {

        }
        #endregion
       
        #region Factory Method to get results

        
        /// <summary>
        /// Serializable so it can travel through the data portal; its values are set once in the
        /// constructor and only read afterwards.
        /// </summary>
        [Serializable]
        public class AssetListForInvitationQuestionCriteria
        {
            #region Properties
            private Guid _invitationId;

            public Guid InvitationId
            {
                get { return _invitationId; }
            }

            private string _questionId;

            public string QuestionId
            {
                get { return _questionId; }
            }

            #endregion

            #region Constructor
            public AssetListForInvitationQuestionCriteria(Guid invitationId, string questionId)
            {
                _invitationId = invitationId;
                _questionId = questionId;
            }

            #endregion
        }

        /// <summary>
        /// Rejects a null criteria or an empty InvitationId by logging and throwing before any
        /// database call. Otherwise the portal runs the DataPortal_Fetch that takes this criteria
        /// type.
        /// </summary>
        public static AssetList GetAssetList(AssetListForInvitationCriteria criteria)
        {
            if (criteria == null)
            {
                string msg = "Null criteria received to get asset list";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }

            if (criteria.InvitationId == Guid.Empty)
            {
                string msg = "InvitationId received to get asset list is empty";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }

            return DataPortal.Fetch<AssetList>(criteria);
        }

        /// <summary>
        /// Only null is rejected; an empty list reaches the database unchanged.
        /// </summary>
        public static AssetList GetAssetList(List<Guid> assetIdList)
        {
            if (assetIdList == null)
            {
                string msg = "Null assetId list received to get asset list";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }

            return DataPortal.Fetch<AssetList>(assetIdList);
        }

        /// <summary>
        /// Both an empty InvitationId and a null or empty QuestionId are refused; for example,
        /// criteria built with a valid id and "" throws.
        /// </summary>
        public static AssetList GetAssetList(AssetListForInvitationQuestionCriteria criteria)
        {
            if (criteria == null)
            {
                string msg = "Null criteria received to get asset list";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }

            if (criteria.InvitationId == Guid.Empty || string.IsNullOrEmpty(criteria.QuestionId))
            {
                string msg = "Parameters received to get asset list are invalid";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }

            return DataPortal.Fetch<AssetList>(criteria);
        }
        #endregion Factory Method to get results

        #region Data Access
        /// <summary>
        /// Passes the invitation id to the invitation procedure as a Guid-typed parameter.
        /// </summary>
        [Csla.RunLocalAttribute]
        protected void DataPortal_Fetch(AssetListForInvitationCriteria criteria)
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetAssetListForInvitation", mgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationId", criteria.InvitationId).DbType = System.Data.DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Sends both the invitation id and the question id; QuestionId is typed as a string
        /// parameter.
        /// </summary>
        protected void DataPortal_Fetch(AssetListForInvitationQuestionCriteria criteria)
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetAssetsForInvitationQuestion", mgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationId", criteria.InvitationId).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@QuestionId", criteria.QuestionId).DbType = System.Data.DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Utils.Helper serializes the ids into one XML string, so the whole set goes to the
        /// procedure as a single parameter.
        /// </summary>
        protected void DataPortal_Fetch(List<Guid> assetIdList)
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetAssetListForAssetIds", mgr.Connection))
                {
                    string strAssetIds = Utils.Helper.GenerateXMLOfIDList(assetIdList);

                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AssetIdsXml", strAssetIds).DbType = System.Data.DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        #endregion
    }
}
