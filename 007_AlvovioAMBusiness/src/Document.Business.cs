/*
 * Loads, creates, saves, copies, imports and deletes one document record through the CSLA data
 * portal, with stored procedures doing the database work. The static factory methods call
 * DataPortal, which routes to the DataPortal_Create, DataPortal_Fetch, DataPortal_Insert,
 * DataPortal_Update or DataPortal_Delete overload that matches the criteria type. Every fetch path
 * ends in the shared Fetch(SafeDataReader), which copies one row into the managed properties. The
 * description and notice text live in a child DocumentDetailsList that loads on first use. That
 * list is saved only after the document row itself is written by insert or update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using System.Xml.Linq;

using Alvovio.Logging;
using System.Data;
using System.ServiceModel;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class Document : BusinessBase<Document>
    {
        #region Property Infos
        /// <summary>
        /// Each registered property is a managed field, so SetProperty marks the object dirty and
        /// re-runs rules, while LoadProperty in the data portal methods does neither; the text
        /// argument is the display name used in rule messages.
        /// </summary>
        public static readonly PropertyInfo<Guid> IdProperty = RegisterProperty<Guid>(p => p.Id, "Id");
        public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(p => p.Title, "Title");
        public static readonly PropertyInfo<DateTime> CreatedDateProperty = RegisterProperty<DateTime>(p => p.CreatedDate, "Created Date");
        public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(p => p.CreatedBy, "Created By");
        public static readonly PropertyInfo<DateTime?> PublishDateProperty = RegisterProperty<DateTime?>(p => p.PublishDate, "Publish Date");
        public static readonly PropertyInfo<string> PublishByProperty = RegisterProperty<string>(p => p.PublishBy, "Publish By");
        public static readonly PropertyInfo<string> VersionProperty = RegisterProperty<string>(p => p.Version, "Version");
        public static readonly PropertyInfo<Int16> StatusProperty = RegisterProperty<Int16>(p => p.Status, "Status");
        /// <summary>
        /// Holds an AssessmentOrigin value as Int16; it is sent only on insert, so an update leaves
        /// the stored value untouched.
        /// </summary>
        public static readonly PropertyInfo<Int16> IsPredefinedProperty = RegisterProperty<Int16>(p => p.IsPredefined, "IsPredefined");
        public static readonly PropertyInfo<int> ActiveAssessmentCountProperty = RegisterProperty<int>(p => p.ActiveAssessmentCount, "ActiveAssessment Count");
        public static readonly PropertyInfo<DocumentDetailsList> DocumentDetailsListProperty = RegisterProperty<DocumentDetailsList>(c => c.DocumentDetailsList);
        public static readonly PropertyInfo<int> QuestionsCountProperty = RegisterProperty<int>(p => p.QuestionsCount, "Question Count");
        public static readonly PropertyInfo<string> AuthorsNameProperty = RegisterProperty<string>(p => p.AuthorsName, "Authors Name");
        #endregion

        #region Properties
        public Guid Id
        {
            get { return GetProperty<Guid>(IdProperty); }
            set { SetProperty<Guid>(IdProperty, value); }
        }

        public string Title
        {
            get { return GetProperty<string>(TitleProperty); }
            set { SetProperty<string>(TitleProperty, value); }
        }

        public DateTime CreatedDate
        {
            get { return GetProperty<DateTime>(CreatedDateProperty); }
            set { SetProperty<DateTime>(CreatedDateProperty, value); }
        }

        public string CreatedBy
        {
            get { return GetProperty<string>(CreatedByProperty); }
            set { SetProperty<string>(CreatedByProperty, value); }
        }

        public DateTime? PublishDate
        {
            get { return GetProperty<DateTime?>(PublishDateProperty); }
            set { SetProperty<DateTime?>(PublishDateProperty, value); }
        }

        public string PublishBy
        {
            get { return GetProperty<string>(PublishByProperty); }
            set { SetProperty<string>(PublishByProperty, value); }
        }

        public string Version
        {
            get { return GetProperty<string>(VersionProperty); }
            set { SetProperty<string>(VersionProperty, value); }
        }

        public Int16 Status
        {
            get { return GetProperty<Int16>(StatusProperty); }
            set { SetProperty<Int16>(StatusProperty, value); }
        }

        public Int16 IsPredefined
        {
            get { return GetProperty<Int16>(IsPredefinedProperty); }
            set { SetProperty<Int16>(IsPredefinedProperty, value); }
        }

        /// <summary>
        /// A plain auto-property outside the field manager, so it takes no part in dirty tracking
        /// or rules; it is set only while fetching and is never written back by insert or update.
        /// </summary>
        public Guid OcilId { get; private set; }
        #endregion
        #region factory methods

        public static Document NewDocument()
        {
            return DataPortal.Create<Document>();
        }

        public static Document GetDocument(Guid id)
        {
            return DataPortal.Fetch<Document>(id);
        }

        /// <summary>
        /// Checks the criteria before any data portal call: a null criteria object or an empty
        /// OcilId is logged and raised as a plain Exception, so the database is never queried with
        /// Guid.Empty.
        /// </summary>
        public static Document GetDocument(DocumentForOcilIdCriteria criteria)
        {
            if (criteria == null)
            {
                string errorString = "Null criteria received to get document";
                Logger.Instance.Error(errorString);
                throw new Exception(errorString);
            }
            else if (criteria.OcilId == Guid.Empty)
            {
                string errorString = "Ocil Id received to get document is empty";
                Logger.Instance.Error(errorString);
                throw new Exception(errorString);
            }

            return DataPortal.Fetch<Document>(criteria);
        }

        /// <summary>
        /// DataPortal.Delete with a Guid is routed to DataPortal_Delete(Guid), which checks the
        /// caller's role before running the delete procedure.
        /// </summary>
        public static void DeleteDocument(Guid id)
        {
            DataPortal.Delete<Document>(id);
        }

        private Document()
        { /* Require use of factory methods */ }

        #endregion

        /// <summary>
        /// RunLocal makes the data portal run this on the calling side, so creating a new document
        /// needs no database trip; it only seeds defaults.
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Create()
        {
            // A new Guid is generated here so the document has its key before insert, and child
            // details created later can copy it, as Copy and the Notice/Description setters do.
            LoadProperty<Guid>(IdProperty, Guid.NewGuid());
            LoadProperty<DateTime>(CreatedDateProperty, DateTime.UtcNow);
            LoadProperty<string>(CreatedByProperty, null);
            LoadProperty<string>(PublishByProperty, null);
            LoadProperty<string>(VersionProperty, null);
            // New documents always start as Draft (0); Copy overwrites this with the source
            // status.
            LoadProperty<Int16>(StatusProperty, (Int16)DocumentStatus.Draft);
            LoadProperty<Int16>(IsPredefinedProperty, (Int16)AssessmentOrigin.nonPredefinedAssessment);

            DataPortalHookArgs args = new DataPortalHookArgs();
            base.DataPortal_Create();
        }

        /// <summary>
        /// Authorization runs first, because the Id is already known from the caller; the ocil and
        /// title overloads can only authorize after the row has been read.
        /// </summary>
        protected void DataPortal_Fetch(Guid id)
        {
            ValidateHelper.AuthorizeDocumentUsers(id);
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetDocument", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", id).DbType = System.Data.DbType.Guid;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, id);

                    Fetch(cmd);
                }
            }

            // Rules are checked after loading because LoadProperty bypasses rule checks.
            BusinessRules.CheckRules();
        }

        protected void DataPortal_Fetch(DocumentForOcilIdCriteria criteria)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetDocumentForOcilId", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@OcilId", criteria.OcilId).DbType = System.Data.DbType.Guid;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    Fetch(cmd);

                }
            }

            // The Id is only known once Fetch has loaded the row, so the permission check has to
            // wait until here; if no row came back the Id keeps its default value.
            ValidateHelper.AuthorizeDocumentUsers(Id);
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Only the first row of the result is read; when the procedure returns no rows, the object
        /// keeps whatever values it already had.
        /// </summary>
        private void Fetch(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                if (dr.Read())
                {
                    Fetch(dr);
                }
            }
        }

        /// <summary>
        /// Shared by every fetch path, including the child GetDocument(SafeDataReader) factory. Id,
        /// Title, CreatedDate and Status are read without guards, so a missing column or null in
        /// these propagates as an exception to the caller.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty<Guid>(IdProperty, dr.GetGuid("Id"));
            LoadProperty<string>(TitleProperty, dr.GetString("Title"));
            LoadProperty<DateTime>(CreatedDateProperty, dr.GetDateTime("CreatedDate"));
            // CreatedBy, PublishBy and Version may be NULL in the database, and map to null
            // strings here; insert and update turn null back into DBNull.
            LoadProperty<string>(CreatedByProperty, (!dr.IsDBNull("CreatedBy") ? dr.GetString("CreatedBy") : null));
            LoadProperty<DateTime?>(PublishDateProperty, (DateTime?)dr.GetValue("PublishDate"));
            LoadProperty<string>(PublishByProperty, (!dr.IsDBNull("PublishBy") ? dr.GetString("PublishBy") : null));
            LoadProperty<string>(VersionProperty, (!dr.IsDBNull("Version") ? dr.GetString("Version") : null));
            LoadProperty<Int16>(StatusProperty, dr.GetInt16("Status"));
            // The columns read inside these try blocks are optional: if reading one throws, for
            // instance because the procedure's result set has no such column, the exception is
            // swallowed and the property keeps its current value, so different procedures can
            // share this method.
            try
            {
                // Both reads sit in one try, so if QuestionsCount cannot be read, AuthorsName is
                // skipped as well.
                LoadProperty<int>(QuestionsCountProperty, (!dr.IsDBNull("QuestionsCount") ? dr.GetInt32("QuestionsCount") : 0));
                LoadProperty<string>(AuthorsNameProperty, (!dr.IsDBNull("AuthorsName") ? dr.GetString("AuthorsName") : null));
            }
            catch (Exception)
            {
            }
            try
            {
                OcilId = dr.GetGuid("OcilId");
            }
            catch (Exception)
            {
            }
            try
            {
                LoadProperty<Int16>(IsPredefinedProperty, dr.GetInt16("IsPredefined"));
            }
            catch (Exception)
            {
            }
            try
            {
                LoadProperty<int>(ActiveAssessmentCountProperty, (!dr.IsDBNull("ActiveAssessmentCount") ? dr.GetInt32("ActiveAssessmentCount") : 0));
            }
            catch (Exception)
            {
            }

			DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Called by CSLA when an object marked for deletion is saved; it reuses the by-id delete
        /// with this object's Id.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            DataPortal_Delete(Id);
        }

        protected void DataPortal_Delete(Guid id)
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteDocument", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", id).DbType = System.Data.DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #region Child List

        /// <summary>
        /// Backing reference for the lazily loaded details list; it stays null until the
        /// DocumentDetailsList getter first runs, and SaveProperties uses that null to skip saving
        /// details that were never touched.
        /// </summary>
        private DocumentDetailsList _documentDetailsList;

        /// <summary>
        /// Details (description and notice) of the document.
        /// </summary>
        public DocumentDetailsList DocumentDetailsList
        {
            get
            {
                // FieldExists becomes true once LoadProperty runs below, so the list is built or
                // fetched at most once per object unless the private setter replaces it.
                if (!FieldManager.FieldExists(DocumentDetailsListProperty))
                {
                    // A new document has no stored details yet, so an empty list is created
                    // instead of querying by an Id that is not in the database.
                    if (this.IsNew)
                    {
                        _documentDetailsList = DocumentDetailsList.NewDocumentDetailsList();
                    }
                    else
                    {
                        _documentDetailsList = DocumentDetailsList.GetDocumentDetailsList(this.Id);
                        Logger.Instance.Write(LogMessageLevels.Info, " Document Details count = {0} for title {1}", _documentDetailsList.Count, this.Title);
                    }

                    LoadProperty<DocumentDetailsList>(DocumentDetailsListProperty, _documentDetailsList);
                }

                return _documentDetailsList;
            }
            private set
            {
                _documentDetailsList = value;
                LoadProperty<DocumentDetailsList>(DocumentDetailsListProperty, _documentDetailsList);
            }
        }
        #endregion

        #region Custom Business Property
        /// <summary>
        /// Cached references to the first matching detail items; once set, the Description and
        /// Notice getters return them without rescanning the list.
        /// </summary>
        private DocumentDetails _docDesc = null;
        private DocumentDetails _docNotice = null;

        
        /// <summary>
        /// Gets and sets the Describtion property
        /// </summary>
        public string Description
        {
            // The first read scans the details list, which triggers its lazy load; when no
            // description exists it returns an empty string and leaves _docDesc null, so the next
            // read scans again.
            get
            {
                if (_docDesc != null)
                    return _docDesc.Detail;
                GetFirstDesciption();
                return _docDesc == null ? string.Empty : _docDesc.Detail;
            }
            // Writing always rescans, then adds a new "description" detail when none exists, so
            // assigning to a document without one creates the child item that SaveProperties will
            // later persist.
            set
            {
                AddNewDescriptionIfNull();
                _docDesc.Detail = value;
            }
        }

        /// <summary>
        /// Gets and sets the Notice property
        /// </summary>
        public string Notice
        {
            get
            {
                if (_docNotice != null)
                    return _docNotice.Detail;
                GetFirstNotice();
                return _docNotice == null ? string.Empty : _docNotice.Detail;

            }
            set
            {
                AddNewNoticeIfNull();
                _docNotice.Detail = value;
            }
        }

        public int ActiveAssessmentCount
        {
            get { return GetProperty<int>(ActiveAssessmentCountProperty); }
            set { SetProperty<int>(ActiveAssessmentCountProperty, value); }
        }

        public int QuestionsCount
        {
            get { return GetProperty<int>(QuestionsCountProperty); }
            set { SetProperty<int>(QuestionsCountProperty, value); }
        }

        public string AuthorsName
        {
            get { return GetProperty<string>(AuthorsNameProperty); }
            set { SetProperty<string>(AuthorsNameProperty, value); }
        }
        


        /// <summary>
        /// Gets and Sets the first description from all details.
        /// </summary>
        private void GetFirstDesciption()
        {
            // Matching is by exact, case-sensitive comparison, so a detail of type "Description"
            // is not found; when several descriptions exist only the first one in list order is
            // used.
            foreach (DocumentDetails item in this.DocumentDetailsList)
            {
                if (string.Equals(item.Type, "description"))
                {
                    _docDesc = item;
                    break;
                }
            }

            // When nothing matches, _docDesc is left as it was, which is null on the getter path
            // because the getter only calls this when the cache is empty.
            if (_docDesc == null)
            {
                Logger.Instance.Warning("Description does not exists for the document title = '{0}", this.Title);
            }
        }

        /// <summary>
        /// Gets and Sets the first notice from all details.
        /// </summary>
        private void GetFirstNotice()
        {
            // Same rule as for descriptions: the first detail whose type is exactly "notice" wins.
            foreach (DocumentDetails item in this.DocumentDetailsList)
            {
                if (string.Equals(item.Type, "notice"))
                {
                    _docNotice = item;
                    break;
                }
            }

            if (_docNotice == null)
            {
                Logger.Instance.Warning("Notice does not exists for the document title = '{0}", this.Title);
            }
        }

        /// <summary>
        /// This method create new DocumentDetais for description/notice if it is null.
        /// </summary>
        private void AddNewDescriptionIfNull()
        {
            // Rescans first so an existing description is reused rather than duplicated.
            this.GetFirstDesciption();
            if (_docDesc == null)
            {
                // AddNew puts the item into the lazily loaded list, and the item is tied to this
                // document by copying the document Id into it.
                _docDesc = DocumentDetailsList.AddNew();
                _docDesc.Id = this.Id;
                _docDesc.Type = "description";
            }
        }

        private void AddNewNoticeIfNull()
        {
            this.GetFirstNotice();
            if (_docNotice == null)
            {
                _docNotice = DocumentDetailsList.AddNew();
                _docNotice.Id = this.Id;
                _docNotice.Type = "notice";
            }
        }
        #endregion


        #region Save Document


        /// <summary>
        /// Saves the Document Properties
        /// </summary>
        private void SaveProperties()
        {
            // Details are saved only when the list was loaded during this object's life; CSLA Save
            // returns a new instance, so the reference is replaced to keep the saved copy.
            if (_documentDetailsList != null)
            {
                _documentDetailsList = _documentDetailsList.Save();
            }
        }

        #endregion


        #region Copy Document

        /// <summary>
        /// Copies document object 
        /// </summary>
        internal Document Copy(string title)
        {
            // The copy comes from NewDocument, so it gets a fresh Id, while the lines below
            // overwrite its creation data and status with the source's values; IsPredefined keeps
            // the new-document default.
            Document doc = NewDocument();
            // A null or empty title argument keeps the source title, so passing "" yields a copy
            // with the same title.
            if (string.IsNullOrEmpty(title))
                doc.Title = this.Title;
            else
                doc.Title = title;
            doc.CreatedBy = this.CreatedBy;
            doc.CreatedDate = this.CreatedDate;
            doc.PublishBy = this.PublishBy;
            doc.PublishDate = this.PublishDate;
            doc.Version = this.Version;
            doc.Status = this.Status;
            DocumentDetails copiedDocDetail ;
            // Each source detail becomes a new child item pointing at the copy's Id; reading
            // this.DocumentDetailsList may fetch the source's details from the database. Nothing
            // is saved here, so the caller must save the returned copy.
            foreach (DocumentDetails detail in this.DocumentDetailsList)
            {
                copiedDocDetail = doc.DocumentDetailsList.AddNew();
                copiedDocDetail.Id = doc.Id; // Document Id
                copiedDocDetail.Detail = detail.Detail;
                copiedDocDetail.Type = detail.Type;
            }
            return doc;
        }

        #endregion


        #region DataPortal Methods

        /// <summary>
        /// The role check runs before opening a connection, so an unauthorized caller causes no
        /// database work; the child details are written only after the document row exists.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddDocument", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty<Guid>(IdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@Title", ReadProperty<string>(TitleProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty<DateTime>(CreatedDateProperty)).DbType = System.Data.DbType.DateTime;
                    // Null strings and a null PublishDate are passed as DBNull because
                    // AddWithValue with a null value would not send a NULL to the procedure.
                    cmd.Parameters.AddWithValue("@CreatedBy", (ReadProperty<string>(CreatedByProperty) != null ? ReadProperty<string>(CreatedByProperty) : (object)DBNull.Value)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@PublishDate", (ReadProperty<DateTime?>(PublishDateProperty) == null ? (object)DBNull.Value : ReadProperty<DateTime?>(PublishDateProperty)))
                        .DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@PublishBy", (ReadProperty<string>(PublishByProperty) != null ? ReadProperty<string>(PublishByProperty) : (object)DBNull.Value)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@Version", (ReadProperty<string>(VersionProperty) != null ? ReadProperty<string>(VersionProperty) : (object)DBNull.Value)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@Status", ReadProperty<Int16>(StatusProperty)).DbType = System.Data.DbType.Int16;
                    // IsPredefined is set only on insert; DataPortal_Update sends no such
                    // parameter.
                    cmd.Parameters.AddWithValue("@IsPredefined", ReadProperty<Int16>(IsPredefinedProperty)).DbType = System.Data.DbType.Int16;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }

            // Runs after the document insert, so the details rows are written once their parent
            // document row exists.
            SaveProperties();
        }

        /// <summary>
        /// Mirrors DataPortal_Insert with the update procedure, the same parameter mapping, and the
        /// details saved after the document row.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateDocument", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty<Guid>(IdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@Title", ReadProperty<string>(TitleProperty)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty<DateTime>(CreatedDateProperty)).DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@CreatedBy", (ReadProperty<string>(CreatedByProperty) != null ? ReadProperty<string>(CreatedByProperty) : (object)DBNull.Value)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@PublishDate", (ReadProperty<DateTime?>(PublishDateProperty) == null ? (object)DBNull.Value : ReadProperty<DateTime?>(PublishDateProperty)))
                        .DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@PublishBy", (ReadProperty<string>(PublishByProperty) != null ? ReadProperty<string>(PublishByProperty) : (object)DBNull.Value)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@Version", (ReadProperty<string>(VersionProperty) != null ? ReadProperty<string>(VersionProperty) : (object)DBNull.Value)).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@Status", ReadProperty<Int16>(StatusProperty)).DbType = System.Data.DbType.Int16;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }

            SaveProperties();
        }

        #endregion

        #region Import
        /// <summary>
        /// Imports the Offline document
        /// </summary>
        public void Import(ImportParameter importData, string CreatedBy = null)
        {
            // An import without a "document" element does nothing at all: no properties change and
            // nothing is saved.
            XElement xmlDocActual = importData.XMLDocumentHelper.GetElement("document");

            if (null == xmlDocActual)
            {
                return;
            }

            // A given CreatedBy replaces the current value; null or empty leaves it unchanged, and
            // the missing title element likewise keeps the current Title.
            if (!String.IsNullOrEmpty(CreatedBy))
            {
                this.CreatedBy = CreatedBy;
            }

            XElement xmlDocTitle = importData.XMLDocumentHelper.GetElement(xmlDocActual , "title");

            if (null != xmlDocTitle)
            {
                this.Title = xmlDocTitle.Value;
            }
            // A separate new list is built here rather than using DocumentDetailsList, so the
            // imported details are not appended to any details already loaded for this document.
            DocumentDetailsList detailsList = DocumentDetailsList.NewDocumentDetailsList();
            IEnumerable<XElement> descriptionElements = importData.XMLDocumentHelper.GetElements(xmlDocActual, "description");
            DocumentDetails newDetail;

            foreach (var item in descriptionElements)
            {
                newDetail = detailsList.AddNew();
                newDetail.Id = this.Id;
                newDetail.Detail = item.Value;
                // The detail type is taken from the element's local name, which is "description"
                // or "notice" here, matching the strings the Description and Notice lookups
                // compare against.
                newDetail.Type = item.Name.LocalName;

            }

            IEnumerable<XElement> noticeElements = importData.XMLDocumentHelper.GetElements(xmlDocActual , "notice");
            foreach (var item in noticeElements)
            {
                newDetail = detailsList.AddNew();
                newDetail.Id = this.Id;
                newDetail.Detail = item.Value;
                newDetail.Type = item.Name.LocalName;
            }
            // The document is saved before the details list so the details are written after their
            // document row; the value returned by Save is not kept.
            this.Save();
            detailsList.Save();

        }
        #endregion

        #region Get Document Based on Title
        public static Document GetDocument(string Title)
        {
            // A string criteria is routed to DataPortal_Fetch(string), which loads the document
            // matching this title.
            return DataPortal.Fetch<Document>(Title);
        }

        #endregion

        #region Get Max Version
        public static Document GetMaxDocumentVersionForTitle(DocumentTitleCriteria docTitleCriteria)
        {
            // Routed to DataPortal_Fetch(DocumentTitleCriteria), which loads the row returned by
            // the max-version procedure for the given title.
            return DataPortal.Fetch<Document>(docTitleCriteria);
        }

        #endregion

        #region Set Last Access Date Details
        /// <summary>
        /// Uses a fetch call only to run an update; the document returned by the data portal is
        /// discarded and its properties are never loaded.
        /// </summary>
        public static void SetLastAccessDateOfDocument(DocumentCriteria Criteria)
        {
            DataPortal.Fetch<Document>(Criteria);
        }
        protected void DataPortal_Fetch(DocumentCriteria Criteria)
        {
            // Authorization uses the document id from the criteria, since no row is read here.
            ValidateHelper.AuthorizeDocumentUsers(Criteria.DocumentGuid);
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.SetLastAccessDateOfDocument", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@DocumentId", Criteria.DocumentGuid).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@LastAccessDate", Criteria.LastAccessDate).DbType = System.Data.DbType.DateTime;
                    cmd.ExecuteNonQuery();

                }
            }
        }

        #endregion

        #region Document Criteria
        [Serializable]
        public class DocumentCriteria
        {
            public Guid DocumentGuid { get; set; }
            public DateTime LastAccessDate { get; set; }
        }
        #endregion

        #region Fetch Document
        /// <summary>
        /// Follows the same read-then-authorize order as the ocil fetch, because the Id is only
        /// known after the row is loaded.
        /// </summary>
        protected void DataPortal_Fetch(string Title)
        {
            using (SqlConnectionManager ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetDocumentForTitle", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Title", Title).DbType = System.Data.DbType.String;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, Title);

                    Fetch(cmd);

                }
            }

            ValidateHelper.AuthorizeDocumentUsers(Id);
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Only the criteria's DocumentTitle is sent to the procedure; the Id for the permission
        /// check comes from the loaded row.
        /// </summary>
        protected void DataPortal_Fetch(DocumentTitleCriteria docTitleCriteria)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetMaxDocumentVersionForTitle", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Title", docTitleCriteria.DocumentTitle).DbType = System.Data.DbType.String;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, Title);

                    Fetch(cmd);

                }
            }

            ValidateHelper.AuthorizeDocumentUsers(Id);
            BusinessRules.CheckRules();
        }



        /// <summary>
        /// Builds a document from a reader that the caller has already positioned on a row, without
        /// running any command or permission check.
        /// </summary>
        internal static Document GetDocument(SafeDataReader dr)
        {
            Document doc = new Document();
            // Marking it as a child means it is saved through its parent rather than on its own.
            doc.MarkAsChild();
            doc.Fetch(dr);
            // MarkOld clears the new and dirty flags, so a later save updates the row instead of
            // inserting it.
            doc.MarkOld();
            doc.BusinessRules.CheckRules();
            return doc;
        }

        [Serializable]
        public class DocumentTitleCriteria
        {
            public string DocumentTitle { get; set; }
            public DocumentTitleCriteria(string docTitle)
            {
                this.DocumentTitle = docTitle;
            }
        }

        #endregion


        #region User ACL

        /// <summary>
        /// Check whether user(s) identified using his security identifier (SID) belongs to document or not.
        /// Returns true if document user is present.
        /// </summary>
        /// <param name="documentID">Document ID</param>
        /// <param name="userSID">User Security Identifier</param>
        public static bool ValidateDocumentUser(Guid documentID, string userSID)
        {
            try
            {
                bool retValue = false;
                // The false argument tells CSLA that the string is a connection string rather than
                // a configuration name; GetManager shares an open connection for the same key
                // within the current context.
                using (var ctx = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
                {
                    using (var cmd = SQLHelper.GetCommand("RAM.ValidateDocumentUser", ctx.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@documentID", documentID));
                        cmd.Parameters.Add(new SqlParameter("@userSID", userSID));
                        var returnParameter = new SqlParameter("@Return_Value", DbType.Int32);
                        returnParameter.Direction = ParameterDirection.ReturnValue;
                        cmd.Parameters.Add(returnParameter);
                        cmd.ExecuteNonQuery();

                        // Return value represents, whether the user exists or not.
                        // "0" indidcates user does not exit.
                        // "1" indicates user exists.
                        int value = int.Parse(cmd.Parameters["@Return_Value"].Value.ToString());

                        // Any non-zero return value counts as a member, so 2 or -1 would also give
                        // true.
                        retValue = value == 0 ? false : true;
                    }
                }
                return retValue;
            }
            catch (Exception aEx)
            {
                Logger.Instance.Error(aEx, "Error while validating document users.");
                throw;
            }
        }

        #endregion

        #region Document Name Search Criteria
        /// <summary>
        /// Immutable search criteria: both values are set once in the constructor and exposed
        /// read-only.
        /// </summary>
        [Serializable]
        public class DocumentNameCriteria
        {
            private string documentName;
            private SearhOperand searchOperand;

            public string DocumentName
            {
                get { return documentName; }
            }

            public SearhOperand SearchOperand
            {
                get { return searchOperand; }
            }

            public DocumentNameCriteria(string documentName, SearhOperand searchOperand)
            {
                this.documentName = documentName;
                this.searchOperand = searchOperand;
            }
        }

        #endregion

        #region DocumentForOcilIdCriteria
        /// <summary>
        /// Mutable criteria with a parameterless constructor;
        /// GetDocument(DocumentForOcilIdCriteria) rejects it while OcilId is still Guid.Empty.
        /// </summary>
        [Serializable]
        public class DocumentForOcilIdCriteria
        {
            private Guid _ocilId;

            public Guid OcilId
            {
                get { return _ocilId; }
                set { _ocilId = value; }
            }

            public DocumentForOcilIdCriteria()
            {
            }
        }
        #endregion

        #region Enums
        public enum DocumentColumns
        {
            ID = 1,
            Title = 2,
            CreatedDate = 3
        }

        public enum DocumentStatus
        {
            Draft = 0,
            Published = 1
        }

        public enum SearhOperand
        {
            Contains = 0,
            ExtactMatch = 1
        }
        #endregion
    }
}
