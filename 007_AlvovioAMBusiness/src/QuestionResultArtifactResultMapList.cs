/*
 * Keeps an editable list of links between question results and artifact results, loaded for a set
 * of artifact result ids and one result id, and saved back through the CSLA data portal. Loading
 * runs one stored procedure that receives the id list as XML, and each returned row becomes one
 * child item. Remove, Contains and ContainsDeleted find an item by its pair of ids, searching
 * either the live list or DeletedList. Saving opens a connection scope and lets the base list's
 * Child_Update push each child's change.
 */
using System;
using System.Collections.Generic;
using Csla;
using System.Data.SqlClient;
using System.Data;
using Csla.Data;
using Alvovio.AM.Business.Utils;

namespace Alvovio.AM.Business
{
    [Serializable]
	public class QuestionResultArtifactResultMapList : BusinessListBase<QuestionResultArtifactResultMapList, QuestionResultArtifactResultMap>
    {
        #region Utility and Override Methods

        /// <summary>
        /// Remove an Item
        /// </summary>
        /// <param name="questionResultId">questionResult of the item to be removed </param>
        /// <param name="artifactResultId">artifactResult of the item to be removed </param>
        public void Remove(Guid questionResultId, Guid artifactResultId)
        {
            // Only the first item matching both ids is removed. The break also matters because
            // changing the list while this foreach enumerator is live would make the next step of
            // the loop throw.
            foreach (var item in this)
            {
                if (item.QuestionResultId == questionResultId && item.ArtifactResultId == artifactResultId)
                {
                    // Removal goes through the base list, so a removed child can end up in
                    // DeletedList, which ContainsDeleted searches and which a later save
                    // processes.
                    Remove(item);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns whether an Item Exists are not
        /// </summary>
        /// <param name="questionResultId">questionResult of the item to be removed </param>
        /// <param name="artifactResultId">artifactResult of the item to be removed </param>
        /// <returns></returns>
        public Boolean Contains(Guid questionResultId, Guid artifactResultId)
        {
            // This is a linear search, and both ids must match: an item with the right
            // QuestionResultId but a different ArtifactResultId gives false. An empty list returns
            // false.
            foreach (var item in this)
            {
                if (item.QuestionResultId == questionResultId && item.ArtifactResultId == artifactResultId)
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
        /// <param name="artifactResultId">artifactResult of the item to be removed </param>
        /// <returns></returns>
        public Boolean ContainsDeleted(Guid questionResultId, Guid artifactResultId)
        {
            // Only DeletedList is searched, so an item taken out with Remove is no longer found by
            // Contains but may be found here.
            foreach (var item in this.DeletedList)
            {
                if (item.QuestionResultId == questionResultId && item.ArtifactResultId == artifactResultId)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion


        #region Factory Methods

        public static QuestionResultArtifactResultMapList NewQuestionResultArtifactResultMapList()
        {
            return DataPortal.Create<QuestionResultArtifactResultMapList>();
        }

        /// <summary>
        /// The data portal routes this call to DataPortal_Fetch(ArtifactResultIdCriteria) by the
        /// criteria's type, so a criteria object is required.
        /// </summary>
        public static QuestionResultArtifactResultMapList GetQuestionResultArtifactResultMapList(QuestionResultArtifactResultMapList.ArtifactResultIdCriteria criteria)
        {
            return DataPortal.Fetch<QuestionResultArtifactResultMapList>(criteria);
        }


        private QuestionResultArtifactResultMapList()
        {
            // Turn On Child Collection Events
            var oldevent = RaiseListChangedEvents;
            // List-changed events are paused while the Allow flags are set, then put back to their
            // previous value, so no handler sees the setup steps.
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = oldevent;
        }

        #endregion

        #region Data Portal
        /// <summary>
        /// RunLocal makes the data portal run this fetch in the calling process rather than on a
        /// remote server.
        /// </summary>
        [RunLocal]
        protected void DataPortal_Fetch(ArtifactResultIdCriteria criteria)
        {
            using (var conn = new Alvovio.AM.Business.SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                // The ids are serialized to one XML value so that any number of them can travel in
                // the single @ArtifactResultIdsXML parameter.
                string artifactResultIdsXML = Alvovio.AM.Business.Utils.Helper.GenerateXMLOfIDList(criteria.ArtifactResultIdList);

                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionResultArtifactResultMapList", conn.Connection))
                {

                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@ArtifactResultIdsXML", artifactResultIdsXML).DbType = DbType.Xml;
                    cmd.Parameters.AddWithValue("@ResultId", criteria.ResultId).DbType = DbType.Guid;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);

                    // LoadCollection executes the command here, inside both using blocks, so the
                    // connection is still open while the rows are read.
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

        private void Fetch(Csla.Data.SafeDataReader dr)
        {
            var oldevent = RaiseListChangedEvents;
            // Events stay off for the whole read loop, so loading, say, 50 rows raises no per-row
            // ListChanged notification; the saved setting is restored once the loop ends.
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                // Each reader row yields exactly one child item.
                this.Add(QuestionResultArtifactResultMap.GetQuestionResultArtifactResultMap(dr));
            }
            RaiseListChangedEvents = oldevent;
        }

        [RunLocal]
        protected override void DataPortal_Update()
        {
            using (var conn = new Alvovio.AM.Business.SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // BusinessListBase.Child_Update walks the deleted items and then the current ones,
                // calling each child's delete, insert or update method, all inside the
                // SqlConnectionManager scope opened above.
                Child_Update();
            }
        }
        #endregion


        #region Critera class
        [Serializable]
        public class ArtifactResultIdCriteria
        {

            /// <summary>
            /// The list reference passed to the constructor is stored as is, so later changes the
            /// caller makes to that list show through ArtifactResultIdList; there are no setters.
            /// </summary>
            private List<Guid> _artifactResultIdList;
            private Guid _resultId;

            public List<Guid> ArtifactResultIdList
            {
                get { return _artifactResultIdList; }
            }

            public Guid ResultId
            {
                get { return _resultId; }
            }

            public ArtifactResultIdCriteria(List<Guid> artifactResultIdList, Guid resultId)
            {
                _artifactResultIdList = artifactResultIdList;
                _resultId = resultId;
            }
       }
        #endregion
    }
}
