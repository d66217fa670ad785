using System;
using Csla;
using Csla.Core;
using Csla.Data;
using System.ComponentModel.DataAnnotations;
using Csla.Serialization;
using System.Data.SqlClient;
using System.Security.Principal;
using RAMServices;

namespace Alvovio.AM.Business
{
    /// <summary>
    ///   This class defines the parameters required for the Import OCIL process.
    /// </summary>
    [Serializable()]
    public class ImportParameter
    {
        /// <summary>
        ///    Read-Write property to specify the OCIL XML document.
        /// </summary>
        public OCILXMLDocument XMLDocumentHelper
        {
            // Settings for one OCIL import run: the parsed document, the SQL transaction the
            // import joins, the creating user's SID, and the OCIL id.
            get
            {
                return _xmlDocument;
            }
            set
            {
                _xmlDocument = value;
            }
        }
        private OCILXMLDocument _xmlDocument;

        /// <summary>
        ///    Read-Write property to specify the SQL transaction used while importing the OCIL.
        /// </summary>
        public SqlTransaction TransactionObject
        {
            // The import code does the committing or rolling back of this transaction.
            get
            {
                return _transctionObject;
            }
            set
            {
                _transctionObject = value;
            }
        }
        private SqlTransaction _transctionObject;

        /// <summary>
        ///    If IMPORT EA OCIL process, then no need to set this property.
        ///    In case of UI->webService, please set the SID of the user.
        ///    In case of RAM Agent, please set the UserSID.
        /// </summary>

        public string CreatedBy { get; internal set; }

        /// <summary>
        /// OcilId will either be set to GUID.EMPTY or the value of OCIL_ID in xml
        /// </summary>
        public Guid OcilId { get; internal set; }
        /// <summary>
        /// Public field rather than property; it is null unless the caller assigns it.
        /// </summary>
        public FindOCILId DupOcilIdsNCount;
        public ImportParameter()
        {

        }
    }
    /// <summary>
    /// Criteria object that carries one document id through the data portal; the id is set only by
    /// the constructor and cannot be changed afterwards.
    /// </summary>
    [Serializable()]
    public class DocumentIDCriteria
    {
        private Guid documentID;

        public Guid DocumentID
        {
            get { return documentID; }
        }

        public DocumentIDCriteria(Guid documentID)
            : base()
        {
            this.documentID = documentID;
        }

    }
}
