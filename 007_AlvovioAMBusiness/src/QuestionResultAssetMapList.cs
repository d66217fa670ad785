using System;
using Csla;
using System.Data.SqlClient;
using System.Data;
using Csla.Data;
using Alvovio.AM.Business.Utils;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Editable root list of question-result-to-asset links. Items match on the pair of question
    /// result id and asset id.
    /// </summary>
    [Serializable]
	public class QuestionResultAssetMapList : BusinessListBase<QuestionResultAssetMapList, QuestionResultAssetMap>
    {
        #region Utility and Override Methods

        /// <summary>
        /// Remove an Item
        /// </summary>
        /// <param name="questionResultId">questionResult of the item to be removed </param>
        /// <param name="assetId">asset of the item to be removed </param>
        public void Remove(Guid questionResultId, Guid assetId)
        {
            // The loop stops after the first match. Only one item is removed, and the enumeration
            // is not continued after the list has been changed.
            foreach (var item in this)
            {
                if (item.QuestionResultId == questionResultId && item.AssetId == assetId)
                {
                    Remove(item);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns whether an Item Exists are not
        /// </summary>
        /// <param name="questionResultId">questionResult of the item to be removed </param>
        /// <param name="assetId">asset of the item to be removed </param>
        /// <returns></returns>
        public Boolean Contains(Guid questionResultId, Guid assetId)
        {
            // Only live items are searched. Removed items pending deletion are found through
            // ContainsDeleted.
            foreach (var item in this)
            {
                if (item.QuestionResultId == questionResultId && item.AssetId == assetId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns whether a deleted Item Exists are not
        /// </summary>
        /// <param name="questionResultId">questionResult of the item to be removed </param>
        /// <param name="assetId">asset of the item to be removed </param>
        /// <returns></returns>
        public Boolean ContainsDeleted(Guid questionResultId, Guid assetId)
        {
            // DeletedList holds removed items until the list is saved, when their deletes are
            // sent.
            foreach (var item in this.DeletedList)
            {
                if (item.QuestionResultId == questionResultId && item.AssetId == assetId)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Factory Methods

        public static QuestionResultAssetMapList NewQuestionResultAssetMapList()
        {
            return DataPortal.Create<QuestionResultAssetMapList>();
        }

        /// <summary>
        /// This fetch takes no criteria, so the stored procedure returns whatever it gives without
        /// parameters.
        /// </summary>
        public static QuestionResultAssetMapList GetQuestionResultAssetMapList()
        {
            return DataPortal.Fetch<QuestionResultAssetMapList>();
        }

        private QuestionResultAssetMapList()
        {
            // Turn On Child Collection Events
            var oldevent = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = oldevent;
        }
        #endregion

        #region Data Portal
        [RunLocal]
        protected void DataPortal_Fetch()
        {
            using (var conn = new Alvovio.AM.Business.SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionResultAssetMapList", conn.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }


        private void LoadCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// Notifications are suppressed during the load and restored to their prior state
        /// afterward. Each row becomes an existing child, marked old, via
        /// GetQuestionResultAssetMap.
        /// </summary>
        private void Fetch(Csla.Data.SafeDataReader dr)
        {
            var oldevent = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(QuestionResultAssetMap.GetQuestionResultAssetMap(dr));
            }
            RaiseListChangedEvents = oldevent;
        }

        [RunLocal]
        protected override void DataPortal_Update()
        {
            // The connection scope wraps Child_Update so that each child's insert, update or
            // delete runs while it is open.
            using (var conn = new Alvovio.AM.Business.SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }

        #endregion

      
    }
}
