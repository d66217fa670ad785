/*
 * Keeps one OCIL business object, built on CSLA's BusinessBase, that ties together a generator
 * row, a document row, its questionnaires, the OCIL-to-questionnaire link rows and the weight
 * lookup and severity lists. Most of these are loaded lazily by property getters, and the data
 * portal hooks write them in a fixed order: generator and document, then the OCIL row, then
 * questionnaires, links and weight lists. The XMLQ import walks a group/question/answer tree and
 * builds questionnaires and questions in memory before a single Save. The OCIL XML import saves
 * generator, document and OCIL first, then passes the parsed file to each list's Import, and
 * finally reloads the stored object to add conditions for choices that have none.
 * ExportOCILQuestionnaire reads the stored records for one title and version and writes them as
 * OCIL 2.0 XML into a StringBuilder, while Copy and RemoveSelfAndChildren duplicate or delete an
 * OCIL together with its dependent records.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using Csla;
using Csla.Validation;
using Csla.Data;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using Alvovio.AM.Business.Utils.Unicode;
using System.IO;
using Alvovio.AM.Util;


namespace Alvovio.AM.Business
{
    /// <summary>
    /// OCIL object.
    /// </summary>
    /// <remarks>
    /// </remarks>
    [Serializable()]
    public class OCIL : BusinessBase<OCIL>
    {
        #region Business Methods

        /// <summary>
        /// Gets the Id for OCIL.
        /// </summary>
        public static readonly PropertyInfo<Guid> IdProperty = RegisterProperty<Guid>(p => p.Id, "Id");
        /// <summary>
        /// Primary key of the OCIL row. DataPortal_Create assigns a new Guid and every fetch path
        /// loads it from the Id column. Weight systems, questionnaires and link rows copy this
        /// value into their own OcilId when they are created, so changing Id afterwards does not
        /// update them.
        /// </summary>
        public Guid Id
        {
            // Guid is a value type, so callers get a copy; SetProperty in the setter marks the
            // object dirty and runs rules, unlike LoadProperty used by the fetch and create code.
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        /// <summary>
        /// Key of the generator record. The Generator getter sets it when it makes a new generator,
        /// and the private Generator setter sets it when Copy assigns one, so DataPortal_Insert
        /// writes the id of the generator saved just before the OCIL row.
        /// </summary>
        public static readonly PropertyInfo<Guid> GeneratorIdProperty = RegisterProperty<Guid>(p => p.GeneratorId, "Generator Id");
        public Guid GeneratorId
        {
            get { return GetProperty(GeneratorIdProperty); }
            set { SetProperty(GeneratorIdProperty, value); }
        }

        /// <summary>
        /// Key of the document record. Besides the insert and update parameters, it drives the user
        /// authorization check in DataPortal_Fetch(Guid) and the reload done by
        /// AddDataForDanglingChoices after an OCIL XML import.
        /// </summary>
        public static readonly PropertyInfo<Guid> DocumentIdProperty = RegisterProperty<Guid>(p => p.DocumentId, "Document Id");
        public Guid DocumentId
        {
            get { return GetProperty(DocumentIdProperty); }
            set { SetProperty(DocumentIdProperty, value); }
        }

        /// <summary>
        /// Backing field set on the first read of WeightColorList; SaveQuestionnaire saves it only
        /// when it is non-null, so a color list that was never read is never saved by this object.
        /// </summary>
        private WeightColorList _weightColorList = null;
        /// <summary>
        /// Gets the WeightColorList Object for OCIL.
        /// </summary>
        public static readonly PropertyInfo<WeightColorList> WeightColorListProperty = RegisterProperty<WeightColorList>(p => p.WeightColorList, "WeightColorList Object");

        /// <summary>
        /// Backing field set on the first read of WeightNameList and saved by SaveQuestionnaire
        /// only when it has been loaded.
        /// </summary>
        private WeightNameList _weightNameList = null;
        /// <summary>
        /// Gets the WeightNameList Object for OCIL.
        /// </summary>
        public static readonly PropertyInfo<WeightNameList> WeightNameListProperty = RegisterProperty<WeightNameList>(p => p.WeightNameList, "WeightNameList Object");

        /// <summary>
        /// Holds this OCIL's weight rows. On a new object it starts empty and DataPortal_Create
        /// fills it with six default severity rows; on an existing one the getter fetches the
        /// stored rows.
        /// </summary>
        private WeightSystemList _weightSystemList = null;
        /// <summary>
        /// Gets the WeightSystemList Object for OCIL.
        /// </summary>
        public static readonly PropertyInfo<WeightSystemList> WeightSystemListProperty = RegisterProperty<WeightSystemList>(p => p.WeightSystemList, "WeightSystemList Object");

        /// <summary>
        /// Gets the Generator Object for OCIL.
        /// </summary>
        public static readonly PropertyInfo<Generator> GeneratorProperty = RegisterProperty<Generator>(p => p.Generator, "Generator Object");
        /// <summary>
        /// Set by the Generator getter or private setter. SaveProperties saves it only when
        /// non-null and replaces it with the instance Save returns.
        /// </summary>
        private Generator _generator = null;

        /// <summary>
        /// Gets the Document Object for OCIL.
        /// </summary>
        public static readonly PropertyInfo<Document> DocumentProperty = RegisterProperty<Document>(p => p.Document, "Document Object");
        /// <summary>
        /// Set by the Document getter or private setter; SaveProperties saves it only when non-null
        /// and stores the returned instance.
        /// </summary>
        private Document _document = null;

        /// <summary>
        /// Gets the QuestionnaireList Object for OCIL.  This is a Read-only property
        /// </summary>
        public static readonly PropertyInfo<QuestionnaireList> QuestionnaireListProperty = RegisterProperty<QuestionnaireList>(c => c.QuestionnaireList);
        /// <summary>
        /// First-level questionnaires, set only through the QuestionnaireList getter.
        /// GetQuestionnaire and RemoveSelfAndChildren read this field directly, so they see null
        /// until that getter has run at least once.
        /// </summary>
        private QuestionnaireList _questionnaireList = null;

        /// <summary>
        /// Gets the OCILToQuest Obj for OCIL.  This is a Read-only property
        /// </summary>
        public static readonly PropertyInfo<OCILToQuestionnaireMap> OCILToQuestionnaireMapProperty = RegisterProperty<OCILToQuestionnaireMap>(c => c.OCILToQuestionnaireMap);
        /// <summary>
        /// Link rows between this OCIL and its questionnaires. AddQuestonnaireRef creates the map
        /// on first use and SaveQuestionnaire saves it when it is non-null.
        /// </summary>
        private OCILToQuestionnaireMap _ocilToQuestionnaireMap = null;

        #endregion

        #region Initializing and Fetching OCIL Methods

        /// <summary>
        /// Creates a new object.
        /// </summary>
        /// <returns>A reference to the created <see cref="OCIL"/> .</returns>
        public static OCIL NewOCIL()
        {
            // DataPortal.Create runs DataPortal_Create below, which gives the object a fresh Id
            // and seeds the six default severity weights before the caller sees it.
            return DataPortal.Create<OCIL>();
         }

        /// <summary>
        /// Public method for fetching existing OCIL.
        /// </summary>
        /// <param name="id">The Id value of the object to be fetched.</param>
        /// <returns>A reference to the fetched <see cref="OCIL"/> object.</returns>
        public static OCIL GetOCIL(Guid id)
        {
            // Dispatched by argument type to DataPortal_Fetch(Guid), the only fetch that also
            // checks document-user authorization after loading.
            return DataPortal.Fetch<OCIL>(id);
        }

        /// <summary>
        /// Public method for fetching existing OCIL.
        /// </summary>
        /// <param name="docName">The doc name.</param>
        /// <returns> reference to the fetched <see cref="OCIL"/> object.</returns>
        public static OCIL GetOcilIdByDocumentName(string docName)
        {
            // Returns a whole OCIL, not just its id, through DataPortal_Fetch(string) and stored
            // procedure RAM.GetOCILByDocumentName. When no row matches, the returned object keeps
            // empty Guids rather than the call failing.
            return DataPortal.Fetch<OCIL>(docName);
        }

        /// <summary>
        /// Public method for fetching existing OCIL object.
        /// </summary>
        /// <param name="documentIDCriteria">DocumentID Criteria.</param>
        /// <returns>A reference to the fetched <see cref="OCIL"/> object.</returns>
        public static OCIL GetOCIL(DocumentIDCriteria documentIDCriteria)
        {
            // A null criteria or an empty DocumentID is rejected before any data portal call; each
            // case logs its message and then throws a plain Exception carrying the same text.
            if (documentIDCriteria == null)
            {
                String strMsg = "Null criteria received to get OCIL";
                Logger.Instance.Error(strMsg);
                throw new Exception(strMsg);
            }

            if (documentIDCriteria.DocumentID == Guid.Empty)
            {
                String strMsg = "Document Id received to get OCIL is empty";
                Logger.Instance.Error(strMsg);
                throw new Exception(strMsg);
            }
            // Dispatched by argument type to DataPortal_Fetch(DocumentIDCriteria), which runs
            // RAM.GetOCILForDocumentID.
            return DataPortal.Fetch<OCIL>(documentIDCriteria);
        }


        /// <summary>
        /// Factory method. Loads an OCIL object from the given SafeDataReader.
        /// </summary>
        /// <param name="dr">A SafeDataReader object pointing to a OCIL object.</param>
        /// <returns> A reference to the fetched <see cref="OCIL"/> object.</returns>
        internal static OCIL GetOCIL(SafeDataReader dr)
        {
            // Child-load path for a parent list that already holds a reader positioned on a row;
            // it calls the private constructor directly instead of going through the data portal.
            OCIL returnObj = new OCIL();
            // MarkAsChild lets a parent collection save this object as part of its own save.
            // MarkOld after loading flags it as existing and clean, so a later save issues an
            // update rather than an insert.
            returnObj.MarkAsChild();
            returnObj.Fetch(dr);
            returnObj.MarkOld();

            // Rules are checked after loading because LoadProperty in Fetch does not run them.
            returnObj.BusinessRules.CheckRules();

            return returnObj;
        }

        #endregion

        #region Delete OCIL Method

        /// <summary>
        /// Deletes an OCIL via the DataAccess Layer.
        /// </summary>
        /// <param name="id">The id that identifies the value to delete</param>
        public static void DeleteOCIL(Guid id)
        {
            // Routed to DataPortal_Delete(Guid), which first requires an admin or power user.
            DataPortal.Delete<OCIL>(id);
        }

        #endregion

        #region private member variables

        /// <summary>
        /// Answers with a nexthop target collected while walking an XMLQ tree. They are resolved
        /// into SetHopRef calls only after the whole tree is built, because the target question may
        /// come later in the file. ImportXMLQQuestionnaire clears the list at the end.
        /// </summary>
        List<QuestionAnsHopRef> questionAnsHopRef = new List<QuestionAnsHopRef>();
        /// <summary>
        /// Maps each question Id created during an XMLQ import to that question's TestActionId. The
        /// hop pass looks targets up here, and the indexer throws KeyNotFoundException for a target
        /// that was never registered.
        /// </summary>
        Dictionary<string, string> questionNTestActionId = new Dictionary<string, string>();

        /// <summary>
        /// Default severity names indexed by weight value; GetWeightNameString reads it.
        /// </summary>
        string[] severityDefaultValues = new string[6] { "Not Set", "Minimal", "Moderate", "Severe", "Very Severe", "Extreme" };
        #endregion

        #region Constructor
        /// <summary>
        /// Private, so instances come only from the factory methods and the data portal; CSLA's
        /// data portal can still construct the object through reflection.
        /// </summary>
        private OCIL() 
        {
            /* require use of factory methods */
        }
        #endregion

        #region DataPortal Hooks

        /// <summary>
        /// Called when retrieving a OCIL object.
        /// </summary>
        /// <param name="id">The Id of the object to fetch.</param>
        protected void DataPortal_Fetch(Guid id)
        {
            // SqlConnectionManager is disposed at the end of the using block. The name fetch uses
            // CSLA's ConnectionManager instead, which gives the same Connection property to the
            // command.
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // Runs stored procedure RAM.GetOCIL with the Id as a Guid parameter; Fetch(cmd)
                // reads at most the first returned row.
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetOCIL", connectionManager.Connection))
                {
                    // can set other things on the command (command text...)
                    cmd.CommandType = CommandType.StoredProcedure; // if command is more than SQL

                    // parameters...
                    cmd.Parameters.AddWithValue("@Id", id).DbType = DbType.Guid;

                    new DataPortalHookArgs(cmd, id);

                    // We can use Fetch(SqlDataReader) here as the other call is used by the 
                    // base class for child objects. This gives more granularity and control over fetching
                    Fetch(cmd);
                }
            }
            // Runs after loading because it needs the DocumentId read from the row. Only this
            // fetch path performs the document-user check; the name and document-id fetches do
            // not.
            ValidateHelper.AuthorizeDocumentUsers(this.DocumentId);
            // LoadProperty does not trigger validation, so rules are re-evaluated once all values
            // are in place.
            base.BusinessRules.CheckRules();
        }

        /// <summary>
        /// ConnectionManager.GetManager with false treats the first argument as a connection string
        /// rather than a configured database name.
        /// </summary>
        protected void DataPortal_Fetch(string docName)
        {
            using (ConnectionManager<SqlConnection> connectionManager = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetOCILByDocumentName", connectionManager.Connection))
                {
                    // can set other things on the command (command text...)
                    cmd.CommandType = CommandType.StoredProcedure; // if command is more than SQL
                    // Unlike the other fetches, no DbType is set, so the parameter type is
                    // inferred from the string value.
                    cmd.Parameters.Add(new SqlParameter("@DocumentName", docName));

                    new DataPortalHookArgs(cmd, docName);

                    Fetch(cmd);
                }
            }
            base.BusinessRules.CheckRules();
        }

        /// <summary>
        /// Called when retrieving a <see cref="OCIL"/> object.
        /// </summary>
        /// <param name="documentIDCriteria">The Criteria having the value of DocumentID.</param>
        protected void DataPortal_Fetch(DocumentIDCriteria documentIDCriteria)
        {
            // Same pattern as the Guid fetch, keyed by the document id instead of the OCIL id, and
            // without the authorization check.
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetOCILForDocumentID", connectionManager.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure; // if command is more than SQL
                    // DocumentIDCriteria is never null and never carries Guid.Empty when it
                    // arrives through GetOCIL(DocumentIDCriteria), which checks both before
                    // calling the data portal.
                    cmd.Parameters.AddWithValue("@DocumentId", documentIDCriteria.DocumentID).DbType = DbType.Guid;

                    new DataPortalHookArgs(cmd, documentIDCriteria.DocumentID);

                    Fetch(cmd);
                }
            }
            base.BusinessRules.CheckRules();
        }

        /// <summary>
        /// Shared by the three fetch hooks. Only the first row is read; if the procedure returns no
        /// rows, the properties stay at their default empty Guids and no exception is raised.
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
        /// Fetches the specified dr.
        /// </summary>
        /// <param name="dr">The dr.</param>
        private void Fetch(SafeDataReader dr)
        {
            // values to properties...
            LoadProperty<Guid>(IdProperty, dr.GetGuid("Id"));
            // SafeDataReader returns Guid.Empty for a database null, so a missing generator or
            // document key loads as empty instead of throwing.
            LoadProperty<Guid>(GeneratorIdProperty, dr.GetGuid("GeneratorId"));
            LoadProperty<Guid>(DocumentIdProperty, dr.GetGuid("DocumentId"));
            new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Deferred-delete path: when an object marked for deletion is saved, CSLA calls this, and
        /// it reuses the immediate-delete logic with the object's current Id.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            DataPortal_Delete(Id);
        }

        /// <summary>
        /// Called when deleting an existing <see cref="OCIL"/> object.
        /// </summary>
        /// <param name="id">The Id of the object to delete.</param>
        protected void DataPortal_Delete(Guid id)
        {
            // The role check comes before any save or delete so a caller without admin or
            // power-user rights changes nothing here.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            // Pending questionnaire, link and weight changes are saved before the OCIL row is
            // removed. The generator and document are saved after it, at the end of this method.
            SaveQuestionnaire();
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteOCIL", connectionManager.Connection))
                {
                    // can set other things on the command (command text...)
                    cmd.CommandType = CommandType.StoredProcedure; // if command is more than SQL

                    // Update Parameters
                    cmd.Parameters.AddWithValue("@Id", id).DbType = DbType.Guid;

                    new DataPortalHookArgs(cmd, id);

                    cmd.ExecuteNonQuery();
                }
            }

            // Generator and document are saved after RAM.DeleteOCIL has run. RemoveSelfAndChildren
            // calls DeleteMe and Delete on them before saving this object, so their changes go out
            // at this point.
            SaveProperties();
        }

        /// <summary>
        /// Checks the forhopping in XMLQ.
        /// </summary>
        /// <param name="importData">The import data.</param>
        private void CheckforHoppingInXMLQ(ImportParameter importData)
        {
            // Rejects an XMLQ file when any answer element anywhere under the root has a non-empty
            // nexthop attribute. The root and a first group must both exist; otherwise the method
            // logs and throws.
            if (importData.XMLDocumentHelper.Root == null)
            {
                Logger.Instance.Error("assessment.module not found for XMLQ questoinnaire file");
                throw new Exception("assessment.module not found for XMLQ questoinnaire file");
            }

            // The group is only checked for presence here; its content is read later by
            // GetQuestionnaireRecursively.
            XElement parentGroupElt = importData.XMLDocumentHelper.GetElement(importData.XMLDocumentHelper.Root, "group");
            if (parentGroupElt == null)
            {
                Logger.Instance.Error("Parent Group not found for XMLQ questoinnaire file");
                throw new Exception("Parent Group not found for XMLQ questoinnaire file");
            }

            bool bHopFnd = false;

            IEnumerable<XElement> answerElements = null;
            answerElements = importData.XMLDocumentHelper.GetDescendants(importData.XMLDocumentHelper.Root, "answer");
            // A null result is logged as an error, but the method returns normally, so the import
            // continues.
            if (answerElements == null)
            {
                Logger.Instance.Error("Answer elements not found in XMLQ questoinnaire file");
                return;
            }

            int testactionCount = (from element in answerElements select element).Count();

            // Stops at the first answer with a non-empty nexthop. A whitespace-only value counts
            // as present because only null or empty strings are excluded.
            foreach (var answer in answerElements)
            {
                XAttribute attrNextHop = answer.Attribute("nexthop");
                if (attrNextHop != null && !string.IsNullOrEmpty(attrNextHop.Value))
                {
                    bHopFnd = true;
                    break;
                }
            }

            if (bHopFnd == true)
            {
                String strMsg = String.Format((@"The XMLQ file contains hopping options. Cannot import the file."));
                Logger.Instance.Error(strMsg);
                throw new Exception(strMsg);
            }
        }

        /// <summary>
        /// Gets the id list from xmlq.
        /// </summary>
        /// <param name="importData">The import data.</param>
        /// <returns></returns>
        private String GetIdListFromXmlq(ImportParameter importData)
        {
            // Builds an XML fragment of every guid attribute found on group, question and answer
            // descendants, wrapped as <IDs><G>g</G><Q>q</Q><A>a</A></IDs>. ImportXMLQQuestionnaire
            // passes the result to FindOCILId.GetDuplicateOcilIdList. A null importData or helper
            // gives an empty string instead.
            StringBuilder sb = new StringBuilder();
            if (importData == null || importData.XMLDocumentHelper == null)
            {
                return sb.ToString();
            }

            IEnumerable<XElement> groupElements = null;
            IEnumerable<XElement> questionElements = null;
            IEnumerable<XElement> answerElements = null;

            groupElements = importData.XMLDocumentHelper.GetDescendants(importData.XMLDocumentHelper.Root, "group");
            questionElements = importData.XMLDocumentHelper.GetDescendants(importData.XMLDocumentHelper.Root, "question");
            answerElements = importData.XMLDocumentHelper.GetDescendants(importData.XMLDocumentHelper.Root, "answer");


            // Groups come first, then questions, then answers; within each kind the order is the
            // order returned by GetDescendants.
            sb.Append("<IDs>");
            sb.Append(GetXmlIdList(groupElements, "G"));
            sb.Append(GetXmlIdList(questionElements, "Q"));
            sb.Append(GetXmlIdList(answerElements, "A"));
            sb.Append("</IDs>");

            return sb.ToString();
        }

        /// <summary>
        /// Gets the XML id list.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="xmlElementName">Name of the XML element.</param>
        /// <returns></returns>
        private String GetXmlIdList(IEnumerable<XElement> elements, String xmlElementName)
        {
            // A null element set yields an empty string, and a blank tag name falls back to ID.
            // Elements without a guid attribute, or with an empty one, are skipped. Guid values
            // are appended as raw text between the tags.
            StringBuilder sb = new StringBuilder();
            if (elements == null)
            {
                return sb.ToString();
            }
            if (string.IsNullOrEmpty(xmlElementName))
            {
                xmlElementName = "ID";
            }
            String startTag = "<" + xmlElementName + ">";
            String endTag = "</" + xmlElementName + ">";

            foreach (var element in elements)
            {
                XAttribute guid = element.Attribute("guid");
                if (guid != null && !string.IsNullOrEmpty(guid.Value))
                {
                    sb.Append(startTag);
                    sb.Append(guid.Value);
                    sb.Append(endTag);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Imports from XMLQ source file.
        /// </summary>
        /// <param name="xmlqStream">The XMLQ questionnaire file to be imported</param>
        public void ImportXMLQQuestionnaire(Stream xmlqStream, string CreatedBy = null, bool PublishByDefault = false, bool IsPredefined = false)
        {
            //Check for utf8 encoding
            CheckUtf8Encoding(xmlqStream);

            // The import runs in this order: UTF-8 check and rewind, XMLQ parse, hop rejection,
            // generator and document from root attributes, title/version check, questionnaire tree
            // build, hop resolution, severity weights, and finally one Save. This object's Save
            // runs only at the end, so an exception in an earlier step leaves the OCIL, generator
            // and document rows unwritten.
            OCILXMLDocument xmlDocument = OCILXMLDocument.NewOcilXMLDocument(xmlqStream);
            // XMLQ files are parsed with loadXMLQ; the OCIL XML import uses Load on the same
            // document type instead.
            xmlDocument.loadXMLQ();

            ImportParameter importData = new ImportParameter();
            importData.XMLDocumentHelper = xmlDocument;
            importData.CreatedBy = CreatedBy;

            // The root element supplies the generator and document attributes read in the next
            // steps.
            XElement assesModuleElt = importData.XMLDocumentHelper.Root;
            if (assesModuleElt == null)
            {
                throw new Exception("assessment.module is not found");
            }

            //Check for Nexthop existence, if exists do not allow import
            CheckforHoppingInXMLQ(importData);

            //Prepare Generator for DB
            GetGeneratorfromXMLQ(assesModuleElt);

            //Prepare OCIL.Document for DB
            GetDocumentfromXMLQ(assesModuleElt);

            //Check whether questionnaire title and version already exists in DB
            bool bdocTitleExists = isDocTitleExistanceInDB(this.Document.Title, this.Document.Version);
            // Title and version come from GetDocumentfromXMLQ, which keeps the file's version only
            // when it is an integer from 1 to 32000 written in at most five characters, and
            // otherwise uses "1". A match is case-insensitive on both values.
            if (bdocTitleExists == true)
            {
                throw new Exception("Another questionnaire with the same title and version already exists. Provide a different name or version for the questionnaire.");
            }

            // Replaces the Environment.UserName that GetDocumentfromXMLQ stored as the creator.
            if (!string.IsNullOrEmpty(CreatedBy))
            {
                this.Document.CreatedBy = CreatedBy;
            }

            // Publishing on import sets Status to 1, records the creator as publisher and stamps
            // the current UTC time; PublishBy is null when no CreatedBy was passed.
            if (PublishByDefault)
            {
                this.Document.Status = 1;
                this.Document.PublishBy = CreatedBy;
                this.Document.PublishDate = DateTime.UtcNow;
            }

            // IsPredefined is stored as the integer 1 on the document; otherwise the document's
            // own default is kept.
            if (IsPredefined)
            {
                this.Document.IsPredefined = 1;
            }

            // The first group under the root becomes the starting point of the walk.
            // GetQuestionnaireRecursively follows its later siblings as well, so each top-level
            // group becomes a first-level questionnaire.
            XElement parentGroupElt = importData.XMLDocumentHelper.GetElement(assesModuleElt, "group");
            if (parentGroupElt == null)
            {
                throw new Exception("Parent Group is not found");
            }

            // Ids already present in the database are collected before the walk. The result is
            // kept on importData, which every GetSequencedOcilIDFromGUID call in the walk
            // receives.
            importData.DupOcilIdsNCount = FindOCILId.GetDuplicateOcilIdList(GetIdListFromXmlq(importData));

            //Prepare Questionnaire, questions, choice and choice group for DB
            GetQuestionnaireRecursively(importData, parentGroupElt);

            // Runs after the whole tree is built so that forward references can be resolved.
            // strHopRef holds the target's sequenced question id, which must be a key in
            // questionNTestActionId, or the indexer throws.
            foreach (QuestionAnsHopRef qnsNansHopRef in questionAnsHopRef)
            {
                qnsNansHopRef.question.SetHopRef(qnsNansHopRef.strQuesAns, questionNTestActionId[qnsNansHopRef.strHopRef]);
            }

            // Both collections are instance fields, so clearing them keeps a later import on the
            // same object from seeing old entries. An exception before this point leaves them
            // filled.
            questionAnsHopRef.Clear();
            questionNTestActionId.Clear();

            //Prepare WeightSystem for DB
            GetWeightSystemfromXMLQ(importData, assesModuleElt);

            // Save runs DataPortal_Insert for a new OCIL, which checks roles and saves generator,
            // document, OCIL row, questionnaires and weights. Any failure is logged in full and
            // replaced by one generic message, without the original as inner exception.
            try
            {
                Save();
            }
            catch (Exception e)
            {
                Logger.Instance.Error("Exception: {0}", e);
                throw new Exception("Import operation failed while saving data in AM database.");
            }

            if (importData.DupOcilIdsNCount.Count > 0)
            {
                // Clears the duplicate id list held on importData once the import has succeeded.
                importData.DupOcilIdsNCount.Clear();
            }
        }

        /// <summary>
        /// Gets the Qnr Info(Name, ID, description, notes) fromXMLQ.
        /// </summary>
        /// <param name="parentGroupElt">The parent group elt.</param>
        /// <param name="qnrId">The QNR id.</param>
        /// <param name="qnrTitle">The QNR title.</param>
        /// <param name="qnrDesc">The QNR desc.</param>
        /// <param name="qnrNotes">The QNR notes.</param>
        /// <param name="qnrNotesCreatedBy">The QNR notes created by.</param>
        /// <param name="qnrNotesModifiedBy">The QNR notes modified by.</param>
        private void GetQnrInfofromXMLQ(XElement parentGroupElt, ref String qnrId, ref String qnrTitle, ref String qnrDesc, ref String qnrNotes, ref String qnrNotesCreatedBy, ref String qnrNotesModifiedBy)
        {

            // Copies a group's attributes into the ref parameters. A missing guid gets a new
            // random Guid string, and optional attributes that are absent leave the caller's
            // values as they were.
            XAttribute attr = null;
            attr = parentGroupElt.Attribute("guid");
            if (attr != null)
            {
                qnrId = attr.Value;
            }
            else
            {
                qnrId = Guid.NewGuid().ToString();
            }

            attr = parentGroupElt.Attribute("prefix");
            if (attr != null)
            {
                // The title is the HTML-decoded prefix plus one space, followed by the decoded
                // text; prefix "1." and text "Access" give "1. Access". With only a prefix, the
                // title keeps its trailing space.
                qnrTitle = System.Net.WebUtility.HtmlDecode(attr.Value) + " ";
            }

            attr = parentGroupElt.Attribute("text");
            if (attr != null)
            {
                qnrTitle += System.Net.WebUtility.HtmlDecode(attr.Value);
            }
            // Throws only when neither prefix nor a non-empty text was found, because a prefix
            // alone already leaves at least one space in the title.
            if (string.IsNullOrEmpty(qnrTitle))
            {
                String strMsg = String.Format((@"Title is not found for questionnaire identifier {0}"), qnrId);
                Logger.Instance.Error(strMsg);
                throw new Exception(strMsg);
            }

            // Description, notes and author attributes are copied as they are, without the HTML
            // decoding applied to the title.
            attr = parentGroupElt.Attribute("description");
            if (attr != null)
            {
                qnrDesc = attr.Value;
            }

            attr = parentGroupElt.Attribute("groupnotes");
            if (attr != null)
            {
                qnrNotes = attr.Value;
            }

            attr = parentGroupElt.Attribute("createdby");
            if (attr != null)
            {
                qnrNotesCreatedBy = attr.Value;
            }

            attr = parentGroupElt.Attribute("modifiedby");
            if (attr != null)
            {
                qnrNotesModifiedBy = attr.Value;
            }
        }

        /// <summary>
        /// Gets the nested XMLQ elements(questionaire, question and choice group recursively) from file.
        /// </summary>
        /// <param name="importData">The import data.</param>
        /// <param name="currElt">The curr elt.</param>
        /// <param name="currQnr">The curr QNR.</param>
        private void GetQuestionnaireRecursively(ImportParameter importData, XElement currElt, Questionnaire currQnr = null)
        {
            // Walks the XMLQ tree as a first-child/next-sibling chain: each call handles one
            // element, recurses into its first child and then into its next sibling. Answer
            // elements return at once, because a question reads its answers itself through
            // GetElements.
            if (currElt == null || ((currElt.Name.LocalName.CompareTo("answer")) == 0))
                return;

            // Elements without child elements, and nodes that are not elements, end this call
            // here.
            if (currElt.HasElements == false || currElt.NodeType != XmlNodeType.Element)
                return;


            Questionnaire qnrToProcess = null;

            // The casts assume that only elements appear as children and siblings; a text or
            // comment node in those positions makes the cast throw InvalidCastException.
            XElement childElt = (XElement)currElt.FirstNode;
            XElement nextElt = (XElement)currElt.NextNode;

            // The question branch calls methods on currQnr, so a question element has to sit
            // inside a group; at the top level currQnr is null.
            if (((currElt.Name.LocalName.CompareTo("question")) == 0))
            {
                string qtype = null;
                string strQuestionId = null;
                string strQuestionGuid = null;
                string questionText = null;
                string questionNotes = null;
                string helpText = null;
                string userNotes = null;
                string paraName = null;
                string paraValue = null;
                string createdBy = "";
                string modifieyBy = "";



                // qtype is required; its value selects the branch below: "1" boolean, "2" single
                // select, "3" or "4" string, anything else throws.
                XAttribute attr = currElt.Attribute("qtype");
                if (attr == null)
                {
                    throw new Exception("Question type is not found");
                }
                else
                {
                    qtype = attr.Value;
                }

                // A question without a guid gets a random one, so its sequenced id and
                // QuestionGuid change on each import of the same file.
                attr = currElt.Attribute("guid");
                if (attr != null)
                {
                    strQuestionGuid = attr.Value;
                }
                else
                {
                    strQuestionGuid = Guid.NewGuid().ToString();
                }
                // Turns the guid into this system's sequenced question id; the original guid is
                // still stored separately in QuestionGuid.
                strQuestionId = OcilHelper.GetSequencedOcilIDFromGUID(importData, strQuestionGuid, PatternType.QuestionId);

                // The question text follows the same pattern as group titles: the decoded prefix
                // and a space, followed by the decoded text.
                attr = currElt.Attribute("prefix");
                if (attr != null)
                {
                    questionText = System.Net.WebUtility.HtmlDecode(attr.Value) + " ";
                }

                // Unlike the group title, an empty text attribute is accepted when a prefix
                // exists; only a question with neither throws.
                attr = currElt.Attribute("text");
                if (attr != null && !string.IsNullOrEmpty(attr.Value))
                {
                    questionText += System.Net.WebUtility.HtmlDecode(attr.Value);
                }
                else
                {
                    if (string.IsNullOrEmpty(questionText))
                    {
                        String strMsg = String.Format((@"Text is not found for question identifier {0}"), strQuestionGuid);
                        Logger.Instance.Error(strMsg);
                        throw new Exception(strMsg);
                    }
                }

                // helptext, usernotes, name and value are passed together to
                // AddInstructionsStepsNRefs once the answers have been processed.
                attr = currElt.Attribute("helptext");
                if (attr != null)
                {
                    helpText = attr.Value;
                }

                attr = currElt.Attribute("usernotes");
                if (attr != null)
                {
                    userNotes = attr.Value;
                }

                attr = currElt.Attribute("name");
                if (attr != null)
                {
                    paraName = attr.Value;
                }

                attr = currElt.Attribute("value");
                if (attr != null)
                {
                    paraValue = attr.Value;
                }

                // A missing description becomes an empty string rather than null before it is
                // passed to AddNotes.
                attr = currElt.Attribute("description");
                if (attr != null)
                {
                    questionNotes = attr.Value;
                }
                else
                {
                    questionNotes = "";
                }

                attr = currElt.Attribute("createdby");
                if (attr != null)
                {
                    createdBy = attr.Value;
                }

                attr = currElt.Attribute("modifiedby");
                if (attr != null)
                {
                    modifieyBy = attr.Value;
                }

                IEnumerable<XElement> answerElts = null;
                // Answers are fetched from the question element here rather than visited by the
                // recursion.
                answerElts = importData.XMLDocumentHelper.GetElements(currElt, "answer");

                // qtype 1 becomes a BooleanQuestion only when the trimmed answer texts, joined in
                // order, read yesno, noyes, truefalse or falsetrue, ignoring case; answers "Yes"
                // and "No" give "yesno". Any other set, including a third answer, falls back to a
                // choice question.
                if (qtype.CompareTo("1") == 0)  //Boolean type
                {
                    string weight1Text = "";
                    foreach (var answerElt in answerElts)
                    {
                        attr = answerElt.Attribute("text");
                        if (attr != null)
                        {
                            weight1Text += attr.Value.Trim();
                        }
                    }

                    if ((weight1Text.ToLower().CompareTo("yesno") == 0) || (weight1Text.ToLower().CompareTo("noyes") == 0)
                        || (weight1Text.ToLower().CompareTo("truefalse") == 0) || (weight1Text.ToLower().CompareTo("falsetrue") == 0))
                    {
                        BooleanQuestion questionBool = currQnr.AddNewBooleanQuestion(questionText, "", this.Id, strQuestionId);
                        questionBool.AddNotes(questionNotes, createdBy, modifieyBy);
                        questionBool.QuestionGuid = new Guid(strQuestionGuid);

                        // Yes/no wording selects the yes/no model; true/false wording selects the
                        // true/false model.
                        if ((weight1Text.ToLower().CompareTo("yesno") == 0) || (weight1Text.ToLower().CompareTo("noyes") == 0))
                        {
                            questionBool.SetModelYesNO();
                        }
                        else
                        {
                            questionBool.SetModelTrueFalse();
                        }

                        foreach (var answerElt in answerElts)
                        {
                            string answerText = "";
                            string answerWeight = "";

                            // An answer without a text attribute is skipped silently, but an
                            // answer with text and no weight throws.
                            attr = answerElt.Attribute("text");
                            if (attr != null)
                            {
                                answerText = attr.Value;

                                attr = answerElt.Attribute("weight");
                                if (attr != null)
                                {
                                    answerWeight = attr.Value;
                                    // The weight is parsed as int and narrowed to short.
                                    // Non-numeric text throws FormatException, and values outside
                                    // the short range wrap in the default unchecked context.
                                    questionBool.SetSeverity(answerText, (short)int.Parse(answerWeight));

                                    // Records the hop with the answer text as key;
                                    // CheckforHoppingInXMLQ has already rejected files with
                                    // non-empty nexthop values before this walk runs.
                                    attr = answerElt.Attribute("nexthop");
                                    if ((attr != null) && (!string.IsNullOrEmpty(attr.Value)))
                                    {
                                        string strNextHop = OcilHelper.GetSequencedOcilIDFromGUID(importData, attr.Value, PatternType.QuestionId);
                                        QuestionAnsHopRef qnsNansHopRef = new QuestionAnsHopRef();
                                        qnsNansHopRef.question = questionBool;
                                        qnsNansHopRef.strQuesAns = answerText;
                                        qnsNansHopRef.strHopRef = strNextHop;
                                        questionAnsHopRef.Add(qnsNansHopRef);
                                    }
                                }
                                else
                                {
                                    throw new Exception("Answer weight is not found");
                                }
                            }
                        }
                        // Called after the answers so the severity settings above are already in
                        // place when instructions, steps and references are added.
                        questionBool.AddInstructionsStepsNRefs(helpText, userNotes, paraName, paraValue);

                        // Registers the question under its Id so that hop references resolved
                        // after the walk can find its test action.
                        questionNTestActionId[questionBool.Id] = questionBool.TestActionId;
                    }
                    else
                    {
                        // qtype 1 questions whose answers do not form a yes/no or true/false pair
                        // are stored as choice questions with one choice per answer.
                        ChoiceQuestion questionChoice = currQnr.AddNewChoiceQuestion(questionText, "", this.Id, strQuestionId);
                        questionChoice.AddNotes(questionNotes, createdBy, modifieyBy);
                        questionChoice.QuestionGuid = new Guid(strQuestionGuid);

                        string answerGuid = "";
                        string answerOcilId = "";
                        string answerText = "";
                        string answerWeight = "";

                        foreach (var answerElt in answerElts)
                        {
                            // Each choice answer needs a guid, which becomes the sequenced choice
                            // id. XAttribute.Value is never null, so only a missing attribute
                            // throws here.
                            attr = answerElt.Attribute("guid");
                            if (attr != null && attr.Value != null)
                            {
                                answerOcilId = OcilHelper.GetSequencedOcilIDFromGUID(importData, attr.Value, PatternType.ChoiceId);
                                answerGuid = attr.Value;
                            }
                            else
                            {
                                throw new Exception("Answer guid is not found");
                            }

                            attr = answerElt.Attribute("text");
                            if (attr != null && !string.IsNullOrEmpty(attr.Value))
                            {
                                answerText = System.Net.WebUtility.HtmlDecode(attr.Value);
                            }
                            else
                            {
                                String strMsg = String.Format((@"Text is not found for answer identifier {0}"), answerGuid);
                                Logger.Instance.Error(strMsg);
                                throw new Exception(strMsg);
                            }
                            attr = answerElt.Attribute("weight");
                            if (attr != null)
                            {
                                answerWeight = attr.Value;
                            }
                            else
                            {
                                throw new Exception("Answer weight is not found");
                            }

                            // SetSeverity receives the same text that AddChoice just stored, so
                            // the two calls must keep this order and use identical text.
                            questionChoice.AddChoice(answerText, answerOcilId);
                            questionChoice.SetSeverity(answerText, (short)int.Parse(answerWeight));

                            attr = answerElt.Attribute("nexthop");
                            if ((attr != null) && (!string.IsNullOrEmpty(attr.Value)))
                            {
                                string strNextHop = OcilHelper.GetSequencedOcilIDFromGUID(importData, attr.Value, PatternType.QuestionId);
                                QuestionAnsHopRef qnsNansHopRef = new QuestionAnsHopRef();
                                qnsNansHopRef.question = questionChoice;
                                qnsNansHopRef.strQuesAns = answerText;
                                qnsNansHopRef.strHopRef = strNextHop;
                                questionAnsHopRef.Add(qnsNansHopRef);
                            }
                        }
                        questionChoice.AddInstructionsStepsNRefs(helpText, userNotes, paraName, paraValue);

                        questionNTestActionId[questionChoice.Id] = questionChoice.TestActionId;
                    }
                }
                else if (qtype.CompareTo("2") == 0)  //Single Select
                {
                    Dictionary<string, int> dictionery = new Dictionary<string, int>();
                    dictionery.Clear();

                    ChoiceQuestion questionChoice = currQnr.AddNewChoiceQuestion(questionText, "", this.Id, strQuestionId);
                    questionChoice.AddNotes(questionNotes, createdBy, modifieyBy);
                    questionChoice.QuestionGuid = new Guid(strQuestionGuid);

                    string answerGuid = "";
                    string answerOcilId = "";
                    string answerText = "";
                    string answerWeight = "";

                    string maxAnswers = "";
                    // The weight that marks answers for combining is fixed at 1.
                    int maxAnswerWeight = 1;
                    int maxAnswerCount = 0;

                    foreach (var answerElt in answerElts)
                    {
                        attr = answerElt.Attribute("guid");
                        if (attr != null && attr.Value != null)
                        {
                            answerOcilId = OcilHelper.GetSequencedOcilIDFromGUID(importData, attr.Value, PatternType.ChoiceId);
                            answerGuid = attr.Value;
                        }
                        else
                        {
                            throw new Exception("Answer guid is not found");
                        }

                        attr = answerElt.Attribute("text");
                        if (attr != null && !string.IsNullOrEmpty(attr.Value))
                        {
                            answerText = System.Net.WebUtility.HtmlDecode(attr.Value);
                        }
                        else
                        {
                            String strMsg = String.Format((@"Text is not found for answer identifier {0}"), answerGuid);
                            Logger.Instance.Error(strMsg);
                            throw new Exception(strMsg);
                        }

                        attr = answerElt.Attribute("weight");
                        if (attr != null)
                        {
                            answerWeight = attr.Value;

                            // Convert.ToInt32 throws FormatException on non-numeric text, so a bad
                            // weight stops the import.
                            int weight = System.Convert.ToInt32(answerWeight);

                            if (weight == maxAnswerWeight)
                            {
                                maxAnswers += answerText + ", ";
                                maxAnswerCount++;
                                // The dictionary keeps each weight-1 text once; two weight-1
                                // answers with the same text count twice in maxAnswerCount but are
                                // reset only once later.
                                dictionery[answerText] = weight;
                            }
                        }
                        else
                        {
                            throw new Exception("Answer weight is not found");
                        }

                        questionChoice.AddChoice(answerText, answerOcilId);
                        questionChoice.SetSeverity(answerText, (short)int.Parse(answerWeight));

                        attr = answerElt.Attribute("nexthop");
                        if ((attr != null) && (!string.IsNullOrEmpty(attr.Value)))
                        {
                            string strNextHop = OcilHelper.GetSequencedOcilIDFromGUID(importData, attr.Value, PatternType.QuestionId);
                            QuestionAnsHopRef qnsNansHopRef = new QuestionAnsHopRef();
                            qnsNansHopRef.question = questionChoice;
                            qnsNansHopRef.strQuesAns = answerText;
                            qnsNansHopRef.strHopRef = strNextHop;
                            questionAnsHopRef.Add(qnsNansHopRef);
                        }
                    }

                    if (maxAnswerCount > 1)
                    {
                        // The combined choice gets a fresh random guid, so its sequenced id
                        // differs on every import of the same file.
                        answerOcilId = OcilHelper.GetSequencedOcilIDFromGUID(importData, Guid.NewGuid().ToString(), PatternType.ChoiceId);
                        // Removes the trailing ", " left after the last joined answer text.
                        maxAnswers = maxAnswers.Substring(0, maxAnswers.Length - 2);
                        questionChoice.AddChoice(maxAnswers, answerOcilId);
                        questionChoice.SetSeverity(maxAnswers, (short)maxAnswerWeight);

                        // Runs after the combined choice is added, so only the individual weight-1
                        // choices are set to severity 0.
                        foreach (var strAnswer in dictionery.Keys)
                        {
                            questionChoice.SetSeverity(strAnswer, 0);
                        }
                    }

                    questionChoice.AddInstructionsStepsNRefs(helpText, userNotes, paraName, paraValue);

                    questionNTestActionId[questionChoice.Id] = questionChoice.TestActionId;
                }
                else if ((qtype.CompareTo("3") == 0) || (qtype.CompareTo("4") == 0)) // Free Form and List Box
                {
                    // Free-form and list-box questions both become string questions; each answer
                    // becomes a pattern condition whose result is then updated from its weight.
                    StringQuestion questionString = currQnr.AddNewStringQuestion(questionText, "", this.Id, strQuestionId);
                    questionString.AddNotes(questionNotes, createdBy, modifieyBy);
                    questionString.QuestionGuid = new Guid(strQuestionGuid);

                    foreach (var answerElt in answerElts)
                    {
                        string ansTextPattern = "";
                        string ansWeight = "";

                        attr = answerElt.Attribute("text");
                        if (attr != null)
                        {
                            ansTextPattern = attr.Value;
                        }

                        attr = answerElt.Attribute("weight");
                        if (attr != null)
                        {
                            ansWeight = attr.Value;
                        }

                        // A missing weight leaves an empty string and int.Parse throws
                        // FormatException. The byte cast keeps the low eight bits, so 300 becomes
                        // 44.
                        Alvovio.AM.Business.Condition cond = questionString.Addpattern(ansTextPattern, (byte)int.Parse(ansWeight));
                        questionString.UpdateConditionResult(cond);

                        attr = answerElt.Attribute("nexthop");
                        if ((attr != null) && (!string.IsNullOrEmpty(attr.Value)))
                        {
                            string strNextHop = OcilHelper.GetSequencedOcilIDFromGUID(importData, attr.Value, PatternType.QuestionId);
                            QuestionAnsHopRef qnsNansHopRef = new QuestionAnsHopRef();
                            qnsNansHopRef.question = questionString;
                            // For string questions the hop key is the condition's Id, not the
                            // answer text used by boolean and choice questions.
                            qnsNansHopRef.strQuesAns = cond.Id.ToString();
                            qnsNansHopRef.strHopRef = strNextHop;
                            questionAnsHopRef.Add(qnsNansHopRef);
                        }
                    }
                    questionString.AddInstructionsStepsNRefs(helpText, userNotes, paraName, paraValue);

                    questionNTestActionId[questionString.Id] = questionString.TestActionId;
                }
                else
                {
                    // Any qtype other than 1 to 4 stops the import.
                    throw new Exception("Unknown Question type");
                }
            }
            else if (currElt.Name.LocalName.CompareTo("group") == 0)
            {
                // A group becomes a questionnaire: at the first level it is added to this OCIL's
                // QuestionnaireList through AddQuestonnaire, which also records the link row;
                // nested groups become child questionnaires of currQnr and get their link row
                // here.
                string qnrId = "";
                string strQnrGuid = "";

                string qnrTitle = "";
                string qnrDesc = "";
                string qnrNotes = "";
                string qnrNotesCreatedBy = "";
                string qnrNotesModifiedBy = "";

                GetQnrInfofromXMLQ(currElt, ref strQnrGuid, ref qnrTitle, ref qnrDesc, ref qnrNotes, ref qnrNotesCreatedBy, ref qnrNotesModifiedBy);

                // The group's guid, taken from the file or newly generated by GetQnrInfofromXMLQ,
                // is turned into a sequenced questionnaire id.
                qnrId = OcilHelper.GetSequencedOcilIDFromGUID(importData, strQnrGuid, PatternType.QuestionnaireId);

                //create a new Questionnaire (first level Qnr. whose parent is questionnaire)
                if (currQnr == null)
                {
                    qnrToProcess = AddQuestonnaire(qnrTitle, "", "", qnrId);
                }
                else
                {
                    qnrToProcess = currQnr.AddChildQuestionnaire(qnrTitle, "", "", qnrId);
                    //Add the child questionnaire to the OCIL to questionnaire map
                    AddQuestonnaireRef(qnrToProcess.QuestionnaireId);
                }

                qnrToProcess.Description = qnrDesc;

                // Child questionnaires get this OCIL's Id as well, so all questionnaires of the
                // tree point to the same OCIL.
                qnrToProcess.OcilId = this.Id;
                qnrToProcess.AddNotes(qnrNotes, qnrNotesCreatedBy, qnrNotesModifiedBy);
                // new Guid throws FormatException when the file's guid attribute is not a Guid
                // string.
                qnrToProcess.QuestionnaireGUID = new Guid(strQnrGuid);
            }

            // Children are walked with the questionnaire just created, which is null for a
            // question element whose answer children return at once. Siblings keep the parent
            // questionnaire currQnr.
            if (childElt != null)
            {
                GetQuestionnaireRecursively(importData, childElt, qnrToProcess);
            }

            if (nextElt != null)
            {
                GetQuestionnaireRecursively(importData, nextElt, currQnr);
            }
        }

        /// <summary>
        /// Gets the generatorfrom XMLQ.
        /// </summary>
        /// <param name="assesModuleElt">The asses module elt.</param>
        private void GetGeneratorfromXMLQ(XElement assesModuleElt)
        {
            // The generator's product name, version and schema version are fixed values; only the
            // timestamp, guid and authors come from the root attributes.
            this.Generator.ProductName = "CCS Assessment Manager 11.0";
            // The invariant culture makes the decimal separator independent of the server's
            // regional settings.
            this.Generator.SchemaVersion = Convert.ToDecimal("2.0", System.Globalization.CultureInfo.InvariantCulture);
            this.Generator.ProductVersion = "11.0";

            string created = OcilHelper.GetAttributeValue(assesModuleElt, "created", false);
            String parsedDateTime;
            if (created != null)
            {
                // Flag 1 asks for the UTC form of the parsed time, which is stored as the
                // generator timestamp string.
                parsedDateTime = this.ParseMultiLingualDateTime(created, 1);
                if (!string.IsNullOrEmpty(parsedDateTime))
                {
                    this.Generator.Timestamp = parsedDateTime;
                }
                else
                {
                    throw new Exception("Error in processing Generator timestamp");
                }
            }
            else
            {
                throw new Exception("Generator timestamp is not found");
            }

            // The root guid is kept as the generator's AdditionalData and also becomes the
            // document Id in GetDocumentfromXMLQ.
            string guid = OcilHelper.GetAttributeValue(assesModuleElt, "guid", false);
            if (guid != null)
            {
                this.Generator.AdditionalData = guid;
            }

            string createdBy = OcilHelper.GetAttributeValue(assesModuleElt, "createdby", false);
            string modifiedBy = OcilHelper.GetAttributeValue(assesModuleElt, "modifiedby", false);

            // createdby is optional and modifiedby is required; when both exist, createdby is
            // added as an author first and modifiedby second.
            if (!string.IsNullOrEmpty(createdBy))
            {
                this.Generator.AddAuthor(createdBy);
            }
            if (!string.IsNullOrEmpty(modifiedBy))
            {
                this.Generator.AddAuthor(modifiedBy);
            }
            else
            {
                throw new Exception("Author is not found");
            }
        }

        /// <summary>
        /// Gets the documentfrom XMLQ.
        /// </summary>
        /// <param name="assesModuleElt">The asses module elt.</param>
        private void GetDocumentfromXMLQ(XElement assesModuleElt)
        {
            // The root's text attribute is the document title and is required.
            string strText = OcilHelper.GetAttributeValue(assesModuleElt, "text", false);
            if (strText != null)
            {
                this.Document.Title = strText;
            }
            else
            {
                throw new Exception("Document title is not found");
            }

            strText = OcilHelper.GetAttributeValue(assesModuleElt, "version", false);
            if (strText != null)
            {
                // Version defaults to "1" and is replaced by the file's value only when it parses
                // as an integer from 1 to 32000 with at most five characters. "3" stays, "0" and
                // "40000" become "1", and "+0003" parses as 3 and is kept as "+0003".
                this.Document.Version = "1";
                try
                {
                    //Validate the integer value of product version as given from sample file else default to 1
                    int n = 0;

                    if (int.TryParse(strText, out n))
                    {
                        // The length check also rejects values such as "000012", which parse into
                        // range but are longer than five characters.
                        if (n > 32000 || n < 1 || strText.Length > 5)
                        {
                            Logger.Instance.Warning("Obtained invalid product version {0}. Setting the questionnaire version as 1 for {1}."
                                , strText, this.Document.Title);
                        }
                        else
                        {
                            this.Document.Version = strText;
                        }
                    }
                    else
                    {
                        Logger.Instance.Warning("Obtained invalid product version {0}. Setting the questionnaire version as 1 for {1}."
                         , strText, this.Document.Title);
                    }
                }
                catch (Exception)
                {
                    Logger.Instance.Warning("Obtained invalid product version {0}. Setting the questionnaire version as 1 for {1}."
                        , strText, this.Document.Title);
                }
            }

            string guid = OcilHelper.GetAttributeValue(assesModuleElt, "guid", false);
            if (!string.IsNullOrEmpty(guid))
            {
                // Guid.Parse throws FormatException on a malformed value. Copying the id into
                // DocumentId keeps the OCIL row pointing at this document.
                this.Document.Id = Guid.Parse(guid);
                this.DocumentId = this.Document.Id;
            }
            else
            {
                throw new Exception("Document guid is not found");
            }

            // ImportXMLQQuestionnaire overwrites this with its CreatedBy argument when one is
            // supplied.
            this.Document.CreatedBy = Environment.UserName;

            strText = OcilHelper.GetAttributeValue(assesModuleElt, "description", false);
            if (!string.IsNullOrEmpty(strText))
            {
                // The description becomes a document detail of type "description";
                // ExportOCILQuestionnaire writes each detail's Type as an element name, so it
                // comes out as a description element.
                DocumentDetailsList docDetailList = this.Document.DocumentDetailsList;
                DocumentDetails detail = docDetailList.AddNew();
                detail.Id = this.Document.Id;
                detail.Detail = strText;
                detail.Type = "description";
            }
        }

        /// <summary>
        /// Gets the weight systemfrom XMLQ.
        /// </summary>
        /// <param name="importCriteria">The import criteria.</param>
        /// <param name="assesModuleElt">The asses module elt.</param>
        private void GetWeightSystemfromXMLQ(ImportParameter importCriteria, XElement assesModuleElt)
        {
            //Clears existing weightsystem list if any.
            this.WeightSystemList.Clear();

            // The weight list has just been cleared, removing the defaults seeded at creation.
            // Only weight types named Severity add rows; Importance types are validated but add
            // nothing.
            XElement wsElt = importCriteria.XMLDocumentHelper.GetElement(assesModuleElt, "weightsystems");

            IEnumerable<XElement> weightTypeElts = importCriteria.XMLDocumentHelper.GetElements(wsElt, "weighttype");

            foreach (var weightTypeElt in weightTypeElts)
            {
                string weightType = OcilHelper.GetAttributeValue(weightTypeElt, "name", false);
                if (string.IsNullOrEmpty(weightType))
                {
                    throw new Exception("Document weighttype is not found");
                }

                byte weightTypeId;
                // Matching ignores case: Importance maps to 1 and Severity to 2, the same id
                // AddDefaultSeverityValues uses; any other name throws.
                if (string.Compare(weightType, "Importance", true) == 0)
                {
                    weightTypeId = 1;
                }
                else if (string.Compare(weightType, "Severity", true) == 0)
                {
                    weightTypeId = 2;
                }
                else
                {
                    throw new Exception("Invalid weight type");
                }

                IEnumerable<XElement> weightElts = importCriteria.XMLDocumentHelper.GetElements(weightTypeElt, "weight");

                foreach (var weightElt in weightElts)
                {
                    string weightName = OcilHelper.GetAttributeValue(weightElt, "name", true);
                    string weightDescription = OcilHelper.GetAttributeValue(weightElt, "description", true);
                    string weightColor = OcilHelper.GetAttributeValue(weightElt, "color", true);
                    string weightFontColor = OcilHelper.GetAttributeValue(weightElt, "forecolor", true);
                    // A missing or empty value becomes 0. Other values are parsed as int and
                    // narrowed to byte, so 256 becomes 0 and non-numeric text throws
                    // FormatException.
                    string weight = OcilHelper.GetAttributeValue(weightElt, "value", false);

                    byte weightValue;
                    if (string.IsNullOrEmpty(weight))
                    {
                        weightValue = 0;
                    }
                    else
                    {
                        weightValue = (byte)int.Parse(weight);
                    }


                    // A weight named Disabled, in any case, with value 0 is renamed to the default
                    // name for 0, "Not Set".
                    if ((weightName.Equals("Disabled", StringComparison.InvariantCultureIgnoreCase) == true) && (weightValue == 0))
                    {
                        weightName = GetWeightNameString(weightValue);
                    }

                    if (weightTypeId == 2)
                    {
                        // The byte value is passed to the short severity parameter and narrowed
                        // back to byte inside AddSeverityValues.
                        AddSeverityValues(weightName, weightDescription, weightColor, weightFontColor, weightValue, weightTypeId);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the name of the weight.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public String GetWeightNameString(int value)
        {
            // The upper bound is Length - 1, which is 5 and exclusive, so values 0 to 4 return a
            // default name and 5 or any other value returns an empty string. For example, 2 gives
            // "Moderate".
            if (value >= 0 && value < (severityDefaultValues.Length - 1))
            {
                return severityDefaultValues[value];
            }
            return String.Empty;
        }

        /// <summary>
        /// Parses the multi lingual date time.
        /// </summary>
        /// <param name="strDate">The STR date.</param>
        /// <param name="Flag">The flag.</param>
        /// <returns></returns>
        public String ParseMultiLingualDateTime(String strDate, int Flag = 0)
        {
            // Picks a culture from the separator: a slash selects en-US with month first, a dot
            // selects fr-FR with day first, and anything else uses the current culture. The same
            // digits 03 and 04 are therefore read as month then day with slashes and as day then
            // month with dots.
            DateTime parsedDate;
            String parsedCurrTime = null;
            String parsedUTCTime = null;

            try
            {
                if (strDate.Contains("/"))
                {
                    parsedDate = DateTime.Parse(strDate, new System.Globalization.CultureInfo("en-US"));
                }
                else if (strDate.Contains("."))
                {
                    parsedDate = DateTime.Parse(strDate, new System.Globalization.CultureInfo("fr-FR"));
                }
                else
                {
                    parsedDate = DateTime.Parse(strDate);
                }
            }
            catch (Exception e)
            {
                // Unparseable input is logged and replaced by the local current time instead of
                // failing. A null string also ends here, because Contains throws inside the try
                // block.
                Logger.Instance.Error("Error in parsing datetime: {0}. Setting current time.", e.ToString());
                parsedDate = DateTime.Now;
            }

            // Both strings use the current culture's default DateTime format. ToUniversalTime
            // treats a value of unspecified kind as local time, so a string without zone
            // information is shifted by the server's offset.
            parsedCurrTime = parsedDate.ToString();
            DateTime parsedDateInUTC = parsedDate.ToUniversalTime();
            parsedUTCTime = parsedDateInUTC.ToString();

            // Flag 1 returns the UTC string; 0 and every other value return the local one.
            if (Flag == 0)
            {
                return parsedCurrTime;
            }
            else if (1 == Flag)
            {
                return parsedUTCTime;
            }
            return parsedCurrTime;
        }

        /// <summary>
        /// Add new SeverityWeightSystem with the default values.
        /// </summary>
        private void AddDefaultSeverityValues()
        {
            // Weight type 2 is Severity, the same id GetWeightSystemfromXMLQ assigns to Severity
            // types from a file.
            byte severityWeightType = 2; //Go from database call to default value to improve performance.

            //Add the following in reverse order, so that it appears in order (0-5) on UI.
            AddDefaultSeverityWeight(severityWeightType, 1, "Weight will not be used on answer.", 1, 7, 0);
            // Arguments are name id, description, background color id, text color id and value;
            // the ids are turned into names through WeightNameList and WeightColorList, and the
            // values run from 0 to 5.
            AddDefaultSeverityWeight(severityWeightType, 2, "Low Exposure, continue monitoring.", 8, 1, 1);
            AddDefaultSeverityWeight(severityWeightType, 3, "Moderate Exposure, alert and investigate.", 3, 2, 2);
            AddDefaultSeverityWeight(severityWeightType, 4, "Significant Exposure, corrective action required.", 4, 2, 3);
            AddDefaultSeverityWeight(severityWeightType, 5, "Vulnerable, immediate action required.", 5, 1, 4);
            AddDefaultSeverityWeight(severityWeightType, 6, "Highly Vulnerable, possibly unrecoverable.", 6, 9, 5);
        }

        private void AddDefaultSeverityWeight(byte _weightTypeId, short _nameId, string _description, short _colorId, short _forecolorId, byte _value)
        {
            // AddNew appends a child row. Reading WeightSystemList, WeightNameList and
            // WeightColorList here triggers their lazy loads on first use.
            WeightSystem weightSystem = WeightSystemList.AddNew();

            weightSystem.OcilId = this.Id;
            weightSystem.WeightTypeId = _weightTypeId;
            weightSystem.NameId = _nameId;
            weightSystem.WeightSysName = WeightNameList.GetWeightName(_nameId);
            weightSystem.Description = _description;
            weightSystem.ColorId = _colorId;
            weightSystem.WeightColor = WeightColorList.GetColorName(_colorId);
            weightSystem.ForeColorId = _forecolorId;
            weightSystem.TextColor = WeightColorList.GetColorName(_forecolorId);
            weightSystem.Value = _value;

            // Each weight system keeps references to the shared lookup lists; SaveQuestionnaire
            // reattaches the same instances after every save.
            weightSystem.weightColorList = WeightColorList;
            weightSystem.weightNameList = WeightNameList;
        }

        /// <summary>
        /// Adds the severity values.
        /// </summary>
        /// <param name="strWeightName">Name of the STR weight.</param>
        /// <param name="strDescription">The STR description.</param>
        /// <param name="strWeightColor">Color of the STR weight.</param>
        /// <param name="strTextColor">Color of the STR text.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="weightTypeId">Weight Type.</param>
        /// <returns></returns>
        public WeightSystem AddSeverityValues(String strWeightName, String strDescription, String strWeightColor, String strTextColor, short severity, byte weightTypeId = 2)
        {
            // Works from names to ids through the lookup lists, the reverse of
            // AddDefaultSeverityWeight, which goes from ids to names; both store name and id
            // together on the row.
            short nameId = this.WeightNameList.GetWeightNameId(strWeightName);
            short weightColorId = this.WeightColorList.GetColorId(strWeightColor);
            short weightTextId = this.WeightColorList.GetColorId(strTextColor);

            WeightSystem weightSystem = this.WeightSystemList.AddNew();
            weightSystem.OcilId = this.Id;
            weightSystem.WeightTypeId = weightTypeId;
            weightSystem.NameId = nameId;
            weightSystem.WeightSysName = strWeightName;
            weightSystem.Description = strDescription;
            weightSystem.ColorId = weightColorId;
            weightSystem.WeightColor = strWeightColor;
            weightSystem.ForeColorId = weightTextId;
            weightSystem.TextColor = strTextColor;
            // The byte cast keeps the low eight bits of severity, so 300 becomes 44.
            weightSystem.Value = (byte)severity;

            weightSystem.weightColorList = this.WeightColorList;
            weightSystem.weightNameList = this.WeightNameList;

            return weightSystem;
        }

        #endregion

        #region Weight and Severity

        /// <summary>
        /// Gets the weight color list.
        /// </summary>
        /// <value>The weight color list.</value>
        private WeightColorList WeightColorList
        {
            get
            {
                // FieldExists stays false until LoadProperty runs, so the list is fetched once per
                // object and the cached field is returned afterwards.
                if (!FieldManager.FieldExists(WeightColorListProperty))
                {
                    _weightColorList = WeightColorList.GetWeightColorList();
                    LoadProperty(WeightColorListProperty, _weightColorList);
                }
                return _weightColorList;
            }
        }

        /// <summary>
        /// Gets the weight name list.
        /// </summary>
        /// <value>The weight name list.</value>
        private WeightNameList WeightNameList
        {
            get
            {
                // Fetched once and cached in the same way as the color list.
                if (!FieldManager.FieldExists(WeightNameListProperty))
                {
                    _weightNameList = WeightNameList.GetWeightNameList();
                    LoadProperty(WeightNameListProperty, _weightNameList);
                }
                return _weightNameList;
            }
        }

        /// <summary>
        /// Gets the weight system list.
        /// </summary>
        /// <value>The weight system list.</value>
        public WeightSystemList WeightSystemList
        {
            get
            {
                // A new object starts with an empty list; an existing one fetches its rows by Id
                // and attaches the shared lookup lists to each row. Copy and
                // GetWeightSystemfromXMLQ clear this list to replace the defaults.
                if (!FieldManager.FieldExists(WeightSystemListProperty))
                {
                    if (this.IsNew)
                    {
                        _weightSystemList = WeightSystemList.NewWeightSystemList();
                    }
                    else
                    {
                        _weightSystemList = WeightSystemList.GetWeightSystemListForOCilId(Id);
                        foreach (WeightSystem weightSystem in _weightSystemList)
                        {
                            weightSystem.weightColorList = this.WeightColorList;
                            weightSystem.weightNameList = this.WeightNameList;
                        }
                    }
                    LoadProperty(WeightSystemListProperty, _weightSystemList);
                }
                return _weightSystemList;
            }
        }
        #endregion

        #region Generators and Questionnares

        /// <summary>
        /// Gets the generator obj.
        /// </summary>
        /// <value>The generator obj.</value>
        public Generator Generator
        {
            get
            {
                // For a new OCIL, the generator is created here and GeneratorId is set at the same
                // time, so the insert writes the matching key. For an existing OCIL, the generator
                // is fetched by GeneratorId.
                if (!FieldManager.FieldExists(GeneratorProperty))
                {
                    if (this.IsNew)
                    {
                        _generator = Generator.NewGenerator();
                        GeneratorId = _generator.Id;
                    }
                    else
                    {
                        _generator = Generator.GetGenerator(GeneratorId);
                    }
                    LoadProperty(GeneratorProperty, _generator);
                }
                return _generator;
            }
            // Used by Copy; it keeps GeneratorId and the backing field in step with the assigned
            // generator.
            private set
            {
                _generator = value;
                GeneratorId = _generator.Id;
                LoadProperty(GeneratorProperty, _generator);
            }
        }

        /// <summary>
        /// Gets the document obj.
        /// </summary>
        /// <value>The document obj.</value>
        public Document Document
        {
            get
            {
                // For a new OCIL, the document is created and DocumentId set from it. For an
                // existing one, it is fetched by DocumentId.
                if (!FieldManager.FieldExists(DocumentProperty))
                {
                    if (this.IsNew)
                    {
                        _document = Document.NewDocument();
                        DocumentId = _document.Id;
                    }
                    else
                    {
                        _document = Document.GetDocument(DocumentId);
                        LoadProperty(DocumentProperty, _document);
                    }
                    LoadProperty(DocumentProperty, _document);
                }
                return _document;
            }
            // Used by Copy; like the generator setter, it updates DocumentId together with the
            // backing field.
            private set
            {
                _document = value;
                DocumentId = _document.Id;
                LoadProperty(DocumentProperty, _document);
            }
        }

        /// <summary>
        /// Gets the questionnaire list.
        /// </summary>
        /// <value>The questionnaire list.</value>
        public QuestionnaireList QuestionnaireList
        {
            get
            {
                // A new OCIL gets an empty list; an existing one loads only its first-level
                // questionnaires by Id. Either way the list is loaded once and cached.
                if (this.IsNew)
                {
                    if (!FieldManager.FieldExists(QuestionnaireListProperty))
                    {
                        _questionnaireList = QuestionnaireList.NewQuestionnaireList();
                        LoadProperty(QuestionnaireListProperty, _questionnaireList);
                    }
                }
                else
                {
                    if (!FieldManager.FieldExists(QuestionnaireListProperty))
                    {
                        _questionnaireList = QuestionnaireList.GetFirstLevelQuestionnaires(Id);
                        LoadProperty(QuestionnaireListProperty, _questionnaireList);
                    }
                }


                return _questionnaireList;
            }
        }

        /// <summary>
        /// Adds the questonnaire.
        /// </summary>
        /// <param name="strQuestionnaireName">Name of the STR questionnaire.</param>
        /// <param name="strRefId">The STR ref id.</param>
        /// <param name="strCreatedBy">The STR created by.</param>
        /// <param name="strQuestionnaireId">The STR questionnaire id.</param>
        /// <returns>Questionnaire Newly added questionnarie to OCIL.</returns>
        public Questionnaire AddQuestonnaire(String strQuestionnaireName, String strRefId, String strCreatedBy, String strQuestionnaireId = null)
        {
            // Adds a first-level questionnaire with default settings and UTC timestamps stored as
            // strings. When no id is given, the id assigned by AddNew is kept.
            Questionnaire newQuestionnaire = null;
            newQuestionnaire = this.QuestionnaireList.AddNew();

            if (strQuestionnaireId != null)
            {
                newQuestionnaire.QuestionnaireId = strQuestionnaireId;
            }
            newQuestionnaire.QuestionnaireName = strQuestionnaireName;
            newQuestionnaire.ReferenceId = strRefId;
            newQuestionnaire.CreatedBy = strCreatedBy;
            newQuestionnaire.CreatedDate = DateTime.UtcNow.ToString();
            newQuestionnaire.ModifiedBy = strCreatedBy;
            newQuestionnaire.ModifiedDate = DateTime.UtcNow.ToString();
            newQuestionnaire.EnableCert = true;
            newQuestionnaire.Randomize = false;
            newQuestionnaire.NumberOfQuestions = 1;
            newQuestionnaire.Keywords = "";
            newQuestionnaire.Comments = "";
            newQuestionnaire.ChildOnly = false;

            // Every first-level questionnaire gets its link row here. GetQuestionnaireRecursively
            // adds link rows for nested ones, so after an XMLQ import every questionnaire of the
            // tree has a link row.
            AddQuestonnaireRef(newQuestionnaire.QuestionnaireId);

            return newQuestionnaire;
        }

        /// <summary>
        /// Removes the questionnaire and its descendents from questionairelist and 
        /// ocilidtoqnrid map.
        /// </summary>
        /// <param name="strQnrId">The STR QNR id.</param>
        public void RemoveQuestonnaire(String strQnrId)
        {
            if (this.QuestionnaireList == null)
            {
                return;
            }

            // Removes the first questionnaire in the first-level list whose id matches, comparing
            // case-sensitively, together with its questions and descendants, then removes its link
            // row.
            QuestionList questionListClone = null;
            foreach (Questionnaire qnr in this.QuestionnaireList)
            {
                if (String.Compare(strQnrId, qnr.QuestionnaireId, false) == 0)
                {
                    if (qnr.QuestionList != null)
                    {
                        // Iterates a clone because RemoveQuestion changes qnr.QuestionList, and
                        // changing a list while enumerating it throws. Each cloned question is
                        // matched by Id to the live one, removed, and the inner loop breaks before
                        // the changed list is enumerated again.
                        questionListClone = qnr.QuestionList.Clone();
                        foreach (var clonedQuestion in questionListClone)
                        {
                            foreach (var actualQuestion in qnr.QuestionList)
                            {
                                if (String.Compare(actualQuestion.Id, clonedQuestion.Id, false) == 0)
                                {
                                    qnr.RemoveQuestion(actualQuestion);
                                    break;
                                }
                            }
                        }
                    }

                    // Child questions and child questionnaires are removed after the direct
                    // questions.
                    qnr.RemoveAllChildQuesNQnrs();

                    // The break right after Remove stops enumerating the list that was just
                    // changed.
                    this.QuestionnaireList.Remove(qnr.QuestionnaireId);
                    break;
                }
            }

            // The link row is removed even when no questionnaire with that id was found.
            RemoveQuestonnaireRef(strQnrId);
        }

        /// <summary>
        /// Removes the questonnaire in list.
        /// </summary>
        /// <param name="strQnrId">The STR QNR id.</param>
        /// <param name="inList">The in list.</param>
        public void RemoveQuestonnaireInList(String strQnrId, QuestionnaireList inList)
        {
            // Same steps as RemoveQuestonnaire on a list supplied by the caller, such as a child
            // list; it still removes the link row from this OCIL's map. A null inList throws
            // NullReferenceException at the foreach.
            QuestionList questionListClone = null;
            foreach (Questionnaire qnr in inList)
            {
                if (String.Compare(strQnrId, qnr.QuestionnaireId, false) == 0)
                {
                    if (qnr.QuestionList != null)
                    {
                        questionListClone = qnr.QuestionList.Clone();
                        foreach (var clonedQuestion in questionListClone)
                        {
                            foreach (var actualQuestion in qnr.QuestionList)
                            {
                                if (String.Compare(actualQuestion.Id, clonedQuestion.Id, false) == 0)
                                {
                                    qnr.RemoveQuestion(actualQuestion);
                                    break;
                                }
                            }
                        }
                    }

                    qnr.RemoveAllChildQuesNQnrs();

                    inList.Remove(qnr.QuestionnaireId);
                    break;
                }
            }

            RemoveQuestonnaireRef(strQnrId);
        }

        #endregion

        #region Questionnaire Ref

        /// <summary>
        /// Adds the questonnaire ref.
        /// </summary>
        /// <param name="strQuestionnaireId">The STR questionnaire id.</param>
        public void AddQuestonnaireRef(String strQuestionnaireId)
        {
            // The map is created on first use. Ids are not checked for duplicates, so adding the
            // same id twice gives two rows.
            if (_ocilToQuestionnaireMap == null)
            {
                _ocilToQuestionnaireMap = OCILToQuestionnaireMap.NewOCILToQuestionnaireMap();
            }
            OCILToQuestionnaire ocilToQuestnRef = _ocilToQuestionnaireMap.AddNew();

            ocilToQuestnRef.OcilId = this.Id;
            ocilToQuestnRef.QuestionnaireId = strQuestionnaireId;
        }

        /// <summary>
        /// Removes the questonnaire ref.
        /// </summary>
        /// <param name="strQuestionnaireId">The STR questionnaire id.</param>
        public void RemoveQuestonnaireRef(String strQuestionnaireId)
        {
            // Removes only the first row with that id, comparing case-sensitively. The break stops
            // enumeration of the map right after it has been changed.
            if (_ocilToQuestionnaireMap == null)
            {
                return;
            }

            foreach (OCILToQuestionnaire ocilToQuestionnaire in _ocilToQuestionnaireMap)
            {
                if (String.Compare(strQuestionnaireId, ocilToQuestionnaire.QuestionnaireId, false) == 0)
                {
                    _ocilToQuestionnaireMap.Remove(ocilToQuestionnaire);
                    break;
                }
            }
        }

        #endregion

        #region Copy

        /// <summary>
        /// Removes the self and children.
        /// </summary>
        public void RemoveSelfAndChildren()
        {
            // Steps: weight rows cleared and saved, questionnaires removed from the list and map,
            // second-level questionnaires deleted by stored procedure, generator and document
            // marked for deletion, the OCIL marked deleted and saved, then unreferenced records
            // removed.
            this.WeightSystemList.Clear();
            this.WeightSystemList.Save();
            if (_questionnaireList != null)
            {
                // Works over a clone because RemoveQuestonnaire removes entries from
                // _questionnaireList. It reads the field, so questionnaires are removed only if
                // QuestionnaireList was read before this call.
                QuestionnaireList questionnarieListClone = _questionnaireList.Clone();
                foreach (var qnr in questionnarieListClone)
                {
                    this.RemoveQuestonnaire(qnr.QuestionnaireId);
                }
            }
            ExecuteStoredProcedure.SPCriteria criteria = new ExecuteStoredProcedure.SPCriteria(ExecuteStoredProcedure.SPCriteriaType.DeleteSecondLevelQuestionnairesOnOcilId);
            criteria.OcilId = this.Id;
            ExecuteStoredProcedure.DeleteSecondLevelQuestionnairesOnOcilId(criteria);
            this.Generator.DeleteMe();
            this.Document.Delete();
            // Delete marks this object for deletion; the Save that follows makes CSLA call
            // DataPortal_DeleteSelf, which runs DataPortal_Delete with the current Id.
            this.Delete();
            Save();
            // The same criteria object, still carrying this OCIL's Id, is reused with its command
            // flag switched.
            criteria.CmdFlag = ExecuteStoredProcedure.SPCriteriaType.DeleteUnreferencedOcilRecords;
            ExecuteStoredProcedure.DeleteUnreferencedOcilRecords(criteria);
        }

        /// <summary>
        /// Gets the questionnaire.
        /// </summary>
        /// <param name="strQuestionnaireId">The STR questionnaire id.</param>
        /// <returns>Questionnaire.</returns>
        public Questionnaire GetQuestionnaire(String strQuestionnaireId)
        {
            // Reads the field rather than the lazy property, so it logs and returns null until
            // QuestionnaireList has been read or questionnaires have been added.
            if (_questionnaireList == null)
            {
                Logger.Instance.Error("QuestonnaireList is NULL to fetch questionnaire id '{0}'", strQuestionnaireId);
                return null;
            }
            return _questionnaireList.GetQuestionnaire(strQuestionnaireId);
        }

        /// <summary>
        /// Gets the OCIL to questionnaire map.
        /// </summary>
        /// <value>The OCIL to questionnaire map.</value>
        private OCILToQuestionnaireMap OCILToQuestionnaireMap
        {
            get
            {
                _ocilToQuestionnaireMap = OCILToQuestionnaireMap.NewOCILToQuestionnaireMap();
                if (!FieldManager.FieldExists(OCILToQuestionnaireMapProperty))
                {
                    LoadProperty(OCILToQuestionnaireMapProperty, _ocilToQuestionnaireMap);
                }
                return GetProperty(OCILToQuestionnaireMapProperty);
            }
        }
        /// <summary>
        /// Called when creating a new OCIL object.
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Create()
        {
            // Can set properties or make DB calls...
            LoadProperty(IdProperty, Guid.NewGuid());

            // Id is set first because AddDefaultSeverityWeight copies it into each row's OcilId.
            // RunLocal makes CSLA run this create on the client without a server call.
            new DataPortalHookArgs();
            base.DataPortal_Create();
            // Seeds six Severity rows with values 0 to 5. The XMLQ import and Copy clear them
            // again before adding their own rows.
            this.AddDefaultSeverityValues();
        }

        /// <summary>
        /// Called when inserting a new OCIL object.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            // Requires an admin or power user. The generator and document are saved before the
            // OCIL row that carries their ids; questionnaires, links and weight lists are saved
            // afterwards by SaveQuestionnaire.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (ConnectionManager<SqlConnection> connectionManager = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
            {
                // Save Other Objects first..
                SaveProperties();

                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddOCIL", connectionManager.Connection))
                {
                    // can set other things on the command (command text...)
                    cmd.CommandType = CommandType.StoredProcedure; // if command is more than SQL

                    // Insert Parameters
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    // GeneratorId and DocumentId are read as they are at save time, so they must
                    // already point at the saved generator and document.
                    cmd.Parameters.AddWithValue("@GeneratorId", ReadProperty(GeneratorIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@DocumentId", ReadProperty(DocumentIdProperty)).DbType = DbType.Guid;

                    new DataPortalHookArgs(cmd);

                    // execute
                    cmd.ExecuteNonQuery();
                }
            }
            // Questionnaires, links and weights are saved after the OCIL row has been inserted.
            SaveQuestionnaire();
        }

        /// <summary>
        /// Called when updating an existing OCIL object.
        /// </summary>
        protected override void DataPortal_Update()
        {
            // Same order as the insert: role check, generator and document, the RAM.UpdateOCIL
            // call, then questionnaires, links and weights.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            SaveProperties();
            using (ConnectionManager<SqlConnection> connectionManager = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateOCIL", connectionManager.Connection))
                {
                    // can set other things on the command (command text...)
                    cmd.CommandType = CommandType.StoredProcedure; // if command is more than SQL

                    // Update Parameters
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@GeneratorId", ReadProperty(GeneratorIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@DocumentId", ReadProperty(DocumentIdProperty)).DbType = DbType.Guid;

                    new DataPortalHookArgs(cmd);

                    // execute
                    cmd.ExecuteNonQuery();
                }
            }
            SaveQuestionnaire();
        }

        /// <summary>
        /// Saves the sub objects(Generator and Document).
        /// </summary>
        protected virtual void SaveProperties()
        {
            // Only objects loaded through the getters or assigned by the setters are saved. CSLA's
            // Save returns a new instance, so the fields are replaced with the saved results.
            if (_generator != null)
            {
                _generator = _generator.Save();
            }
            if (_document != null)
            {
                _document = _document.Save();
            }
        }

        private void SaveQuestionnaire()
        {
            // Saves questionnaires, links, weight names, weight colors and weight systems in that
            // order, skipping any member that was never loaded.
            if (_questionnaireList != null)
            {
                _questionnaireList = _questionnaireList.Save();
            }
            if (_ocilToQuestionnaireMap != null)
            {
                _ocilToQuestionnaireMap = _ocilToQuestionnaireMap.Save();
            }
            if (_weightNameList != null)
            {
                _weightNameList = _weightNameList.Save();
            }
            if (_weightColorList != null)
            {
                _weightColorList = _weightColorList.Save();
            }
            if (_weightSystemList != null)
            {
                _weightSystemList = _weightSystemList.Save();
                // After saving, each weight system is pointed at this OCIL's lookup list instances
                // again through the lazy getters.
                foreach (WeightSystem weightSystem in _weightSystemList)
                {
                    weightSystem.weightColorList = this.WeightColorList;
                    weightSystem.weightNameList = this.WeightNameList;
                }
            }
        }
        /// <summary>
        /// Gets the document title.
        /// </summary>
        /// <param name="importData">The import data.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">The Title of Document is empty.</exception>
        public string GetDocumentTitle(ImportParameter importData)
        {
            // Returns null when the file has no document element, but throws when the element
            // exists and the title is missing or consists only of whitespace.
            string strText = null;
            XElement documentElt = importData.XMLDocumentHelper.GetElement("document");
            if (documentElt == null)
            {
                return strText;
            }
            XElement titleElt = importData.XMLDocumentHelper.GetElement(documentElt, "title");
            if (titleElt != null)
            {
                strText = titleElt.Value;
            }

            //Title is mandatory
            if (String.IsNullOrEmpty(strText) || String.IsNullOrWhiteSpace(strText))
            {
                throw new Exception("The Title of Document is empty.");
            }

            return strText;
        }

        /// <summary>
        /// Refuses when any assessment exists for the OCIL id; otherwise runs
        /// RAM.DeleteQuestionnairesByOcilId. Every failure, including a malformed id string
        /// rejected by new Guid, is logged and reported as false instead of thrown.
        /// </summary>
        public bool DeleteOcilByOcilId(String ocilId)
        {
            try
            {
                AssessmentList assessments = AssessmentList.GetAllAssessmentsForOcil(ocilId);
                if (assessments.Count > 0)
                {
                    Logger.Instance.Error("{0} assessments are already created for Ocil ID: {1}", assessments.Count.ToString(), ocilId);
                    Logger.Instance.Error("Will not delete Questionnaire using Ocil ID: {0}", ocilId);
                    return false;
                }

                using (ConnectionManager<SqlConnection> connectionManager = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteQuestionnairesByOcilId", connectionManager.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@Ocil", new Guid(ocilId)).DbType = DbType.Guid;
                        cmd.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error("Unable to delete Questionnaire using Ocil ID: {0}", ocilId);
                Logger.Instance.Error(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Are the doc title existance in database.
        /// </summary>
        /// <param name="docTtile">The doc ttile.</param>
        /// <param name="docVersion">The doc version.</param>
        /// <returns></returns>
        public bool isDocTitleExistanceInDB(String docTtile, String docVersion)
        {
            // Compares title and version case-insensitively among the documents returned for the
            // title; a null list counts as no match.
            DocumentList docList = DocumentList.GetDocumentsForTitle(docTtile);
            if (docList != null)
            {
                foreach (var document in docList)
                {
                    if ((String.Compare(document.Title, docTtile, true) == 0) && (String.Compare(document.Version, docVersion, true) == 0))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks for hopping options in the OCIL file.
        /// </summary>
        /// <param name="importData">The import data.</param>
        private void CheckforHopping(ImportParameter importData)
        {
            // For OCIL XML files: any test_action_ref under test_actions whose text contains
            // "testaction" or "questionnaire" counts as hopping and stops the import. The
            // substring test is case-sensitive, and a file without test_actions passes.
            XElement testActionsElt = importData.XMLDocumentHelper.GetElement("test_actions");
            if (testActionsElt == null)
            {
                return;
            }

            bool bHopFnd = false;

            IEnumerable<XElement> testActionRefElements = null;
            testActionRefElements = importData.XMLDocumentHelper.GetDescendants(testActionsElt, "test_action_ref");

            foreach (var testActionRef in testActionRefElements)
            {
                if ((testActionRef.Value.ToString().Contains("testaction") == true) || (testActionRef.Value.ToString().Contains("questionnaire") == true))
                {
                    bHopFnd = true;
                    break;
                }
            }
            if (bHopFnd == true)
            {
                String strMsg = String.Format((@"The questionnaire contains hopping options. Cannot import the file."));
                Logger.Instance.Error(strMsg);
                throw new Exception(strMsg);
            }


        }

        /// <summary>
        /// Gets the nested questionaire.
        /// </summary>
        /// <param name="importData">The import data.</param>
        /// <param name="questionnaireElement">The questionnaire element.</param>
        /// <param name="listQuestionnaireIds">The list questionnaire ids.</param>
        private void GetNestedQuestionaire(ImportParameter importData, XElement questionnaireElement, List<string> listQuestionnaireIds)
        {
            // Depth-first walk over questionnaire references. Each test_action_ref in this
            // questionnaire's actions whose value matches the questionnaire id pattern is checked
            // against the current path; a repeat throws, otherwise the referenced questionnaire is
            // walked. Path Q1 -> Q2 with Q2 referring back to Q1 logs "Q1->Q2->Q1" and throws.
            XElement actionsElt = importData.XMLDocumentHelper.GetElement(questionnaireElement, "actions");
            if (actionsElt != null)
            {
                IEnumerable<XElement> testActionRefElements = importData.XMLDocumentHelper.GetElements(actionsElt, "test_action_ref");

                foreach (var testActionRefElement in testActionRefElements)
                {
                    string strValue = testActionRefElement.Value.ToString().Trim();
                    if ((OcilHelper.IsValidQuestionnaireValuePattern(strValue)))
                    {
                        if (listQuestionnaireIds.Contains(strValue))
                        {
                            String strMsg = String.Format((@"The questionnaire contains cyclic references. Resolve the cyclic references and then import the file."));
                            Logger.Instance.Error(strMsg);
                            // Appending the repeated id before joining puts it at both ends of the
                            // logged path.
                            listQuestionnaireIds.Add(strValue);
                            String strIds = "Cyclic ref questoinnaire ids path : " + String.Join(@"->", listQuestionnaireIds.ToArray());
                            Logger.Instance.Error(strIds);
                            throw new Exception(strMsg);
                        }
                        // Searches all questionnaire elements and takes the first with a matching
                        // id; a reference to an id that no questionnaire has is skipped.
                        XElement qusetionnairesElt = importData.XMLDocumentHelper.GetElement("questionnaires");
                        IEnumerable<XElement> qusetionnaireElements = importData.XMLDocumentHelper.GetElements(qusetionnairesElt, "questionnaire");
                        foreach (var qusetionnaireEle in qusetionnaireElements)
                        {
                            XAttribute attr = qusetionnaireEle.Attribute("id");
                            if (attr != null)
                            {
                                string strValue1 = attr.Value.ToString().Trim();
                                if (strValue1.Equals(strValue))
                                {
                                    // The path grows as the walk goes deeper and is shortened
                                    // on return, so a questionnaire reached twice along
                                    // different branches is not taken for a cycle. Each
                                    // top-level questionnaire starts with a fresh list.
                                    listQuestionnaireIds.Add(strValue);
                                    GetNestedQuestionaire(importData, qusetionnaireEle, listQuestionnaireIds);
                                    listQuestionnaireIds.RemoveAt(listQuestionnaireIds.Count - 1);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Checks for cyclic reference.
        /// </summary>
        /// <param name="importData">The import data.</param>
        private void CheckForCyclicReference(ImportParameter importData)
        {
            // Each questionnaire with an id starts its own walk, with a path that holds only
            // itself; questionnaires without an id attribute are skipped.
            XElement qnrsElt = importData.XMLDocumentHelper.GetElement("questionnaires");
            if (qnrsElt != null)
            {
                List<string> questionnaireIds = new List<string>();

                IEnumerable<XElement> qnrElements = importData.XMLDocumentHelper.GetElements(qnrsElt, "questionnaire");
                foreach (var qnrElement in qnrElements)
                {
                    XAttribute attr = qnrElement.Attribute("id");
                    if (attr != null)
                    {
                        string questionnaireId = attr.Value;
                        string isChild = "false";
                        questionnaireIds.Clear();
                        if (String.Compare(isChild, "false", true) == 0)
                        {
                            questionnaireIds.Add(questionnaireId);
                            GetNestedQuestionaire(importData, qnrElement, questionnaireIds);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Imports from OCIL file xml document.
        /// </summary>
        /// <param name="ocilXmlStream">The file representation of OCIL xml document</param>
        /// <param name="bTestActionAdded">true if there are dangling choices else false</param>
        public void ImportOCILQuestionnaire(Stream ocilXmlStream, ref bool bTestActionAdded, String CreatedBy = null, bool PublishByDefault = false, bool IsPredefined = false)
        {
            //Check for utf8 encoding
            CheckUtf8Encoding(ocilXmlStream);

            // Validation comes first: title, hopping, cycles, then ids and title. After that,
            // generator and document are imported and the OCIL is saved, and only then are
            // variables, questions, artifacts, test actions and questionnaires imported. A failure
            // in those later steps leaves the OCIL, generator and document rows already stored.
            OCILXMLDocument xmlDocument = OCILXMLDocument.NewOcilXMLDocument(ocilXmlStream);
            xmlDocument.Load();

            ImportParameter importData = new ImportParameter();
            importData.XMLDocumentHelper = xmlDocument;
            importData.CreatedBy = CreatedBy;
            // Unlike the XMLQ path, this path puts the OCIL Id on importData, where the list
            // imports receive it.
            importData.OcilId = this.Id;

            String sDocTitle = GetDocumentTitle(importData);

            //Check for Nexthop existence, if exists do not allow import
            CheckforHopping(importData);

            CheckForCyclicReference(importData);

            //Validate the ID and title coming from file
            ValidateIdsAndTitleFromFile(sDocTitle, xmlDocument, ValidateIDType.OCILXML);

            //Import Generator
            Generator generator = Generator.NewGenerator();
            generator.Import(importData);
            // Only the id of this local generator reaches the OCIL row; _generator stays null, so
            // SaveProperties does not save this instance.
            GeneratorId = generator.Id;

            Document document = Document.NewDocument();

            // Publish and predefined flags are set before document.Import is called with
            // CreatedBy.
            if (PublishByDefault)
            {
                document.Status = 1;
                document.PublishBy = CreatedBy;
                document.PublishDate = DateTime.UtcNow;
            }

            if (IsPredefined)
            {
                document.IsPredefined = 1;
            }

            //Import Document
            document.Import(importData, CreatedBy);
            // As with the generator, only the id is copied; _document stays null, so
            // SaveProperties does not save this instance.
            DocumentId = document.Id;

            //Save the document and the generator
            try
            {
                // Save runs DataPortal_Insert for this new object, which requires an admin or
                // power user and writes the OCIL row with the ids set above.
                Save();
            }
            catch (Exception e)
            {
                Logger.Instance.Error("Exception: {0}", e.Message);
                throw new Exception("Import operation failed while saving data in AM database.");
            }

            //Load the variable list from the file
            VariableList variableList = VariableList.NewVariableList();
            // The list imports run in this order: variables, questions, artifacts, test actions,
            // then questionnaires linked to this Id, all reading the same parsed file.
            variableList.Import(importData);

            //Load the question list from the file without the text variables
            QuestionList questionList = QuestionList.NewQuestionList();
            questionList.Import(importData);

            //Load the artifact list from the file
            ArtifactList artifactList = ArtifactList.NewArtifactList();
            artifactList.Import(importData);

            //Load the testaction list from the file
            TestActionList testActionList = TestActionList.NewTestActionList();
            testActionList.Import(importData);

            //Load the Questionnaire List from the file
            QuestionnaireList questionnaireList = QuestionnaireList.NewQuestionnaireList();
            questionnaireList.Import(importData, this.Id);

            // Reloads the stored OCIL and adds conditions for choices that have none; the result
            // is passed back through the ref flag.
            bTestActionAdded = ValidateOCILElements();
        }
        /// <summary>
        /// Validates the OCIL elements.
        /// </summary>
        /// <returns></returns>
        private bool ValidateOCILElements()
        {
            bool bDanglingChoicesTestActionAdded = AddDataForDanglingChoices();
            return bDanglingChoicesTestActionAdded;
        }

        /// <summary>
        /// Adds the data for dangling choices.
        /// </summary>
        /// <returns></returns>
        private bool AddDataForDanglingChoices()
        {
            // Works on a fresh object fetched by DocumentId, so it sees the questionnaires the
            // list imports stored rather than this object's in-memory state.
            DocumentIDCriteria documentIDCriteria = new DocumentIDCriteria(this.DocumentId);
            OCIL ocil = GetOCIL(documentIDCriteria);
            bool bTestActionAdded = false;
            LoadQuestionniares(ocil.QuestionnaireList, ref bTestActionAdded);
            return bTestActionAdded;
        }

        /// <summary>
        /// Loads the questionniares.
        /// </summary>
        /// <param name="qustionnaireList">The qustionnaire list.</param>
        /// <param name="bTestActionAdded">if set to <c>true</c> [b test action added].</param>
        //LoadQuestionniares: Recursively Load Questionnaires
        private void LoadQuestionniares(QuestionnaireList qustionnaireList, ref bool bTestActionAdded)
        {
            // Nested questionnaires are handled before the questionnaire's own questions, covering
            // the whole tree.
            foreach (Questionnaire questionnaire in qustionnaireList)
            {
                if (questionnaire.QuestionnaireList.Count > 0)
                {
                    LoadQuestionniares(questionnaire.QuestionnaireList, ref bTestActionAdded);
                }
                LoadQuesitons(questionnaire, ref bTestActionAdded);
            }
        }

        /// <summary>
        /// Loads the quesitons.
        /// </summary>
        /// <param name="qnr">The qnr.</param>
        /// <param name="bTestActionAdded">if set to <c>true</c> [b test action added].</param>
        private void LoadQuesitons(Questionnaire qnr, ref bool bTestActionAdded)
        {
            foreach (var question in qnr.QuestionList)
            {
                // Only choice questions are handled; the cast relies on a Choice type id meaning
                // the instance is a ChoiceQuestion.
                if ((question.TypeId == (byte)OcilTypes.Choice) && (question.TypeId.HasValue == true))
                {
                    AssignChoiceConditionsAndTestActions((ChoiceQuestion)question, ref bTestActionAdded);
                }
            }
        }

        /// <summary>
        /// Assigns the conditions and testactions for Choices.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="bTestActionAdded">if set to <c>true</c> [b test action added].</param>
        //AssignConditionsAndTestActions: Iterate of each Choice and check for Condition exixts in Choice question. If doesn't data create new record.
        private void AssignChoiceConditionsAndTestActions(ChoiceQuestion question, ref bool bTestActionAdded)
        {
            // Loads the test action's conditions and its test-action-to-condition map. Each choice
            // is matched to a condition by ChoiceId; a choice with none gets a new PASS
            // when_choice condition and a map row, and both lists are saved only when something
            // was added.
            ConditionList conditionList = ConditionList.GetConditionListForTestActionId(question.TestActionId);
            TestActionConditionMapList tstCndMapList = TestActionConditionMapList.GetTestActionConditionMapListForTestActionId(question.TestActionId);
            bool bMissingChoiceFound = false;
            foreach (Choice choice in question.ChoiceList)
            {
                foreach (Condition condition in conditionList)
                {
                    if (condition.ChoiceId == choice.Id)
                    {
                        choice.Condition = condition;
                        break;
                    }
                }

                //Get condition and and for missing choice create cond and assign
                if (choice.Condition == null)
                {
                    Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Warning, "Condition object does not for exist Chioce text '{0}' for Choice question id '{1}'. "
                        , choice.ChoiceText, this.Id);
                    Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Warning, " Adding Condition object for Chioce text '{0}' for Choice question id '{1}'. "
                        , choice.ChoiceText, this.Id);

                    Condition condition = conditionList.AddNew();
                    condition.ResultId = (byte)ConditionResult.PASS;
                    condition.ConditionTypeId = (byte)Conditions.when_choice;
                    condition.ChoiceId = choice.Id;
                    // A new condition is its own parent; ExportOCILQuestionnaire groups conditions
                    // by ParentConditionId, so it comes out as a group of its own.
                    condition.ParentConditionId = condition.Id;
                    TestActionConditionMap tstCndMap = tstCndMapList.AddNew();
                    tstCndMap.ConditionId = condition.Id;
                    tstCndMap.TestActionId = question.TestActionId;
                    choice.Condition = condition;
                    bMissingChoiceFound = true;
                }
            }
            if (bMissingChoiceFound == true)
            {
                Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Warning, "Saving Condition and TestAction records for chioces which are not availbale in Conditions for Question '{0}'.", this.Id);

                conditionList = conditionList.Save();
                tstCndMapList = tstCndMapList.Save();
                // The flag is only ever set to true here, so across all questions it reports
                // whether any question needed additions.
                bTestActionAdded = true;
            }
        }

        /// <summary>
        /// Imports the OCIL results.
        /// </summary>
        /// <param name="ocilXmlStream">The OCIL XML stream.</param>
        /// <param name="invitationGuid">The invitation GUID.</param>
        /// <exception cref="System.Exception"></exception>
        public void ImportOCILResults(Stream ocilXmlStream, Guid invitationGuid)
        {
            //Check for utf8 encoding
            CheckUtf8Encoding(ocilXmlStream);
            // Checks the encoding, parses the file and passes the results element with the
            // invitation guid to Result.Import; a file without a results element returns without
            // doing anything.
            OCILXMLDocument xmlDocument = OCILXMLDocument.NewOcilXMLDocument(ocilXmlStream);
            xmlDocument.Load();

            ImportParameter importData = new ImportParameter();
            importData.XMLDocumentHelper = xmlDocument;

            XElement resultsElt = importData.XMLDocumentHelper.GetElement("results");
            if (resultsElt == null)
            {
                return;
            }
            Result result = Result.NewResult();
            result.Import(importData, resultsElt, invitationGuid);
        }
        /// <summary>
        /// Validates the ids and title from file.
        /// </summary>
        /// <param name="sDocTitle">The s doc title.</param>
        /// <param name="xmlDocument">The XML document.</param>
        /// <param name="type">The type.</param>
        /// <exception cref="System.Exception">
        /// Another questionnaire with the same title and version already exists. Provide a different name or version for the questionnaire.
        /// or
        /// Invalid validation type
        /// </exception>
        private void ValidateIdsAndTitleFromFile(String sDocTitle, OCILXMLDocument xmlDocument, ValidateIDType type)
        {
            // SkipIdValidation is read from the application settings first and from the web
            // settings second. "1" or "true" in any case skips every check below; any other value,
            // or none, runs them.
            string strVal = ConfigurationManager.AppSettings["SkipIdValidation"];
            if (string.IsNullOrEmpty(strVal))
            {
                strVal = System.Web.Configuration.WebConfigurationManager.AppSettings["SkipIdValidation"];
            }

            if (string.IsNullOrEmpty(strVal))
            {
                strVal = "false";
            }

            if ((String.Compare(strVal, "1", true) == 0)
                || (String.Compare(strVal, "true", true) == 0))
            {
                Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Info, "Skipping Id & Title validation");
                return;
            }

            //Check whether another questionnaire with same title and version exists in the database
            bool bdocTitleExists = isDocTitleExistanceInDB(sDocTitle, "1");
            // The version is fixed at "1" here, so any stored document with this title and version
            // 1 blocks the import.
            if (bdocTitleExists == true)
            {
                String strMsg = String.Format((@"Another questionnaire with the same title and version already exists. Provide a different name or version for the questionnaire."));
                throw new Exception(strMsg);
            }

            Alvovio.AM.Business.FindOCILId findOCILId;
            if (type == ValidateIDType.OCILXML)
            {
                findOCILId = FindOCILId.ValidateIdForOCILXML(xmlDocument.Root.ToString());
            }
            else if (type == ValidateIDType.XMLQ)
            {
                findOCILId = FindOCILId.ValidateIdForXMLQ(xmlDocument.Root.ToString());
            }
            else
            {
                Logger.Instance.Error("Invalid validation type : '{0}' ", type);
                throw new Exception("Invalid validation type");
            }

            // Every clashing id is logged, but the message lists at most five; with seven clashes
            // the message shows five ids and the log shows all seven.
            if (findOCILId.Count > 0)
            {
                String strMsg = String.Format((@"The import operation has failed for questionnaire '{0}' as some element identifiers are already present in the CCS AM database.\n"), sDocTitle);
                Logger.Instance.Error(strMsg);
                String exists = "e.g.: ";
                int fiveCnt = 5;
                foreach (DBOCILId existingOcilId in findOCILId)
                {
                    Logger.Instance.Error("Already exists Id: '{0}' ", existingOcilId.Id);

                    if (fiveCnt > 0)
                        exists += "\n" + existingOcilId.Id + ",";
                    fiveCnt--;
                }
                // Drops the comma after the last listed id.
                exists = exists.TrimEnd(',');
                strMsg = strMsg + exists + "\n";
                strMsg += String.Format((@"For detailed information, see the CCS AM server log."));
                throw new Exception(strMsg);
            }
        }
        /// <summary>
        /// Checks the UTF8.
        /// </summary>
        /// <param name="ocilXmlStream">The file representation that needs to be checked for UTF8 format</param>
        private void CheckUtf8Encoding(Stream ocilXmlStream)
        {
            // The stream is rewound afterwards so the XML loader reads from the start; Seek throws
            // NotSupportedException on a stream that cannot seek.
            IUtf8Checker checker = new Utf8Checker();
            
            if(!checker.IsUtf8(ocilXmlStream))
            {
                throw new System.Exception("The import operation failed. The selected file is not in UTF-8 format.");
            }

            ocilXmlStream.Seek(0, System.IO.SeekOrigin.Begin);
        }
        /// <summary>
        /// Export the OCIL Questionnaire to XMl file.
        /// </summary>
        /// <param name="outFilePath">The out file path.</param>
        /// <param name="documentTitle">The name of the questionnaire.</param>
        /// <param name="docVersion">The questionnaire version.</param>
        /// <returns> an OCIL questionnaire xml file.</returns>
        public StringBuilder ExportOCILQuestionnaire(string outFilePath, String documentTitle, String docVersion)
        {
            // Writes OCIL XML into a StringBuilder from the stored records of the document that
            // matches title and version. Sections are written in this order: generator, document,
            // questionnaires, test actions, questions with choice groups, artifacts, variables.
            // The XML declaration is written by hand as a processing instruction.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = ("  ");
            settings.Encoding = System.Text.Encoding.UTF8;
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb, settings);
            writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
            String ocilNS = "http://scap.nist.gov/schema/ocil/2.0";
            String xsiNS = "http://www.w3.org/2001/XMLSchema-instance";
            // The root element ocil is placed in the OCIL 2.0 namespace, with an xsi prefix
            // declaration and a schemaLocation attribute.
            writer.WriteStartElement("ocil", ocilNS);
            writer.WriteAttributeString("xmlns", "xsi", null, xsiNS);
            writer.WriteAttributeString("schemaLocation", xsiNS, "http://scap.nist.gov/schema/ocil/2.0 http://scap.nist.gov/schema/ocil/2.0/ocil-2.0.xsd");

            Document doc = null;
            DocumentList docList = DocumentList.GetDocumentsForTitle(documentTitle);
            // The loop does not break, so the last document whose title and version match,
            // ignoring case, is used. With no match doc stays null and doc.Id throws
            // NullReferenceException.
            if (docList != null)
            {
                foreach (var document in docList)
                {
                    if ((String.Compare(document.Title, documentTitle, true) == 0) && (String.Compare(document.Version, docVersion, true) == 0))
                    {
                        doc = document;
                    }
                }
            }

            // This fetch by document id runs no document-user authorization.
            OCIL obj = GetOCIL(new OCIL.DocumentIDCriteria(doc.Id));

            Generator generator = Alvovio.AM.Business.Generator.GetGenerator(obj.GeneratorId);

            // Writing generator info
            writer.WriteStartElement("generator");
            writer.WriteStartElement("product_name");
            writer.WriteString(generator.ProductName);
            writer.WriteEndElement();
            writer.WriteStartElement("product_version");
            writer.WriteString(generator.ProductVersion);
            writer.WriteEndElement();
            // Each author gets a revision attribute, notes, name and one element per user detail,
            // named after the detail's Type; the in-memory lists are cleared once written.
            var users = generator.UserList;
            foreach (var user in users)
            {
                writer.WriteStartElement("author");
                writer.WriteAttributeString("revision", user.Revision.ToString());
                
                var notes = user.NotesList;
                foreach (var note in notes)
                {
                    writer.WriteStartElement("notes");
                    writer.WriteString(note.Note);
                    writer.WriteEndElement();
                }
                user.NotesList.Clear();

                writer.WriteStartElement("name");
                writer.WriteString(user.Name);
                writer.WriteEndElement();

                var userDetails = user.UserDetailList;
                foreach (var userDetail in userDetails)
                {
                    writer.WriteStartElement(userDetail.Type);
                    writer.WriteString(userDetail.Detail);
                    writer.WriteEndElement();
                }
                user.UserDetailList.Clear();
                writer.WriteEndElement();

            }
            users.Clear();
            writer.WriteStartElement("schema_version");

            XmlWriter tempWriter = writer;
            tempWriter.WriteString(generator.SchemaVersion.ToString());

            writer.WriteEndElement();
            writer.WriteStartElement("timestamp");

            // The stored timestamp string is parsed with the current culture and written as
            // year-month-day, T, hour:minute:second and Z, each part zero-padded, so hour 7
            // becomes 07. The XMLQ import stores this timestamp as a UTC string.
            DateTime dt = System.DateTime.Parse(generator.Timestamp);
            String strTime = String.Format("{0:0000}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}Z", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);

            writer.WriteString(strTime);
            writer.WriteEndElement();

            writer.WriteEndElement();

            //Writing document details
            writer.WriteStartElement("document");
            writer.WriteStartElement("title");
            writer.WriteString(doc.Title);
            writer.WriteEndElement();

            // Each document detail becomes an element named after its Type, such as the
            // description added by the XMLQ import.
            DocumentDetailsList docDetailList = doc.DocumentDetailsList;
            foreach (var docDetail in docDetailList)
            {
                writer.WriteStartElement(docDetail.Type);
                writer.WriteString(docDetail.Detail);
                writer.WriteEndElement();
            }
            docDetailList.Clear();
            writer.WriteEndElement();

            //Retrieving Questionnaires
            QuestionnaireList.QuestionnaireListForOcilIdCriteria qlistcriteria = new QuestionnaireList.QuestionnaireListForOcilIdCriteria();
            qlistcriteria.OcilId = obj.Id;
            QuestionnaireList questionnaireList = Alvovio.AM.Business.QuestionnaireList.GetQuestionnaireList(qlistcriteria);

            //Writing Questionnaires
            writer.WriteStartElement("questionnaires");
            foreach (var questionnaire in questionnaireList)
            {
                writer.WriteStartElement("questionnaire");
                writer.WriteAttributeString("revision", questionnaire.Revision.ToString());
                writer.WriteAttributeString("id", questionnaire.QuestionnaireId);
                // Boolean values are lowercased so they match XML's true/false spelling.
                writer.WriteAttributeString("child_only", questionnaire.ChildOnly.ToString().ToLower());
                var notes = questionnaire.NotesList;
                foreach (var note in notes)
                {
                    writer.WriteStartElement("notes");
                    writer.WriteString(note.Note);
                    writer.WriteEndElement();
                }
                notes.Clear();

                writer.WriteStartElement("title");
                if (!String.IsNullOrEmpty(questionnaire.TitleLang))
                {
                    writer.WriteAttributeString("xml", "lang", null, questionnaire.TitleLang);
                }
                writer.WriteString(questionnaire.QuestionnaireName);
                writer.WriteEndElement();

                if (!string.IsNullOrEmpty(questionnaire.Description))
                {
                    writer.WriteStartElement("description");
                    if (!string.IsNullOrEmpty(questionnaire.DescriptionLang))
                    {
                        writer.WriteAttributeString("xml", "lang", null, questionnaire.DescriptionLang);
                    }
                    writer.WriteString(questionnaire.Description);
                    writer.WriteEndElement();
                }

                ReferenceList references = questionnaire.ReferenceList;
                if (references.Count > 0)
                {
                    writer.WriteStartElement("references");
                    foreach (var reference in references)
                    {
                        writer.WriteStartElement("reference");
                        if (!string.IsNullOrEmpty(reference.Lang))
                        {
                            writer.WriteAttributeString("xml", "lang", null, reference.Lang);
                        }
                        writer.WriteAttributeString("href", reference.HRef);
                        writer.WriteString(reference.Value);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    references.Clear();
                }

                writer.WriteStartElement("actions");
                // The operation attribute is written only for AND or OR; negate is written in
                // every case, as false when the value is null or false.
                if ((questionnaire.ActionsOperationId.HasValue == true) && (questionnaire.ActionsOperationId == (byte)Operations.AND))
                {
                    writer.WriteAttributeString("operation", "AND");
                }
                else if ((questionnaire.ActionsOperationId.HasValue == true) && (questionnaire.ActionsOperationId == (byte)Operations.OR))
                {
                    writer.WriteAttributeString("operation", "OR");
                }
                if ((questionnaire.ActionsNegate.HasValue == true) && (questionnaire.ActionsNegate == true))
                {
                    writer.WriteAttributeString("negate", "true");
                }
                else
                {
                    writer.WriteAttributeString("negate", "false");
                }

                // Each mapped test action becomes a test_action_ref carrying its negate flag.
                QuestionnaireTestActionMapList qtam_list = questionnaire.QuestionnaireTestActionMapList;
                foreach (var qtam in qtam_list)
                {
                    writer.WriteStartElement("test_action_ref");

                    writer.WriteAttributeString("negate", qtam.Negate.ToString().ToLower());
                    writer.WriteString(qtam.TestActionId);

                    writer.WriteEndElement();
                }
                qtam_list.Clear();

                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            //Retrieving Testactions
            writer.WriteStartElement("test_actions");
            foreach (var questionnaire in questionnaireList)
            {
                // Test actions are fetched per questionnaire, and the element name comes from the
                // action's type.
                TestActionList tActionList = TestActionList.GetTestActionListOnQnrId(questionnaire.QuestionnaireId);
                foreach (var testAction in tActionList)
                {
                    writer.WriteStartElement(tActionList.GetTestActionName((OcilTypes)testAction.TypeId));
                    writer.WriteAttributeString("revision", testAction.Revision.ToString().ToLower());
                    writer.WriteAttributeString("question_ref", testAction.QuestionId);
                    writer.WriteAttributeString("id", testAction.Id);

                    var notes = NotesList.GetNotesListForId(testAction.Id);
                    foreach (var note in notes)
                    {
                        writer.WriteStartElement("notes");
                        writer.WriteString(note.Note);
                        writer.WriteEndElement();
                    }
                    notes.Clear();

                    if(!string.IsNullOrEmpty(testAction.Title))
                    {
                        writer.WriteStartElement("title");
                        if(!string.IsNullOrEmpty(testAction.TitleLang))
                        {
                            writer.WriteAttributeString("xml", "lang", null, testAction.TitleLang);
                        }
                        writer.WriteString(testAction.Title);
                        writer.WriteEndElement();             
                    }
                    

                    // Conditions of the test action are ordered by type, grouped by parent and
                    // written as one element per group.
                    var conditions = ConditionList.GetConditionListForTestActionId(testAction.Id);

                    ConditionList newConditions = ConditionList.NewConditionList();


                    ConditionList newConditionList = conditions.Clone();
                    int conditiontypecode = (int)Conditions.when_true;

                    bool bFnd = false;
                    // Orders the cloned conditions by type code. Each pass moves the first
                    // condition whose type equals the current code into newConditions. When a pass
                    // finds none, the code advances by one. When it reaches 11 it is set back to
                    // the first code. Lower codes therefore come out first, and within one code the
                    // stored order is kept.
                    while (newConditionList.Count > 0)
                    {
                        bFnd = false;
                        foreach (var condition in newConditionList)
                        {
                            if (condition.ConditionTypeId == conditiontypecode)
                            {
                                newConditions.Add(condition);
                                newConditionList.Remove(condition);
                                bFnd = true;
                                break;
                            }
                        }

                        if (bFnd == false)
                            conditiontypecode++;

                        if (conditiontypecode == 11)
                        {
                            conditiontypecode = (int)Conditions.when_true;
                        }
                    }

                    // Groups the ordered conditions by ParentConditionId. Only conditions whose
                    // parent id is among the fetched conditions are kept, and each group keeps the
                    // type order established above.
                    Dictionary<Guid, List<Condition>> parentChildConditions = new Dictionary<Guid, List<Condition>>();

                    foreach (var ccond in newConditions)
                    {
                        if (conditions.Contains(ccond.ParentConditionId))
                        {
                            if (parentChildConditions.ContainsKey(ccond.ParentConditionId) == false)
                            {
                                parentChildConditions.Add(ccond.ParentConditionId, new List<Condition>());
                                parentChildConditions[ccond.ParentConditionId].Add(ccond);
                            }
                            else
                            {
                                parentChildConditions[ccond.ParentConditionId].Add(ccond);
                            }

                        }
                    }

                    newConditions.Clear();

                    foreach (var pcCondKeyValuePair in parentChildConditions)
                    {
                        // The first condition of a group opens an element named for its type and
                        // writes the result and artifact refs once. Every condition in the group
                        // then adds its own value, range, pattern or choice_ref and
                        // test_action_ref inside that same element, which is closed after the
                        // group.
                        bool bFirst = true;
                        foreach (var condition in pcCondKeyValuePair.Value)
                        {

                            if (bFirst)
                            {
                                bFirst = false;
                                writer.WriteStartElement(conditions.GetConditionTypeName(condition.ConditionTypeId));
                                // var_ref is written only for when_equals conditions that name a
                                // variable.
                                if ((String.IsNullOrEmpty(condition.VariableId) == false) && ((byte)Conditions.when_equals == condition.ConditionTypeId))
                                    writer.WriteAttributeString("var_ref", condition.VariableId);

                                writer.WriteStartElement("result");
                                writer.WriteString(conditions.GetConditionResultName(condition.ResultId));
                                writer.WriteEndElement();

                                ConditionArtifactMapList conditionArtifactList = ConditionArtifactMapList.GetConditionArtifactMapList(condition.Id);
                                if (conditionArtifactList.Count > 0)
                                {
                                    writer.WriteStartElement("artifact_refs");
                                    foreach (var artifactRef in conditionArtifactList)
                                    {
                                        writer.WriteStartElement("artifact_ref");
                                        writer.WriteAttributeString("idref", artifactRef.ArtifactId);
                                        writer.WriteAttributeString("required", artifactRef.Required.ToString().ToLower());
                                        writer.WriteFullEndElement();
                                    }
                                    writer.WriteEndElement();
                                    conditionArtifactList.Clear();
                                }

                            }

                            //Check for the possible condition type like Equals, Range, Pattern and Choice
                            switch (condition.ConditionTypeId)
                            {
                                case (byte)Conditions.when_equals:
                                    writer.WriteStartElement("value");
                                    writer.WriteString(condition.EqualsValue.ToString());
                                    writer.WriteEndElement();
                                    break;
                                case (byte)Conditions.when_range:
                                    // Empty ToString results mark a missing bound; a range element
                                    // is written only when at least one bound is present, and each
                                    // bound gets inclusive and var_ref only when they have values.
                                    if (!(String.IsNullOrEmpty(condition.MinRangeValue.ToString()) && String.IsNullOrEmpty(condition.MaxRangeValue.ToString())))
                                    {
                                        writer.WriteStartElement("range");
                                        if (!(String.IsNullOrEmpty(condition.MinRangeValue.ToString())))
                                        {
                                            writer.WriteStartElement("min");
                                            if (!(String.IsNullOrEmpty(condition.MinInclusive.ToString())))
                                            {
                                                writer.WriteAttributeString("inclusive", condition.MinInclusive.ToString().ToLower());
                                            }
                                            if (!(String.IsNullOrEmpty(condition.MinRangeVariableId)))
                                            {
                                                writer.WriteAttributeString("var_ref", condition.MinRangeVariableId);
                                            }
                                            writer.WriteString(condition.MinRangeValue.ToString());
                                            writer.WriteEndElement();
                                        }
                                        if (!(String.IsNullOrEmpty(condition.MaxRangeValue.ToString())))
                                        {
                                            writer.WriteStartElement("max");
                                            if (!(String.IsNullOrEmpty(condition.MaxInclusive.ToString())))
                                            {
                                                writer.WriteAttributeString("inclusive", condition.MaxInclusive.ToString().ToLower());
                                            }
                                            if (!(String.IsNullOrEmpty(condition.MaxRangeVariableId)))
                                            {
                                                writer.WriteAttributeString("var_ref", condition.MaxRangeVariableId);
                                            }
                                            writer.WriteString(condition.MaxRangeValue.ToString());
                                            writer.WriteEndElement();
                                        }
                                        writer.WriteEndElement();
                                    }
                                    break;
                                case (byte)Conditions.when_pattern:
                                    writer.WriteStartElement("pattern");
                                    if (String.IsNullOrEmpty(condition.VariableId) == false)
                                        writer.WriteAttributeString("var_ref", condition.VariableId);
                                    writer.WriteString(condition.PatternValue);
                                    writer.WriteEndElement();
                                    break;
                                case (byte)Conditions.when_choice:
                                    writer.WriteStartElement("choice_ref");
                                    writer.WriteString(condition.ChoiceId);
                                    writer.WriteEndElement();
                                    break;
                            }
                            // A condition that refers to another test action adds a
                            // test_action_ref with its negate flag after its type-specific
                            // content.
                            if (!String.IsNullOrEmpty(condition.TestActionRef))
                            {
                                writer.WriteStartElement("test_action_ref");
                                writer.WriteAttributeString("negate", condition.Negate.ToString().ToLower());

                                writer.WriteString(condition.TestActionRef);

                                writer.WriteEndElement();
                            }
                        }
                        writer.WriteEndElement();
                    }

                    conditions.Clear();                    
                    parentChildConditions.Clear();
                    writer.WriteEndElement();
                }
                tActionList.Clear();
            }
            writer.WriteEndElement();
            questionnaireList.Clear();

            //Retrieving Questions
            QuestionList.Criteria qCriteria = new QuestionList.Criteria();
            // Questions are fetched for the whole OCIL by criteria, not per questionnaire.
            qCriteria.ocilId = obj.Id;
            QuestionList qList = QuestionList.GetQuestionListOnOcilId(qCriteria);


            writer.WriteStartElement("questions");
            foreach (var question in qList)
            {
                // TypeId.Value throws InvalidOperationException when the type id is null.
                writer.WriteStartElement(qList.GetQuestionTypeName((OcilTypes)question.TypeId.Value));

                writer.WriteAttributeString("revision", question.Revision.ToString().ToLower());

                writer.WriteAttributeString("id", question.Id);
                // Default answers are written per type: an answer id for choice questions and a
                // value for numeric, string and boolean questions.
                if (question.TypeId == (byte)OcilTypes.Choice)
                {
                    ChoiceQuestion cQuestion = (ChoiceQuestion)question;

                    if (!String.IsNullOrEmpty(cQuestion.ChoiceDefaultAnswerId))
                    {
                       writer.WriteAttributeString("default_answer_ref", cQuestion.ChoiceDefaultAnswerId);
                    }
                }
                if (question.TypeId == (byte)OcilTypes.Numeric)
                {
                    NumericQuestion nQuestion = (NumericQuestion)question;

                    if (!String.IsNullOrEmpty(nQuestion.NumericDefaultAnswer.ToString()))
                    {
                        writer.WriteAttributeString("default_answer", nQuestion.NumericDefaultAnswer.ToString());
                    }
                }
                if (question.TypeId == (byte)OcilTypes.String)
                {
                    StringQuestion sQuestion = (StringQuestion)question;

                    if (!String.IsNullOrEmpty(sQuestion.StringDefaultAnswer))
                    {
                        writer.WriteAttributeString("default_answer", sQuestion.StringDefaultAnswer);
                    }
                }
                if (question.TypeId == (byte)OcilTypes.Boolean)
                {
                    BooleanQuestion bQuestion = (BooleanQuestion)question;

                    if (!String.IsNullOrEmpty(bQuestion.BooleanDefaultAnswer.ToString()))
                    {
                        writer.WriteAttributeString("default_answer", bQuestion.BooleanDefaultAnswer.ToString().ToLower());
                    }
                    // The model is MODEL_YES_NO only for that stored model id; any other value,
                    // including null, is written as MODEL_TRUE_FALSE.
                    if ((bQuestion.BooleanModelId.HasValue == true) && (bQuestion.BooleanModelId == (byte)Model.MODEL_YES_NO))
                    {
                        writer.WriteAttributeString("model", "MODEL_YES_NO");
                    }
                    else
                    {
                        writer.WriteAttributeString("model", "MODEL_TRUE_FALSE");
                    }
                }

                var notes = question.NotesList;
                foreach (var note in notes)
                {
                    writer.WriteStartElement("notes");
                    writer.WriteString(note.Note);
                    writer.WriteEndElement();
                }
                question.NotesList.Clear();

                var qTexts = question.QuestionTextList;
                foreach (var qText in qTexts)
                {
                    writer.WriteStartElement("question_text");
                    writer.WriteString(qText.Text);
                    // Each question text is written as its text followed by one empty sub element
                    // per mapped variable.
                    QuestionTextVariableMapList qtVariables = QuestionTextVariableMapList.GetQuestionTextVariableMapList(qText.Id);
                    foreach (var variable in qtVariables)
                    {
                        writer.WriteStartElement("sub");
                        if (!String.IsNullOrEmpty(variable.VaiableId))
                        {
                            writer.WriteAttributeString("var_ref", variable.VaiableId);
                        }
                        writer.WriteEndElement();
                    }
                    qtVariables.Clear();
                    writer.WriteEndElement();
                }
                qTexts.Clear();

                Instruction instruction = question.Instruction;
                StepList steps = question.StepList;
                // Instructions are written only when the question has an instruction with a
                // non-empty title and a step list; the list may be empty, in which case only the
                // title is written.
                if (instruction != null && steps != null && !String.IsNullOrEmpty(instruction.Title))
                {
                    writer.WriteStartElement("instructions");
                    if (instruction != null)
                    {
                        writer.WriteStartElement("title");
                        if (!string.IsNullOrEmpty(instruction.TitleLang))
                        {
                            writer.WriteAttributeString("xml", "lang", null, instruction.TitleLang);
                        }
                        writer.WriteString(instruction.Title);
                        writer.WriteEndElement();
                    }
                    if (steps != null && steps.Count > 0)
                    {
                        foreach (var step in steps)
                        {
                            writer.WriteStartElement("step");
                            writer.WriteAttributeString("is_done", step.IsDone.ToString().ToLower());
                            writer.WriteAttributeString("is_required", step.IsRequired.ToString().ToLower());
                            
                            writer.WriteStartElement("description");
                            if (!string.IsNullOrEmpty(step.DescriptionLang))
                            {
                                writer.WriteAttributeString("xml", "lang", null, step.DescriptionLang);
                            }
                            writer.WriteString(step.Description);
                            writer.WriteEndElement();
                            ReferenceList recordReference = ReferenceList.GetReferenceList(step.Id.ToString());
                            foreach (var reference in recordReference)
                            {                                
                                writer.WriteStartElement("reference");
                                if (!string.IsNullOrEmpty(reference.Lang))
                                {
                                    writer.WriteAttributeString("xml", "lang", null, reference.Lang);
                                }
                                writer.WriteAttributeString("href", reference.HRef);
                                writer.WriteString(reference.Value);
                                writer.WriteEndElement();                                
                            }
                            recordReference.Clear();
                            writer.WriteEndElement();
                        }
                        steps.Clear();
                    }
                    

                    writer.WriteEndElement();
                }

                // Choice groups flagged as OCIL groups become choice_group_ref and their choices
                // are written later; the choices of all other groups are written inline under the
                // question.
                if ((question.TypeId == (byte)OcilTypes.Choice) && (question.TypeId.HasValue == true))
                {
                    QuestionChoiceGroupMapList qChoiceGroupMapList = QuestionChoiceGroupMapList.GetQuestionChoiceGroupMapList(question.Id);
                    foreach (var qChoiceGroupMapEntity in qChoiceGroupMapList)
                    {
                        ChoiceGroup choiceGroup = ChoiceGroup.GetChoiceGroup(qChoiceGroupMapEntity.ChoiceGroupId);
                        if (choiceGroup.IsOcilGroup == true)
                        {
                            writer.WriteStartElement("choice_group_ref");
                            writer.WriteString(choiceGroup.Id);
                            writer.WriteEndElement();
                            continue;
                        }

                        ChoiceList.Criteria chcriteria = new ChoiceList.Criteria();
                        chcriteria.choiceGrpId = choiceGroup.Id;
                        ChoiceList cList = ChoiceList.GetChoiceList(chcriteria);
                        foreach (var choice in cList)
                        {
                            writer.WriteStartElement("choice");
                            writer.WriteAttributeString("id", choice.Id);
                            if (!String.IsNullOrEmpty(choice.VariableId))
                            {
                                writer.WriteAttributeString("var_ref", choice.VariableId);
                            }
                            writer.WriteString(choice.ChoiceText);
                            writer.WriteEndElement();
                        }
                        cList.Clear();
                    }
                    qChoiceGroupMapList.Clear();
                }
                writer.WriteEndElement();
            }
            
            // Second pass, after all question elements but still inside questions: writes each
            // OCIL choice group mapped to a question, with its choices.
            foreach (var question in qList)
            {
                QuestionChoiceGroupMapList qChoiceGroupMapList = QuestionChoiceGroupMapList.GetQuestionChoiceGroupMapList(question.Id);
                foreach (var qChoiceGroupMapEntity in qChoiceGroupMapList)
                {
                    ChoiceGroup choiceGroup = ChoiceGroup.GetChoiceGroup(qChoiceGroupMapEntity.ChoiceGroupId);
                    if (choiceGroup.IsOcilGroup == true)
                    {
                        writer.WriteStartElement("choice_group");
                        writer.WriteAttributeString("id", choiceGroup.Id);

                        ChoiceList.Criteria chcriteria = new ChoiceList.Criteria();
                        chcriteria.choiceGrpId = choiceGroup.Id;
                        ChoiceList cList = ChoiceList.GetChoiceList(chcriteria);
                        foreach (var choice in cList)
                        {
                            writer.WriteStartElement("choice");
                            writer.WriteAttributeString("id", choice.Id);
                            writer.WriteString(choice.ChoiceText);
                            writer.WriteEndElement();
                        }
                        cList.Clear();
                        writer.WriteEndElement();
                    }
                }
                qChoiceGroupMapList.Clear();                
            }

            qList.Clear();
            writer.WriteEndElement();

            //Retrieving Artifacts 
            ArtifactList aList = ArtifactList.GetArtifactList(obj.Id);
            // The artifacts section is written only when the OCIL has artifacts.
            if (aList.Count > 0)
            {                
                writer.WriteStartElement("artifacts");
                foreach (var artifact in aList)
                {
                    writer.WriteStartElement("artifact");
                    writer.WriteAttributeString("revision", artifact.Revision.ToString());

                    writer.WriteAttributeString("id", artifact.Id);
                    writer.WriteAttributeString("persistent", artifact.Persistent.ToString().ToLower());

                    var notes = NotesList.GetNotesListForId(artifact.Id);
                    foreach (var note in notes)
                    {
                        writer.WriteStartElement("notes");
                        writer.WriteString(note.Note);
                        writer.WriteEndElement();
                    }
                    notes.Clear();
                    writer.WriteStartElement("title");
                    if (!string.IsNullOrEmpty(artifact.TitleLang))
                    {
                        writer.WriteAttributeString("xml", "lang", null, artifact.TitleLang);
                    }
                    writer.WriteString(artifact.Title);
                    writer.WriteEndElement();

                    writer.WriteStartElement("description");
                    if (!string.IsNullOrEmpty(artifact.DescriptionLang))
                    {
                        writer.WriteAttributeString("xml", "lang", null, artifact.DescriptionLang);
                    }
                    writer.WriteString(artifact.Description);
                    writer.WriteEndElement();

                    writer.WriteEndElement();

                }
                aList.Clear();
                writer.WriteEndElement();
            }

            //Retrieving Variables
            VariableList vList = VariableList.GetVariableList(obj.Id);
            // Variables are written only when present; the element name comes from the variable
            // type and the datatype attribute from the data type list, both fetched once before
            // the loop.
            if (vList.Count > 0)
            {
                writer.WriteStartElement("variables");

                VariableTypeList varTypeList = VariableTypeList.GetVariableTypeList();
                VariableDataTypeList varDataTypeList = VariableDataTypeList.GetVariableDataTypeList();

                foreach (var variable in vList)
                {
                    String varType = VariableList.GetVariableTypeName(varTypeList, variable.VariableTypeId);
                    String varDataType = VariableList.GetVariableDataType(varDataTypeList, variable.DataTypeId);
                    writer.WriteStartElement(varType);
                    writer.WriteAttributeString("revision", variable.Revision.ToString());

                    writer.WriteAttributeString("id", variable.Id);
                    writer.WriteAttributeString("datatype", varDataType);
                    if (!String.IsNullOrEmpty(variable.QuestionId))
                    {
                        writer.WriteAttributeString("question_ref", variable.QuestionId);
                    }

                    var variableNotes = NotesList.GetNotesListForId(variable.Id);
                    if (variableNotes.Count > 0)
                    {
                        foreach (var note in variableNotes)
                        {
                            writer.WriteStartElement("notes");
                            writer.WriteString(note.Note);
                            writer.WriteEndElement();
                        }
                        variableNotes.Clear();
                    }

                    if (!String.IsNullOrEmpty(variable.Description))
                    {
                        writer.WriteStartElement("description");
                        if (!String.IsNullOrEmpty(variable.DescriptionLang))
                        {
                            writer.WriteAttributeString("xml", "lang", null, variable.DescriptionLang);
                        }
                        writer.WriteString(variable.Description);
                        writer.WriteEndElement();
                    }

                    if (!String.IsNullOrEmpty(variable.Value))
                    {
                        writer.WriteStartElement("value");
                        writer.WriteString(variable.Value);
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();

                }
                vList.Clear();
                varTypeList.Clear();
                varDataTypeList.Clear();
                writer.WriteEndElement();
            }

            // Close flushes the writer into sb, and the caller receives the finished text.
            writer.Close();
            return sb;
        }
        /// <summary>
        /// Copies the specified document title.
        /// </summary>
        /// <param name="DocumentTitle">The document title.</param>
        /// <returns></returns>
        public OCIL Copy(string DocumentTitle = null)
        {
            // Builds an unsaved OCIL: document and generator are copied through the private
            // setters, which also set the ids; weight rows are re-added; each first-level
            // questionnaire is copied under the new Id with link rows for it and all its
            // descendants.
            OCIL copiedOcil = NewOCIL();
            copiedOcil.Document = this.Document.Copy(DocumentTitle);
            copiedOcil.Generator = this.Generator.Copy();
            // Drops the six default rows seeded by NewOCIL before copying this OCIL's weight rows.
            copiedOcil.WeightSystemList.Clear();

            foreach (var weightSystem in this.WeightSystemList)
            {
                copiedOcil.AddSeverityValues(weightSystem.WeightSysName, weightSystem.Description, weightSystem.WeightColor, weightSystem.TextColor, weightSystem.Value, weightSystem.WeightTypeId);
            }

            Questionnaire qnrRetVal;
            List<string> qnrids;
            foreach (var qnr in this.QuestionnaireList)
            {
                qnrRetVal = qnr.Copy(copiedOcil.Id);
                qnrRetVal.OcilId = copiedOcil.Id;
                copiedOcil.QuestionnaireList.Add(qnrRetVal);
                copiedOcil.AddQuestonnaireRef(qnrRetVal.QuestionnaireId);
                // GetAllChildQnrList fills the list with the ids of the copy's descendants, and
                // each one gets a link row in the copied OCIL.
                qnrids = new List<string>();
                qnrRetVal.GetAllChildQnrList(qnrids);
                foreach (var qId in qnrids)
                {
                    copiedOcil.AddQuestonnaireRef(qId);
                }

            }
            return copiedOcil;
        }
        #endregion

        #region Private methods and inner classes

        /// <summary>
        /// A pending hop: the question, the answer text (or condition Id for string questions) that
        /// hops, and the target's sequenced question id.
        /// </summary>
        [Serializable]
        internal class QuestionAnsHopRef
        {
            public Question question;
            public string strQuesAns;
            public string strHopRef;
        }

        /// <summary>
        /// Pairs a question id with a test action id as two plain string fields.
        /// </summary>
        [Serializable]
        internal class QuestionNTestActionId
        {
            public string strQuesId;
            public string strTestActionId;
        }

        #endregion
        /// <summary>
        /// Represents the criteria for a OCIL search
        /// </summary>
        [Serializable]
        public class DocumentIDCriteria
        {
            /// <summary>
            /// Set only by the constructor and exposed read-only; GetOCIL rejects a criteria whose
            /// value is Guid.Empty.
            /// </summary>
            private Guid documentID;
      
            /// <summary>
            /// Property for Document Id
            /// </summary>
            public Guid DocumentID
            {
                 get
                {
                    return documentID;
                }
       
            }
      
            /// <summary>
            /// The criteria takes its document id at construction because DocumentID has no setter.
            /// </summary>
            public DocumentIDCriteria(Guid documentID)
            {
                this.documentID = documentID;
            }       
        }
    }
}
