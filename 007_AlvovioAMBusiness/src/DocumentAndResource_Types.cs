/*
 * Loads, caches and saves the free-text detail rows attached to documents through SQL Server
 * stored procedures in the RAM schema. DocumentDetailsList reads rows through a SafeDataReader and
 * turns each one into a DocumentDetails child marked old. A later save of the list then sends each
 * changed child to its Child_Insert, Child_Update or Child_DeleteSelf. The list also gives typed
 * views of its rows: items whose Type is "description" or "notice" back the Description and Notice
 * properties and the cached DescriptionList and NoticeList. Every write path checks the
 * admin-or-power-user rule before it touches the database.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Csla;
using Csla.Core.FieldManager;
using System.Linq.Expressions;
using Csla.Core;
using Csla.Serialization;
using System.Security.Principal;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;

using Alvovio.AM.Util;
namespace Alvovio.AM.Business
{
    [Serializable()]
    public class DocumentDetails : BusinessBase<DocumentDetails>
    {
        #region Business Methods

        public static readonly PropertyInfo<System.Guid> IdProperty = RegisterProperty<System.Guid>(p => p.Id);
        public System.Guid Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        public static readonly PropertyInfo<string> DetailProperty = RegisterProperty<string>(p => p.Detail);
        public string Detail
        {
            get { return GetProperty(DetailProperty); }
            set { SetProperty(DetailProperty, value); }
        }

        /// <summary>
        /// DocumentDetailsList compares this case-sensitively against "description" and "notice";
        /// rows with any other value are stored but ignored by its typed views.
        /// </summary>
        public static readonly PropertyInfo<string> TypeProperty = RegisterProperty<string>(p => p.Type);
        public string Type
        {
            get { return GetProperty(TypeProperty); }
            set { SetProperty(TypeProperty, value); }
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Builds a child from the reader's current row. Fetch loads values without marking the
        /// object dirty, and MarkOld flags it as existing so a later save updates it rather than
        /// inserting it. Rules are checked last, so the broken-rule state reflects the loaded
        /// values.
        /// </summary>
        internal static DocumentDetails GetDocumentDetails(SafeDataReader dr)
        {
            DocumentDetails documentDetails = new DocumentDetails();
            documentDetails.MarkAsChild();
            documentDetails.Fetch(dr);
            documentDetails.MarkOld();
            documentDetails.BusinessRules.CheckRules();
            return documentDetails;
        }

        private DocumentDetails()
        {
            MarkAsChild();
        }

        #endregion
        #region Data Access

        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            LoadProperty(IdProperty, dr.GetGuid("Id"));
            // SafeDataReader would turn NULL into an empty string, so the IsDBNull test keeps a
            // database NULL as a null string.
            LoadProperty(DetailProperty, dr.IsDBNull("Detail") ? null : dr.GetString("Detail"));
            LoadProperty(TypeProperty, dr.IsDBNull("Type") ? null : dr.GetString("Type"));
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Runs on save for a child added since the load. A null Detail or Type is sent as DBNull,
        /// because a parameter whose value is null would not be sent to the procedure at all.
        /// </summary>
        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddDocumentDetails", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Detail", (object)ReadProperty(DetailProperty) ?? DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Type", (object)ReadProperty(TypeProperty) ?? DBNull.Value).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs on save for a loaded child whose values changed; it sends the same three parameters
        /// as the insert, keyed on Id.
        /// </summary>
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateDocumentDetails", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Detail", (object)ReadProperty(DetailProperty) ?? DBNull.Value).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Type", (object)ReadProperty(TypeProperty) ?? DBNull.Value).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs on save for a loaded child that was removed from the list; only Id is needed to
        /// delete it.
        /// </summary>
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteDocumentDetails", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }

    [Serializable()]
    public class DocumentDetailsList : BusinessListBase<DocumentDetailsList, DocumentDetails>
    {
        #region Public

        /// <summary>
        /// Removes the first item, if there is one, and does nothing on an empty list. The break
        /// leaves the loop at once, because enumerating on after Remove would touch a collection
        /// that was just modified.
        /// </summary>
        public void Remove()
        {
            foreach (DocumentDetails item in this)
            {
                Remove(item);
                break;
            }
        }

        /// <summary>
        /// Returns true as soon as any item exists and false for an empty list.
        /// </summary>
        public bool Contains()
        {
            foreach (var item in this)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when at least one removed item waits in DeletedList to be deleted on the next save.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (var item in DeletedList)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Factory Methods
        public static DocumentDetailsList NewDocumentDetailsList()
        {
            return DataPortal.Create<DocumentDetailsList>();
        }

        public static DocumentDetailsList GetDocumentDetailsList()
        {
            return DataPortal.Fetch<DocumentDetailsList>();
        }
        #endregion

        #region Constructor
        /// <summary>
        /// List-changed notifications are off while the Allow flags are set, and finally restores
        /// the prior setting even if a setter throws.
        /// </summary>
        private DocumentDetailsList()
        {
            bool oldValue = RaiseListChangedEvents;
            try
            {
                RaiseListChangedEvents = false;
                AllowNew = true;
                AllowEdit = true;
                AllowRemove = true;
            }
            finally
            {
                RaiseListChangedEvents = oldValue;
            }
        }
        #endregion

        #region Data Access


        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
            
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetDocumentDetailsList", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        private void LoadCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                Fetch(dr);
        }

        /// <summary>
        /// Each row becomes an old child. Notifications stay off during the bulk add so bound views
        /// see no per-row events.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            bool oldValue = RaiseListChangedEvents;
            try
            {
                RaiseListChangedEvents = false;
                while (dr.Read())
                {
                    Add(DocumentDetails.GetDocumentDetails(dr));
                }

            }
            finally
            {
                RaiseListChangedEvents = oldValue;
            }
        }

        /// <summary>
        /// Authorization comes first. The base list's Child_Update then saves deleted and changed
        /// children through their Child_ methods inside this connection scope.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }

        #endregion

        #region for documentDetails

        /// <summary>
        /// Lazy caches: the two lists hold Detail strings, and the two DocumentDetails fields point
        /// at the first child of the matching type.
        /// </summary>
        List<string> _descriptionList;
        DocumentDetails _docDesc;
        List<string> _noticeList;
        DocumentDetails _docNotice;

        /// <summary>
        /// Built on first read and reused afterwards, so later changes to the items do not change
        /// it. Example: items typed description, notice, description give a two-element list in
        /// item order.
        /// </summary>
        public List<string> DescriptionList
        {
            get
            {
                if (_descriptionList != null)
                    return _descriptionList;
                _descriptionList = new List<string>();
                foreach (DocumentDetails dd in Items)
                {
                    if (string.Equals(dd.Type, "description"))
                        _descriptionList.Add(dd.Detail);
                }
                return _descriptionList;
            }
        }

        /// <summary>
        /// Remembers the first item typed "description". If none exists, reading this property
        /// appends a new child with that type and a null Detail, and that child becomes a pending
        /// insert on the next save.
        /// </summary>
        public string Description
        {
            get
            {
                if (_docDesc != null)
                    return _docDesc.Detail;
                foreach (DocumentDetails dd in Items)
                {
                    if (string.Equals(dd.Type, "description"))
                    {
                        _docDesc = dd;
                        break;
                    }
                }
                AddNewDescriptionIfNull();
                return _docDesc.Detail;
            }
            set
            {
                // Reading the getter first makes sure _docDesc is set, by finding or creating the
                // item, so the assignment below has a target.
                string existingDescription = Description;
                _docDesc.Detail = value;
            }
        }


        public List<string> NoticeList
        {
            get
            {
                if (_noticeList != null)
                    return _noticeList;

                _noticeList = new List<string>();
                foreach (DocumentDetails dd in Items)
                {
                    if (string.Equals(dd.Type, "notice"))
                        _noticeList.Add(dd.Detail);
                }
                return _noticeList;
            }
        }

        /// <summary>
        /// Uses the same find-or-create logic as Description, keyed on the type "notice".
        /// </summary>
        public string Notice
        {
            get
            {
                if (_docNotice != null)
                    return _docNotice.Detail;
                foreach (DocumentDetails dd in Items)
                {
                    if (string.Equals(dd.Type, "notice"))
                    {
                        _docNotice = dd;
                        break;
                    }
                }
                AddNewNoticeIfNull();
                return _docNotice.Detail;
            }
            set
            {
                string existingNotice = Notice;
                _docNotice.Detail = value;
            }
        }

        /// <summary>
        /// AddNew creates a child and appends it to this list; setting Type straight away lets
        /// later lookups find it.
        /// </summary>
        private void AddNewNoticeIfNull()
        {
            if (_docNotice == null)
            {
                _docNotice = AddNew();
                _docNotice.Type = "notice";
            }
        }

        private void AddNewDescriptionIfNull()
        {
            if (_docDesc == null)
            {
                _docDesc = AddNew();
                _docDesc.Type = "description";
            }
        }

        #endregion for documentDetails

        #region for documentEdit

        /// <summary>
        /// Passing a Guid makes the data portal pick the DataPortal_Fetch overload that takes a
        /// Guid.
        /// </summary>
        public static DocumentDetailsList GetDocumentDetailsList(Guid documentId)
        {
            return DataPortal.Fetch<DocumentDetailsList>(documentId);
        }
        /// <summary>
        /// Called by the server-side DataPortal to fetch the details of a document.
        /// </summary>
        protected void DataPortal_Fetch(System.Guid documentId)
        {
            ValidateHelper.AuthorizeDocumentUsers(documentId);
            using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetDocumentDetailsList", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Runs the same procedure as the parameterless fetch, filtered by the document
                    // id bound as @Id.
                    cmd.Parameters.AddWithValue("@Id", documentId).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd, documentId);
                    LoadCollection(cmd);
                }
            }
        }
        #endregion for documentEdit
    }
}
