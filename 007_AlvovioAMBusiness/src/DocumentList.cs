/*
 * Loads and saves collections of Document objects and picks a stored procedure by the kind of
 * criteria given to the data portal. Static factories build a SearchCriteria or a
 * DocumentPageCriteria, and the data portal routes each one to its DataPortal_Fetch overload. That
 * overload checks the admin-or-power-user rule, prepares a command and hands it to LoadCollection,
 * where Fetch turns every reader row into a Document. Saving the list goes through
 * DataPortal_Update, which cascades to the children.
 */
using System;
using System.Linq;
using System.Security.Principal;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;
using Alvovio.AM.Util;
namespace Alvovio.AM.Business
{
    [Serializable()]
    public class DocumentList : BusinessListBase<DocumentList, Document>
    {
        /// <summary>
        /// Bundles paging and sorting for the paged fetch; the values are set once, through the
        /// constructor.
        /// </summary>
        public class DocumentPageCriteria
        {
            public PageCriteria PageCriteria { get; private set; }
            public Document.DocumentColumns SortColumn { get; private set; }
            public SortOrder SortOrder { get; private set; }
            public DocumentPageCriteria(PageCriteria pageCriteria, Document.DocumentColumns sortColumn, SortOrder sortOrder)
            {
                PageCriteria = pageCriteria;
                SortColumn = sortColumn;
                SortOrder = sortOrder;
            }
        }


        #region Public

        /// <summary>
        /// Removes only the first item whose Id matches, and the break stops enumeration of the
        /// collection just modified. An unknown id changes nothing.
        /// </summary>
        public void Remove(Guid id)
        {
            foreach (Document item in this)
            {
                if (item.Id == id)
                {
                    Remove(item);
                    break;
                }
            }
        }

        /// <summary>
        /// A linear scan over the current items; items already removed are checked by
        /// ContainsDeleted instead.
        /// </summary>
        public bool Contains(Guid id)
        {
            foreach (Document item in this)
            {
                if (item.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsDeleted(Guid id)
        {
            foreach (Document item in DeletedList)
            {
                if (item.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Constructor
        private DocumentList()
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



        private void LoadCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                Fetch(dr);
        }

        /// <summary>
        /// Notifications stay off while rows are added and are restored in finally, even if a row
        /// fails to load.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            bool oldValue = RaiseListChangedEvents;
            try
            {
                RaiseListChangedEvents = false;
                while (dr.Read())
                {
                    Add(Document.GetDocument(dr));
                }

            }
            finally
            {
                RaiseListChangedEvents = oldValue;
            }
        }

        /// <summary>
        /// Authorization comes first. The base list's Child_Update then saves removed and changed
        /// documents inside this connection scope.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }


        public static DocumentList GetDocumentList(DocumentPageCriteria documentPageCriteria)
        {
            return DataPortal.Fetch<DocumentList>(documentPageCriteria);
        }


        /// <summary>
        /// The All case binds no parameters, so the empty name and the count of 1 go unused.
        /// </summary>
        public static DocumentList GetAllDocumentList()
        {
            var searchCriteria = new SearchCriteria("", SearhOperation.Contains, SearchCriteriaType.All, 1);
            return DataPortal.Fetch<DocumentList>(searchCriteria);
        }


        public static DocumentList SearchDocument(string DocumentName)
        {
            var searchCriteria = new SearchCriteria(DocumentName, SearhOperation.Contains, SearchCriteriaType.DocumentName, 1);
            return DataPortal.Fetch<DocumentList>(searchCriteria);
        }


        public static DocumentList GetDocumentsForTitle(string DocumentTitle)
        {
            var searchCriteria = new SearchCriteria(DocumentTitle, SearhOperation.Contains, SearchCriteriaType.DocumentTitle, 1);
            return DataPortal.Fetch<DocumentList>(searchCriteria);
        }

        public static DocumentList GetTopNDocumentListOnLastAccess(int DocumentCount)
        {
            var searchCriteria = new SearchCriteria("", SearhOperation.Contains, SearchCriteriaType.LastAccessDate, DocumentCount);
            return DataPortal.Fetch<DocumentList>(searchCriteria);
        }

        protected void DataPortal_Fetch(SearchCriteria searchCriteria)
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // The command starts without text; GetSearchCommand fills in the procedure and its
                // parameters before the reader runs.
                using (var cmd = SQLHelper.GetCommand())
                {
                    cmd.Connection = cm.Connection;
                    GetSearchCommand(cmd, searchCriteria);
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        private void GetSearchCommand(SqlCommand cmd, SearchCriteria searchCriteria)
        {
            switch (searchCriteria.SearchCriteriaType)
            {
                case SearchCriteriaType.DocumentName:
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[RAM].[GetDocumentListForDocumentName]";
                    cmd.Parameters.Add(new SqlParameter("@DocumentName", OcilHelper.ReplaceSqlChars(searchCriteria.Name)));
                    break;

                case SearchCriteriaType.DocumentTitle:
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[RAM].[GetDocumentForTitle]";
                    cmd.Parameters.Add(new SqlParameter("@Title", searchCriteria.Name));
                    break;
                case SearchCriteriaType.LastAccessDate:
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[RAM].[GetTopNDocumentListOnLastAccess]";
                    cmd.Parameters.Add(new SqlParameter("@DocumentCount", searchCriteria.DocumentCount));
                    break;
                case SearchCriteriaType.All:
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[RAM].[GetAllDocuments]";
                    break;
                // Any other criteria type is logged and thrown as an exception before anything is
                // run.
                default:
                    string exceptionMessage = "Invalid seach criteria received for document search";
                    Logger.Instance.Error(exceptionMessage);
                    throw new System.Exception(exceptionMessage);
            }
        }

        protected void DataPortal_Fetch(DocumentPageCriteria documentPageCriteria)
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetDocumentUsingPaging", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@PageNumber", documentPageCriteria.PageCriteria.PageNumber).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@PageSize", documentPageCriteria.PageCriteria.PageSize).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@SortColumn", (int)documentPageCriteria.SortColumn).DbType = DbType.Int32;
                    // The sort direction goes as one character: Descending gives 'D' and every
                    // other SortOrder value gives 'A'. The sort column above is the enum's integer
                    // value.
                    cmd.Parameters.AddWithValue("@SortOrder", documentPageCriteria.SortOrder == SortOrder.Descending? 'D' : 'A').DbType = DbType.String;

                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }           
        }
        #endregion
    }
}
