using System;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using Csla;
using Csla.Data;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml;
using System.IO;
using Alvovio.Logging;





namespace Alvovio.AM.Business
{
    /// <summary>
    /// ArtifactList (editable list).<br/>
    /// </summary>
    [Serializable]
    public class ArtifactList : BusinessListBase<ArtifactList, Artifact>
    {
        #region Collection Business Methods
        /// <summary>
        /// Removes a Artifact object from the list.
        /// </summary>
        /// <param name="id">The Id of the item to be removed.</param>
        public void Remove(string id)
        {
            // Only the first match is removed; the loop breaks at once because changing the list
            // during foreach would throw.
            foreach (var artifact in this)
            {
                if (artifact.Id == id)
                {
                    Remove(artifact); break;
                }
            }
        }
        /// <summary>
        /// Returns true if list contains a Artifact object with given id .
        /// </summary>
        /// <param name = "id">Id of Artifact Currently Used by List.</param>
        /// <returns>True if list contains a Artifact object with given id </returns>
        public bool Contains(string id)
        {
            // Ids are compared with ordinal string equality, so the comparison is case-sensitive.
            foreach (var artifact in this)
            {
                if (artifact.Id == id)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if list contains a deleted Artifact object with given id .
        /// </summary>
        /// <param name = "id">Id of Artifact Currently Used by the deleted artifacts in List.</param>
        /// <returns>True if the deleted items contain an Artifact object with given id</returns>
        public bool ContainsDeleted(string id)
        {
            // Items removed from the list go to DeletedList until Save, where their
            // Child_DeleteSelf runs.
            foreach (var artifact in this.DeletedList)
            {
                if (artifact.Id == id)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region Factory Methods

        /// <summary>
        /// Factory method. Creates a new <see cref="ArtifactList"/> collection.
        /// </summary>
        /// <returns>A reference to the created <see cref="ArtifactList"/> collection.</returns>
        public static ArtifactList NewArtifactList()
        {
            return DataPortal.Create<ArtifactList>();
        }

        /// <summary>
        /// Factory method. Loads a <see cref="ArtifactList"/> collection, based on given parameters.
        /// </summary>
        /// <param name="Id">The Id parameter of the ArtifactList to fetch.</param>
        /// <returns>A reference to the fetched <see cref="ArtifactList"/> collection.</returns>
        public static ArtifactList GetArtifactList(string Id)
        {
            // A string is sent to DataPortal_Fetch(String) and a Guid to DataPortal_Fetch(Guid);
            // the overload is chosen by the type of the argument.
            return DataPortal.Fetch<ArtifactList>(Id);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ArtifactList"/> class.
        /// </summary>
        /// <remarks> Do not use to create a Csla object. Use factory methods instead.</remarks>
        private ArtifactList()
        {
            // Use factory methods and do not use direct creation.
            bool rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = rlce;
        }

        #endregion
        #region Data Access

        /// <summary>
        /// Loads a <see cref="ArtifactList"/> collection from the database, based on given criteria.
        /// </summary>
        /// <param name="Id">The Id.</param>
        protected void DataPortal_Fetch(String Id)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetArtifactListForArtifactId", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", Id).DbType = DbType.String;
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
            // Turn off list change events. Otherwise the performance of adding items to the collection suffers.
            bool rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(Artifact.GetArtifact(dr));
            }

            // Turn back on list change events.
            RaiseListChangedEvents = rlce;


        }

        /// <summary>
        /// Updates in the database all changes made to the <see cref="ArtifactList"/> collection.
        /// </summary>
        protected override void DataPortal_Update()
        {
            // Keeps one connection open through SqlConnectionManager while all children save; each
            // child opens its own manager with the same connection string, so they share this
            // connection.
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // Child_Update deletes the removed items first, then inserts new children and
                // updates changed ones.
                base.Child_Update();
            }
        }
        #endregion
        #region Import Methods

        /// <summary>
        /// Import the artifacts of the Ocil using the xml string.
        /// </summary>
        /// <param name="importData">Ocil import data</param>
        public void Import(ImportParameter importData)
        {
            // A missing artifacts section is logged and the import stops without saving anything.
            var artifactsListNode = importData.XMLDocumentHelper.GetElement("artifacts");
            if (artifactsListNode == null)
            {
                Logger.Instance.Error("ocil import error: artifacts xml is null");
                return;
            }
            var artifactNodes = importData.XMLDocumentHelper.GetElements(artifactsListNode, "artifact");
            if (artifactNodes == null)
            {
                Logger.Instance.Error("ocil import error: ArtifactsList node is null");
                return;
            }

            foreach (var artifactNode in artifactNodes)
            {
                // AddNew runs Artifact.NewArtifact, so a generated Id is set first; the id from
                // the XML attribute then replaces it.
                var artifact = this.AddNew();
                artifact.OcilId = importData.OcilId;
                artifact.Id = OcilHelper.GetAttributeValue(artifactNode, "id", true);
                // A missing or empty persistent attribute means true; any other value has to parse
                // as a boolean, or bool.Parse throws and the import stops before saving.
                var persistent = OcilHelper.GetAttributeValue(artifactNode, "persistent", false);
                if (string.IsNullOrEmpty(persistent))
                    artifact.Persistent = true;
                else
                    artifact.Persistent = bool.Parse(persistent);
                // A missing revision means 0; a value that is not an integer makes int.Parse
                // throw.
                var revision = OcilHelper.GetAttributeValue(artifactNode, "revision", false);
                if (string.IsNullOrEmpty(revision))
                    artifact.Revision = 0;
                else
                    artifact.Revision = int.Parse(revision);

                //Artifact Notes
                var artifactNotesList = NotesList.NewNotesList();
                // The notes are imported with the artifact id taken from the XML, so the id must
                // already be set at this point.
                artifactNotesList.Import(importData, artifactNode, artifact.Id);

                //Artifact Title
                var item = importData.XMLDocumentHelper.GetElement(artifactNode, "title");
                if (item != null)
                {
                    artifact.Title = item.Value;
                    // The language is read from xml:lang, the standard XML attribute, not from a
                    // plain "lang" attribute.
                    var titleLangAttribute = item.Attribute(XNamespace.Xml + "lang");
                    if (titleLangAttribute != null)
                        artifact.TitleLang = titleLangAttribute.Value;
                }

                //Artifact Description
                item = importData.XMLDocumentHelper.GetElement(artifactNode, "description");
                if (item != null)
                {
                    artifact.Description = item.Value;
                    var descriptionLangAttribute = item.Attribute(XNamespace.Xml + "lang");
                    if (descriptionLangAttribute != null)
                        artifact.DescriptionLang = descriptionLangAttribute.Value;
                }

            }
            // One save for the whole list after the loop; an exception in any node means none of
            // the artifacts are stored.
            this.Save();
        }

        #endregion
        
		
	    /// <summary>
	    /// Loads every artifact that belongs to one OCIL, identified by its Guid.
	    /// </summary>
	    public static ArtifactList GetArtifactList(Guid ocilId)
        {
            return DataPortal.Fetch<ArtifactList>(ocilId);
        }

        protected void DataPortal_Fetch(Guid ocilId)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetArtifactListOnOcilId", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ocilId", ocilId).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    this.LoadCollection(cmd);
                }
            }
        }
    }
}
