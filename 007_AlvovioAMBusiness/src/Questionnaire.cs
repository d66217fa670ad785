/*
 * Holds one questionnaire as a child business object: registered properties carry its scalar
 * fields, and five backing fields hold child collections of questions, sub-questionnaires,
 * test-action maps, notes and references. On first read, four of these collections are created
 * empty for a new object or fetched by QuestionnaireId otherwise, while the map list is fetched
 * only if AddTestActionRef has not already created one. The add and remove methods edit those
 * collections and keep the map list in step, with one map entry per question or sub-questionnaire.
 * Copy builds a new, unsaved questionnaire tree recursively. Child_Insert and Child_Update write
 * this row through stored procedures and then call SaveProperties, which saves every collection
 * that has been created, and Child_DeleteSelf saves the collections before it deletes the row.
 */
using System.Xml.Linq;
using Csla;
using Csla.Rules;
using Alvovio.AM.Util;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlClient;
using Csla.Data;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Questionnaire business object.
    /// </summary>
    [Serializable]
    public  class Questionnaire : BusinessBase<Questionnaire>
    {

        #region Business Methods

        /// <summary>
        /// Maintains metadata about <see cref="QuestionnaireNameWithReferenceId"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> QuestionnaireNameWithReferenceIdProperty = RegisterProperty<string>(p => p.QuestionnaireNameWithReferenceId, "QuestionnaireNameWithReferenceId");

        /// <summary>
        /// Gets the questionnaire name prefixed with the reference id.
        /// </summary>
        /// <value>The questionnaire name with its reference id.</value>
        public string QuestionnaireNameWithReferenceId
        {
            // Computed and read-only, with no backing field of its own. A non-empty ReferenceId is
            // joined to the name by one space, so "R1" and "Access" give "R1 Access". A null or
            // empty ReferenceId returns the bare name.
            get
            {
                // Read once into a local, so the test and the concatenation use the same value.
                string strRefId = ReferenceId;
                if (!string.IsNullOrEmpty(strRefId))
                {
                    return (strRefId  +" "+ QuestionnaireName);
                }
                // Both branches read the same QuestionnaireName value, one through the public
                // property and one through GetProperty.
                return GetProperty(QuestionnaireNameProperty);
            }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ReferenceId"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> ReferenceIdProperty = RegisterProperty<string>(p => p.ReferenceId, "ReferenceId");

        /// <summary>
        /// Gets or sets the reference id.
        /// </summary>
        /// <value>The reference id.</value>
        public string ReferenceId
        {
            // Used as the prefix of QuestionnaireNameWithReferenceId and persisted as
            // @ReferenceId, which is sent as DBNull when null.
            get { return GetProperty(ReferenceIdProperty); }
            // Changing it changes QuestionnaireNameWithReferenceId on the next read, because that
            // value is never cached.
            set { SetProperty(ReferenceIdProperty, value); }
        }


		/// <summary>
		/// Backing field for the sub-questionnaire list. It stays null until QuestionnaireList is
		/// first read or Copy sets it, and SaveProperties skips it while it is null.
		/// </summary>
		private QuestionnaireList _questionnaireList;
        /// <summary>
        /// Backing field for the test-action map list. Unlike the other collections,
        /// AddTestActionRef can create it before the property getter runs, and the getter then
        /// keeps that instance instead of fetching.
        /// </summary>
        private QuestionnaireTestActionMapList _qrTestActionMapList;

        /// <summary>
        /// Maintains metadata about <see cref="QuestionList"/> property.
        /// </summary>
        public static readonly PropertyInfo<QuestionList> QuestionListProperty =
            RegisterProperty<QuestionList>(new PropertyInfo<QuestionList>("QuestionList Object"));

        /// <summary>
        /// Backing field for the question list. Whatever instance it holds is what SaveProperties
        /// saves, and Save's result is written back into it.
        /// </summary>
        private QuestionList _quesitonList;

        /// <summary>
        /// Gets or sets the QuestionList
        /// </summary>
        /// <value>The QuestionList value.</value>
        public QuestionList QuestionList
        {
            // Lazy load, guarded by the field manager rather than by a null test, so the list is
            // created or fetched only once per object.
            get
            {
                // FieldExists stays false until LoadProperty below has run once for this property,
                // even if the backing field was assigned directly.
                if (!FieldManager.FieldExists(QuestionListProperty))
                {// create, childonly case
                    // A new questionnaire has no stored questions, so it gets an empty list and no
                    // database call is made.
                    if (IsNew)
                    {//ok if we are adding new ones
                        _quesitonList = QuestionList.NewQuestionList();
                    }
                    else
                    {// fetch scenario
                        // An existing questionnaire loads its questions keyed by QuestionnaireId,
                        // so QuestionnaireId must be set before the first read.
                        _quesitonList = QuestionList.GetQuestionListForQuestionnaire(QuestionnaireId);
                    }
                    // LoadProperty hands the list to the field manager without marking this object
                    // dirty, and it makes FieldExists true so later reads skip the fetch.
                    LoadProperty(QuestionListProperty, _quesitonList);
                }
                // Returns the backing field, which SaveProperties may later replace with the
                // instance returned by Save.
                return _quesitonList;
            }
        }
        /// <summary>
        /// Maintains metadata about <see cref="QuestionnaireListProperty"/> property.
        /// </summary>
        public static readonly PropertyInfo<QuestionnaireList> QuestionnaireListProperty =
            RegisterProperty<QuestionnaireList>(new PropertyInfo<QuestionnaireList>("QuestionnaireListProperty Object"));
        
        /// <summary>
        /// Sub-questionnaires of this questionnaire, loaded lazily in the same way as QuestionList.
        /// </summary>
        public QuestionnaireList QuestionnaireList
        {
            get
            {
                // Checked through the field manager, so a backing field preset by Copy does not by
                // itself stop this branch from running.
                if (!FieldManager.FieldExists(QuestionnaireListProperty))
                {// create, childonly case
                    if (IsNew)
                    {//ok if we are adding new ones
                        // A new questionnaire starts with an empty sub-list, which
                        // AddChildQuestionnaire then fills through AddNew.
                        _questionnaireList = QuestionnaireList.NewQuestionnaireList();
                    }
                    else
                    {// Child list is always fetched in case of fetching master questionnaire
                        // Loads the stored children keyed by this QuestionnaireId. Each of those
                        // children loads its own sub-list the same way when it is read, so a tree
                        // is fetched one level per access.
                        _questionnaireList = QuestionnaireList.GetChildQuestionnaireList(QuestionnaireId);
                    }
                    // After this call, AddChildQuestionnaire, RemoveChildQuestionnaire and Copy
                    // all work on this single instance.
                    LoadProperty(QuestionnaireListProperty, _questionnaireList);
                }
                return _questionnaireList;
            }
        }
        /// <summary>
        /// Maintains metadata about <see cref="QuestionnaireTestActionMapList"/> property.
        /// </summary>
        public static readonly PropertyInfo<QuestionnaireTestActionMapList> QuestionnaireTestActionMapListProperty =
            RegisterProperty<QuestionnaireTestActionMapList>(new PropertyInfo<QuestionnaireTestActionMapList>("QuestionnaireTestActionMapListProperty Object"));

        /// <summary>
        /// Maps between this questionnaire and the test-action ids of its questions and
        /// sub-questionnaires.
        /// </summary>
        public QuestionnaireTestActionMapList QuestionnaireTestActionMapList
        {
            get
            {
                // Unlike the other getters, this one has no IsNew branch, so a new questionnaire
                // whose list was never created by AddTestActionRef still calls the fetch.
                if (!FieldManager.FieldExists(QuestionnaireTestActionMapListProperty))
                {
                    // If AddTestActionRef ran first, _qrTestActionMapList is already set and is
                    // kept, so its pending maps are still saved.
                    if (_qrTestActionMapList == null)
                    {
                        // Loads the stored map entries keyed by QuestionnaireId.
                        _qrTestActionMapList = QuestionnaireTestActionMapList.GetQuestionnaireTestActionMapList(QuestionnaireId);
                    }
                    // Registers whichever instance is in the field, whether it was fetched just
                    // now or created earlier by AddTestActionRef.
                    LoadProperty(QuestionnaireTestActionMapListProperty, _qrTestActionMapList);
                }
                // RemoveTestActionRef reads this property to force the load before it walks the
                // backing field.
                return _qrTestActionMapList;
            }
        }
        
        /// <summary>
        /// Maintains metadata about <see cref="NotesList"/> property.
        /// </summary>
        private NotesList _notesList;
        /// <summary>
        /// Registered through a lambda, so the property name comes from the NotesList member, not
        /// from a string literal.
        /// </summary>
        private static readonly PropertyInfo<NotesList> NotesListProperty = RegisterProperty(c => c.NotesList);
        /// <summary>
        /// Maintains metadata about <see cref="ReferenceList"/> property.
        /// </summary>
        private static readonly PropertyInfo<ReferenceList> ReferenceListProperty = RegisterProperty(c => c.ReferenceList);
        /// <summary>
        /// Backing field for the reference list, saved by SaveProperties once it has been created,
        /// fetched or assigned.
        /// </summary>
        private ReferenceList _referenceList;
        /// <summary>
        /// Gets a child instance that contains the NotesList.
        /// </summary>
        public NotesList NotesList
        {
            // Same lazy pattern as QuestionList: empty for a new object, fetched by
            // QuestionnaireId otherwise.
            get
            {
                if (!FieldManager.FieldExists(NotesListProperty))
                {
                    if (IsNew)
                    {
                        _notesList = NotesList.NewNotesList();
                    }
                    else
                    {
                        // Notes are fetched by the questionnaire id, and AddNotes stamps each new
                        // note's Id with that same value.
                        _notesList = NotesList.GetNotesListForId(QuestionnaireId);
                    }
                    LoadProperty(NotesListProperty, _notesList);
                }
                return _notesList;
            }
            // The setter lets Copy install a prepared list without ever triggering the fetch.
            set
            {
                // Both the field and the managed property are set, so the getter sees FieldExists
                // as true and returns this instance, and SaveProperties saves it.
                _notesList = value;
                LoadProperty(NotesListProperty, _notesList);
            }
        }
               
        /// <summary>
        /// Gets a child instance that contains the list of
        /// <see cref="ReferenceInfo"/>.
        /// </summary>
        /// <value>The ReferenceList list.</value>
        public ReferenceList ReferenceList
        {
            // Lazy load of the references, following the same create-or-fetch rule as NotesList.
            get
            {
                if (!FieldManager.FieldExists(ReferenceListProperty))
                {
                    if (IsNew)
                    {
                        _referenceList = ReferenceList.NewReferenceList();
                    }
                    else
                    {
                        // Fetch keyed by QuestionnaireId, so changing the id after this point does
                        // not reload the list.
                        _referenceList = ReferenceList.GetReferenceList(QuestionnaireId);
                    }
                    LoadProperty(ReferenceListProperty, _referenceList);
                }
                return _referenceList;
            }
            // Used by Copy to attach a copied list that is keyed to the clone's id.
            set
            {
                // Setting the field as well as the managed property keeps the getter and
                // SaveProperties on the same instance.
                _referenceList = value;
                LoadProperty(ReferenceListProperty, _referenceList);
            }
        }

        
        /// <summary>
        /// Maintains metadata about <see cref="OcilId"/> property.
        /// </summary>
        public static readonly PropertyInfo<Guid> OcilIdProperty = RegisterProperty<Guid>(p => p.OcilId, "OcilId");

        /// <summary>
        /// Gets an id that can uniquely identify each OCIL.
        /// </summary>
    
        public Guid OcilId
        {
            // Kept only in memory: Fetch does not load it, and the insert and update commands send
            // no parameter for it.
            get { return GetProperty(OcilIdProperty);
            }
            // Set on descendants by GetAllChildQnrList and copied onto each new note by AddNotes.
            set { SetProperty(OcilIdProperty, value);
            }
        }

        /// <summary>
        /// Maintains metadata about <see cref="QuestionnaireGUID"/> property.
        /// </summary>
        public static readonly PropertyInfo<Guid> QuestionnaireGUIDProperty = RegisterProperty<Guid>(p => p.QuestionnaireGUID, "Questionnaire GUID");

        /// <summary>
        /// Gets or sets the questionnaire GUID.
        /// </summary>
        public Guid QuestionnaireGUID
        {
            // Child_Create fills this with a new GUID, and QuestionnaireId is built from it.
            get { return GetProperty(QuestionnaireGUIDProperty); }
            // Setting it after creation does not rebuild QuestionnaireId, which keeps the value it
            // was given.
            set { SetProperty(QuestionnaireGUIDProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="QuestionnaireName"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> QuestionnaireNameProperty = RegisterProperty<string>(p => p.QuestionnaireName, "Questionnaire Name");

        /// <summary>
        /// Gets or sets the questionnaire name.
        /// </summary>
        public string QuestionnaireName
        {
            // QuestionnaireNameWithReferenceId reads this too, so it carries any change made here.
            get { return GetProperty(QuestionnaireNameProperty); }
            // AddChildQuestionnaire and Copy both set this, and Copy may take the name from its
            // optional second argument.
            set { SetProperty(QuestionnaireNameProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="QuestionnaireContent"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> QuestionnaireContentProperty = RegisterProperty<string>(p => p.QuestionnaireContent, "Questionnaire Content");

        /// <summary>
        /// Gets or sets the questionnaire content.
        /// </summary>
        public string QuestionnaireContent
        {
            // Null is sent to the database as DBNull, and Child_Create starts it as null.
            get { return GetProperty(QuestionnaireContentProperty); }
            set { SetProperty(QuestionnaireContentProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="NumberOfQuestions"/> property.
        /// </summary>
        public static readonly PropertyInfo<int?> NumberOfQuestionsProperty = RegisterProperty<int?>(p => p.NumberOfQuestions, "Number Of Questions");

        /// <summary>
        /// Gets or sets the number of questions.
        /// </summary>
        public int? NumberOfQuestions
        {
            // Nullable. AddChildQuestionnaire sets 1, and Copy carries the source value across
            // unchanged.
            get { return GetProperty(NumberOfQuestionsProperty); }
            set { SetProperty(NumberOfQuestionsProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="Keywords"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> KeywordsProperty = RegisterProperty<string>(p => p.Keywords, "Keywords");

        /// <summary>
        /// Gets or sets the keywords.
        /// </summary>
        public string Keywords
        {
            // AddChildQuestionnaire sets an empty string, which is stored as such because only
            // null becomes DBNull.
            get { return GetProperty(KeywordsProperty); }
            set { SetProperty(KeywordsProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="Comments"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> CommentsProperty = RegisterProperty<string>(p => p.Comments, "Comments");

        /// <summary>
        /// Gets or sets the comments.
        /// </summary>
        public string Comments
        {
            // Follows the same null and empty rules as Keywords.
            get { return GetProperty(CommentsProperty); }
            set { SetProperty(CommentsProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="CreatedDate"/> property.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> CreatedDateProperty = RegisterProperty<SmartDate>(p => p.CreatedDate, "Created Date");

        /// <summary>
        /// Gets or sets the created date.
        /// </summary>
        public string CreatedDate
        {
            // Stored as a SmartDate but exposed as a string. The getter formats the date, and the
            // setter parses strings such as DateTime.UtcNow.ToString().
            get { return GetPropertyConvert<SmartDate, string>(CreatedDateProperty); }
            // The parse goes through SetPropertyConvert, so the value passes through the SmartDate
            // conversion before rules run.
            set { SetPropertyConvert<SmartDate, string>(CreatedDateProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="CreatedBy"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(p => p.CreatedBy, "Created By");

        /// <summary>
        /// Gets or sets the creator.
        /// </summary>
        public string CreatedBy
        {
            // Copy carries this across from the source, while the dates on the copy are reset.
            get { return GetProperty(CreatedByProperty); }
            set { SetProperty(CreatedByProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ModifiedDate"/> property.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ModifiedDateProperty = RegisterProperty<SmartDate>(p => p.ModifiedDate, "Modified Date");

        /// <summary>
        /// Gets or sets the modified date.
        /// </summary>
        public string ModifiedDate
        {
            // Has the same string-over-SmartDate shape as CreatedDate. An empty SmartDate is sent
            // to the database as its DBValue.
            get { return GetPropertyConvert<SmartDate, string>(ModifiedDateProperty); }
            set { SetPropertyConvert<SmartDate, string>(ModifiedDateProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ModifiedBy"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> ModifiedByProperty = RegisterProperty<string>(p => p.ModifiedBy, "Modified By");

        /// <summary>
        /// Gets or sets the last modifier.
        /// </summary>
        public string ModifiedBy
        {
            // AddChildQuestionnaire sets this to the creator passed in.
            get { return GetProperty(ModifiedByProperty); }
            set { SetProperty(ModifiedByProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="EnableCert"/> property.
        /// </summary>
        public static readonly PropertyInfo<bool?> EnableCertProperty = RegisterProperty<bool?>(p => p.EnableCert, "Enable Cert");

        /// <summary>
        /// Gets or sets whether certification is enabled.
        /// </summary>
        public bool? EnableCert
        {
            // Nullable three-state flag. AddChildQuestionnaire sets true, and null is stored as
            // DBNull.
            get { return GetProperty(EnableCertProperty); }
            set { SetProperty(EnableCertProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="Randomize"/> property.
        /// </summary>
        public static readonly PropertyInfo<bool?> RandomizeProperty = RegisterProperty<bool?>(p => p.Randomize, "Randomize");

        /// <summary>
        /// Gets or sets whether the questions are randomized.
        /// </summary>
        public bool? Randomize
        {
            // AddChildQuestionnaire sets false.
            get { return GetProperty(RandomizeProperty); }
            set { SetProperty(RandomizeProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="QuestionnaireId"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> QuestionnaireIdProperty = RegisterProperty<string>(p => p.QuestionnaireId, "Questionnaire Id");

        /// <summary>
        /// Gets or sets the questionnaire id.
        /// </summary>
        public string QuestionnaireId
        {
            // Key for every child fetch, for new map entries, for notes and for the delete
            // procedures.
            get { return GetProperty(QuestionnaireIdProperty); }
            // Changing it after a child collection has been loaded does not reload that
            // collection, and map entries that already exist keep the old id.
            set { SetProperty(QuestionnaireIdProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ChildOnly"/> property.
        /// </summary>
        public static readonly PropertyInfo<bool?> ChildOnlyProperty = RegisterProperty<bool?>(p => p.ChildOnly, "Child Only");

        /// <summary>
        /// Gets or sets whether the questionnaire is a child only.
        /// </summary>
        public bool? ChildOnly
        {
            // AddChildQuestionnaire sets this to true on every sub-questionnaire it creates.
            get { return GetProperty(ChildOnlyProperty); }
            set { SetProperty(ChildOnlyProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="Description"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, "Description");

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            // Copied by Copy along with the other text fields.
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="Notes"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(p => p.Notes, "Notes");

        /// <summary>
        /// Gets or sets the notes.
        /// </summary>
        public string Notes
        {
            // A single text column, separate from the NotesList collection of note records.
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ActionsOperationId"/> property.
        /// </summary>
        public static readonly PropertyInfo<byte?> ActionsOperationIdProperty = RegisterProperty<byte?>(p => p.ActionsOperationId, "Actions Operation Id");

        /// <summary>
        /// Gets or sets the actions operation id.
        /// </summary>
        public byte? ActionsOperationId
        {
            // Child_Create sets this to 1. Fetch reads it as a nullable byte, and it is sent as
            // DbType.Byte.
            get { return GetProperty(ActionsOperationIdProperty); }
            set { SetProperty(ActionsOperationIdProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ActionsNegate"/> property.
        /// </summary>
        public static readonly PropertyInfo<bool?> ActionsNegateProperty = RegisterProperty<bool?>(p => p.ActionsNegate, "Actions Negate");

        /// <summary>
        /// Gets or sets whether the actions are negated.
        /// </summary>
        public bool? ActionsNegate
        {
            // Child_Create sets false, and null is stored as DBNull.
            get { return GetProperty(ActionsNegateProperty); }
            set { SetProperty(ActionsNegateProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="TitleLang"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> TitleLangProperty = RegisterProperty<string>(p => p.TitleLang, "Title Lang");

        /// <summary>
        /// Gets or sets the title language.
        /// </summary>
        public string TitleLang
        {
            // Copied by Copy and stored as DBNull when null.
            get { return GetProperty(TitleLangProperty); }
            set { SetProperty(TitleLangProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="DescriptionLang"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> DescriptionLangProperty = RegisterProperty<string>(p => p.DescriptionLang, "Description Lang");

        /// <summary>
        /// Gets or sets the description language.
        /// </summary>
        public string DescriptionLang
        {
            // Follows the same rules as TitleLang.
            get { return GetProperty(DescriptionLangProperty); }
            set { SetProperty(DescriptionLangProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="Revision"/> property.
        /// </summary>
        public static readonly PropertyInfo<int?> RevisionProperty = RegisterProperty<int?>(p => p.Revision, "Revision");

        /// <summary>
        /// Gets or sets the revision.
        /// </summary>
        public int? Revision
        {
            // Child_Create loads 0, so a new object never starts with null here.
            get { return GetProperty(RevisionProperty); }
            set { SetProperty(RevisionProperty, value); }
        }

        /// <summary>
        /// Adds the new boolean question.
        /// </summary>
        /// <returns></returns>
        public BooleanQuestion AddNewBooleanQuestion(string strQuestionText, string strReferenceId, Guid ocilGuid, string strQuestionId = null)
        {
            // The question list creates the question, which is read lazily here, so a persisted
            // questionnaire fetches its questions first. The question must exist before its
            // TestActionId can be read.
            BooleanQuestion question = this.QuestionList.AddNewBooleanQuestion(strQuestionText, strReferenceId, ocilGuid, strQuestionId);
            // Adds a map entry flagged as a question, keyed by the question's TestActionId, so
            // RemoveQuestion can find it again later.
            AddTestActionRef(question.TestActionId, false);
            return question;
        }
        /// <summary>
        /// Adds the new string question.
        /// </summary>
        /// <returns></returns>
        public StringQuestion AddNewStringQuestion(string strQuestionText, string strReferenceId, Guid ocilGuid, string strQuestionId = null)
        {
            // Same flow as AddNewBooleanQuestion, except the string question comes from the list's
            // own factory.
            StringQuestion question = this.QuestionList.AddNewStringQuestion(strQuestionText, strReferenceId, ocilGuid, strQuestionId);
            // One map entry is added per question, and no duplicate check is made.
            AddTestActionRef(question.TestActionId, false);
            return question;
        }
        /// <summary>
        /// Adds the new numeric question.
        /// </summary>
        /// <returns></returns>
        public NumericQuestion AddNewNumericQuestion(string strQuestionText, string strReferenceId, Guid ocilGuid, string strQuestionId = null)
        {
            // Numeric variant of the same add-then-map sequence.
            NumericQuestion question = this.QuestionList.AddNewNumericQuestion(strQuestionText, strReferenceId, ocilGuid, strQuestionId);
            AddTestActionRef(question.TestActionId, false);
            return question;
        }
        /// <summary>
        /// Adds the new choice question.
        /// </summary>
        /// <returns></returns>
        public ChoiceQuestion AddNewChoiceQuestion(string strQuestionText, string strReferenceId, Guid ocilGuid, string strQuestionId = null)
        {
            // Choice variant. The map entry relies on the TestActionId that the question list
            // assigned.
            ChoiceQuestion question = this.QuestionList.AddNewChoiceQuestion(strQuestionText, strReferenceId, ocilGuid, strQuestionId);
            AddTestActionRef(question.TestActionId, false);
            return question;
        }
		/// <summary>
        /// Adds the child questionnaire.
        /// </summary>
        /// <param name="strQuestionnaireName">Name of the questionnaire.</param>
        /// <param name="strRefId">The refId.</param>
        /// <param name="strCreatedBy">The created by.</param>
        /// <returns></returns>
        public Questionnaire AddChildQuestionnaire(string strQuestionnaireName, string strRefId,
            string strCreatedBy, string strQuestionnaireId = null)
        {
            // AddNew creates the child through the list, and the child already carries a generated
            // QuestionnaireId from Child_Create.
            Questionnaire childNaire = this.QuestionnaireList.AddNew();
            // Only null keeps the generated id, so an empty string would replace it.
            if (strQuestionnaireId != null)
            {
                childNaire.QuestionnaireId = strQuestionnaireId;
            }
            //Initialize the new Qnr object
            childNaire.QuestionnaireName = strQuestionnaireName;
            childNaire.ReferenceId = strRefId;
            childNaire.CreatedBy = strCreatedBy;
            // Formatted with the current culture and parsed back by the SmartDate conversion in
            // CreatedDate's setter.
            childNaire.CreatedDate = DateTime.UtcNow.ToString();
            childNaire.ModifiedBy = strCreatedBy;
            childNaire.ModifiedDate = DateTime.UtcNow.ToString();
            // These defaults apply only to children created here. Copy keeps the source values
            // instead.
            childNaire.EnableCert = true;
            childNaire.Randomize = false;
            childNaire.NumberOfQuestions = 1;
            childNaire.Keywords = "";
            childNaire.Comments = "";
            // Marks this questionnaire as one that lives under a parent.
            childNaire.ChildOnly = true;
            
            // Runs after any id override, so the map entry carries the id the child will be saved
            // with. The flag true marks it as a questionnaire entry.
            AddTestActionRef(childNaire.QuestionnaireId, true);
            return childNaire;
        }

        /// <summary>
        /// Removes the child questionnaire along with its children.
        /// </summary>
        /// <param name="qnr">The child questionnaire.</param>
        public void RemoveChildQuestionnaire(Questionnaire qnr)
        {
            // Reading the property here also triggers the lazy load of the sub-list.
            if (this.QuestionnaireList == null)
            { 
                return; 
            }
            // Now iterate the list - until we find the match..
            foreach (Questionnaire subQnr in this.QuestionnaireList)
            {
                // Matches the sub-questionnaire by QuestionnaireId, not by reference, so a
                // separately fetched instance with the same id still matches.
                if (String.Compare(qnr.QuestionnaireId, subQnr.QuestionnaireId) == 0)
                {
                    //Found the node to be deleted. Delete his children as well
                    if (subQnr.QuestionList != null)
                    {
                        // Loops over a clone, because RemoveQuestion removes from the live list
                        // and changing a list while it is enumerated throws.
                        QuestionList quesList = subQnr.QuestionList.Clone();
                        foreach (Question quesToDelete in quesList)
                        {
                            foreach (Question ques in subQnr.QuestionList)
                            {
                                // Finds the live instance that has the clone's Id, so the removal
                                // acts on the object the list actually holds.
                                if (String.Compare(ques.Id, quesToDelete.Id) == 0)
                                {
                                    //Indeed the same question found - delete!
                                    subQnr.RemoveQuestion(ques);
                                    // Leaves the inner loop right after the removal, before the
                                    // changed list is enumerated again.
                                    break;
                                }
                            }
                        }
                    }// Delete all sub- nodes
                    // The questions are gone by now, so this call mainly removes nested
                    // sub-questionnaires, depth first.
                    subQnr.RemoveAllChildQuesNQnrs();
                    // Removes the child from this list by id once its subtree is empty.
                    this.QuestionnaireList.Remove(subQnr.QuestionnaireId);
                    // Stops the outer loop, whose list has just been modified.
                    break;
                }
            }
            // Runs whether or not a match was found, and drops the first questionnaire map entry
            // whose TestActionId equals the child's id.
            RemoveTestActionRef(qnr.QuestionnaireId, true);
        }

        /// <summary>
        /// Creates an empty map list instead of fetching one. Each call appends one entry and does
        /// not check for duplicates.
        /// </summary>
        public void AddTestActionRef(string strTestActionId, bool isQuestionnaire)
        {
            if (_qrTestActionMapList == null)
            {
                // If no map list exists yet, this empty one becomes the list, and the
                // QuestionnaireTestActionMapList getter later registers it instead of fetching.
                _qrTestActionMapList = QuestionnaireTestActionMapList.NewQuestionnaireTestActionMapList();
            }
            QuestionnaireTestActionMap childTA = _qrTestActionMapList.AddNew();
            // Stamps the entry with the current QuestionnaireId, so a later change to the id does
            // not reach entries that already exist.
            childTA.QuestionnaireId = this.QuestionnaireId;
            childTA.TestActionId = strTestActionId;
            childTA.IsQuestionnaire = isQuestionnaire;
        }

        /// <summary>
        /// Removes at most one entry, the first whose TestActionId equals strId. The flag picks
        /// which Remove overload is used.
        /// </summary>
        public void RemoveTestActionRef(string strId, bool isQuestionnaire)
        {
            // The lazy getter loads the stored maps if no map list was created or assigned yet.
            if (QuestionnaireTestActionMapList == null)
            { return; }

            // Walks the backing field, which the property read above has just filled.
            foreach (QuestionnaireTestActionMap qaMap in _qrTestActionMapList)
            {
                if (!isQuestionnaire)
                {
                    // Question entries are matched on TestActionId alone and removed by object
                    // reference.
                    if (String.Compare(qaMap.TestActionId, strId) == 0)
                    {
                        //Found the node to be deleted. 
                        _qrTestActionMapList.Remove(qaMap);
                        // The break is required, because the list was modified inside the foreach.
                        break;
                    }
                }
                else
                {
                    if (isQuestionnaire && (String.Compare(qaMap.TestActionId, strId) == 0))
                    {
                        // Questionnaire entries are removed through the overload keyed by the
                        // questionnaire id and test-action id pair.
                        _qrTestActionMapList.Remove(qaMap.QuestionnaireId, qaMap.TestActionId);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Get the question based on a question Id
        /// </summary>
        /// <param name="strQuestionId"></param>
        /// <returns></returns>
        public Question GetQuestion(string strQuestionId)
        {
            // Delegates to the lazily loaded question list.
            return this.QuestionList.GetQuestion(strQuestionId);
        }
        /// <summary>
        /// Get the questionnaire based on a questionnaire Id
        /// </summary>
        /// <param name="strQuestionnaireId"></param>
        /// <returns></returns>
        public Questionnaire GetQuestionnaire(string strQuestionnaireId)
        {
            // Looks only in this questionnaire's direct sub-list, as the list method does not
            // search deeper.
            return this.QuestionnaireList.GetQuestionnaire(strQuestionnaireId);
        }
        /// <summary>
        /// Remove Question...
        /// </summary>
        /// <param name="question"></param>
        public void RemoveQuestion(Question question)
        {
            // Clears the question's text and test action first, then drops it from the list by Id,
            // then removes its map entry. The question object still holds TestActionId after it
            // leaves the list.
            question.RemoveQuestionText();
            question.RemoveTestAction();
            this.QuestionList.Remove(question.Id);
            RemoveTestActionRef(question.TestActionId, false);
        }
        /// <summary>
        /// Remove all the sub-questions and sub-questionnaires recursively
        /// </summary>
        public void RemoveAllChildQuesNQnrs()
        {
            // Snapshots the questions, because RemoveQuestion changes QuestionList during the
            // loop.
            List<Question> tempQuesList = new List<Question>();
            // Get all questions
            foreach (Question ques in this.QuestionList)
            {
                tempQuesList.Add(ques);
            }
            // Remove the Qns fist...
            foreach (Question ques in tempQuesList)
            {
                // Each removal also drops that question's map entry.
                RemoveQuestion(ques);
            }
            // Snapshots the sub-questionnaires for the same reason.
            List<Questionnaire> tempQnrList = new List<Questionnaire>();
            // Get all questionnaires
            foreach (Questionnaire qnr in this.QuestionnaireList)
            {
                tempQnrList.Add(qnr);
            }
            // Remove the sub questionnaires recursively
            foreach (Questionnaire qnr in tempQnrList)
            {
                // Empties each child first, which loads its lists if they are not yet loaded, and
                // only then removes it from this list. Map entries for the sub-questionnaires are
                // not touched here.
                qnr.RemoveAllChildQuesNQnrs();
                this.QuestionnaireList.Remove(qnr.QuestionnaireId);
            }

        }
        /// <summary>
        /// Add a note blob to the notesList
        /// </summary>
        /// <param name="strNotes"></param>
        /// <param name="strCreatedBy"></param>
        /// <param name="strModifiedBy"></param>
        public void AddNotes(string strNotes, string strCreatedBy, string strModifiedBy)
        {
            // Null or empty text is logged at error level and ignored, and no exception is thrown.
            if (string.IsNullOrEmpty(strNotes))
            { 
                Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Error, "parameter 'Notes' is empty.");
                return;
            }
            // Adds to the lazily loaded NotesList, so a persisted questionnaire fetches its notes
            // first.
            Notes childNote = this.NotesList.AddNew();
            childNote.OcilId = this.OcilId;
            // The note's Id is this questionnaire's id, which ties the note to its owner.
            childNote.Id = this.QuestionnaireId;
            childNote.Note = strNotes;
            childNote.CreatedBy = strCreatedBy;
            // Both timestamps are taken separately from the current UTC time.
            childNote.CreatedDate = DateTime.UtcNow.ToString();
            childNote.ModifiedBy = strModifiedBy;
            childNote.ModifiedDate = DateTime.UtcNow.ToString();
        }
        /// <summary>
        /// Deep copy
        /// </summary>
        /// <param name="ocilId"></param>
        /// <returns></returns>
        public Questionnaire Copy(Guid ocilId, Questionnaire qnrObj =null)
        {
            // Create a clone;
            Questionnaire cloneQnr = NewQuestionnaire();
            // Now deep copy
            cloneQnr._questionnaireList = QuestionnaireList.NewQuestionnaireList();
            // Pre-creating an empty map list means the clone's AddTestActionRef calls add to this
            // list, and the clone's getter keeps it rather than fetching.
            cloneQnr._qrTestActionMapList = QuestionnaireTestActionMapList.NewQuestionnaireTestActionMapList();
            // The clone is new, so its question list starts empty.
            cloneQnr._quesitonList = QuestionList.NewQuestionList();
            
            // A non-empty name on qnrObj wins. For example, qnrObj named "Copy A" gives the clone
            // that name, while a null qnrObj or an empty name keeps this object's name.
            if (qnrObj != null && !string.IsNullOrEmpty(qnrObj.QuestionnaireName))
            {
                cloneQnr.QuestionnaireName = qnrObj.QuestionnaireName;
            }
            else
            {
                cloneQnr.QuestionnaireName = this.QuestionnaireName;
            }
            //Initialize the new Qnr object
            cloneQnr.ReferenceId = this.ReferenceId;
            // QuestionnaireId and QuestionnaireGUID are not copied, so the clone keeps the fresh
            // ones that Child_Create generated.
            cloneQnr.CreatedBy = this.CreatedBy;
            // The dates are reset to now, while the creator and modifier names are carried over
            // from the source.
            cloneQnr.CreatedDate = DateTime.UtcNow.ToString();
            cloneQnr.ModifiedBy = this.ModifiedBy;
            cloneQnr.ModifiedDate = DateTime.UtcNow.ToString();
            cloneQnr.EnableCert = this.EnableCert;
            cloneQnr.Randomize = this.Randomize;
            cloneQnr.NumberOfQuestions = this.NumberOfQuestions;
            cloneQnr.Keywords = this.Keywords;
            cloneQnr.Comments = this.Comments;
            cloneQnr.ChildOnly = this.ChildOnly;
            cloneQnr.Description = this.Description;
            cloneQnr.DescriptionLang = this.DescriptionLang;
            cloneQnr.TitleLang = this.TitleLang;
            // Copies the single Notes text column. The notes collection is handled separately
            // below.
            cloneQnr.Notes = Notes;
            cloneQnr.ActionsOperationId = ActionsOperationId;
            cloneQnr.ActionsNegate = ActionsNegate;
            cloneQnr.Revision = Revision;
           
            // Reading NotesList loads the source notes if needed, and they are copied keyed to the
            // clone's own id.
            cloneQnr.NotesList = NotesList.Copy(cloneQnr.QuestionnaireId);
            cloneQnr.ReferenceList = ReferenceList.Copy(cloneQnr.QuestionnaireId);

            // Copy all questions
            Question tempQuestion;
            foreach (Question ques in QuestionList)
            {
                // Each question is copied and re-stamped with the ocilId argument, and the clone
                // gets one map entry per copied question.
                tempQuestion = ques.Copy();
                tempQuestion.OcilId = ocilId;
                cloneQnr.QuestionList.Add(tempQuestion);
                cloneQnr.AddTestActionRef(tempQuestion.TestActionId, false);

            }
            // Copy all questionnaires
            Questionnaire tempQnr;
            foreach (Questionnaire qnr in QuestionnaireList)
            {
                // Recurses with ocilId only, so nested copies always keep their source names. Each
                // nested copy gets a new id, and the parent's map entry records that new id.
                tempQnr = qnr.Copy(ocilId);
                cloneQnr.QuestionnaireList.Add(tempQnr);
                cloneQnr.AddTestActionRef(tempQnr.QuestionnaireId, true);
            }
            // Now we are done - almost everything
            return cloneQnr;
        }

        /// <summary>
        /// used to get the all QuestionnaireIds for delete
        /// </summary>
        /// <returns>the QuestionnaireId in specified QuestionnaireId and all its child QuestionnaireId </returns>
        public void GetAllChildQnrList(List<String> allChildQnrList)
        {
            // Post-order walk that adds the descendants' ids before each child's own id and leaves
            // out this questionnaire. For example, A over B over C leaves the list holding C then
            // B.
            foreach (Questionnaire qnr in this.QuestionnaireList)
            {
                // Side effect: pushes this OcilId down onto every descendant as they are visited.
                qnr.OcilId=OcilId;
                qnr.GetAllChildQnrList(allChildQnrList);
                allChildQnrList.Add(qnr.QuestionnaireId);
            }

        }

        /// <summary>
        /// Runs the map delete procedure at once for the given id, outside the save cycle and apart
        /// from any pending map-list edits.
        /// </summary>
        public void DeleteTestActionMap(String questionnaireId) {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString())) {
                using (SqlCommand cm = SQLHelper.GetCommand("RAM.DeleteQuestionnaireTestActionMap", ctx.Connection)) {
                    cm.CommandType = CommandType.StoredProcedure;
                    // The id is the only parameter, and it is typed as a string.
                    cm.Parameters.AddWithValue("@Id", questionnaireId).DbType = DbType.String;
                    cm.ExecuteNonQuery();
                }
            }
        }

        #endregion


        #region Data Access

        // called to handle delete operations
        protected void DataPortal_Delete(string storedprocedure)
        {
            // The authorization helper is called before any connection is opened.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cm = SQLHelper.GetCommand(storedprocedure, ctx.Connection))
                {
                    cm.CommandType = CommandType.StoredProcedure;
                    // ReadProperty reads the id without going through property authorization.
                    string strId = ReadProperty(QuestionnaireIdProperty);
                    cm.Parameters.AddWithValue("@Id", strId).DbType = DbType.String;
                    cm.ExecuteNonQuery();
                }
            }
        }

		/// <summary>
		/// Insert a new Questionnaire object in the database.
		/// </summary>
		private void Child_Insert()
		{
            // Inserts this row first. The child collections are saved afterwards, so rows that
            // refer to this QuestionnaireId come after the parent row.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
			using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
                using (SqlCommand cm = SQLHelper.GetCommand("RAM.AddQuestionnaire", ctx.Connection))
                {
				cm.CommandType = CommandType.StoredProcedure;
                // The GUID and name are sent as they are, without a null-to-DBNull mapping.
                cm.Parameters.AddWithValue("@QuestionnaireGUID", ReadProperty(QuestionnaireGUIDProperty)).DbType = DbType.Guid;
                cm.Parameters.AddWithValue("@QuestionnaireName", ReadProperty(QuestionnaireNameProperty)).DbType = DbType.String;
                // Each nullable reference value becomes DBNull.Value when it is null, so the
                // procedure receives SQL NULL rather than a missing parameter.
                cm.Parameters.AddWithValue("@QuestionnaireContent", (ReadProperty(QuestionnaireContentProperty))== null ? (object)DBNull.Value : ReadProperty(QuestionnaireContentProperty)).DbType = DbType.String;
                // A nullable value type is unwrapped with .Value only after the null test, so an
                // empty int? becomes DBNull.
                cm.Parameters.AddWithValue("@NumberOfQuestions", (ReadProperty(NumberOfQuestionsProperty)==null) ? (object)DBNull.Value : ReadProperty(NumberOfQuestionsProperty).Value).DbType = DbType.Int32;
                cm.Parameters.AddWithValue("@Keywords", (ReadProperty(KeywordsProperty))== null ? (object)DBNull.Value : ReadProperty(KeywordsProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@Comments", (ReadProperty(CommentsProperty))== null ? (object)DBNull.Value : ReadProperty(CommentsProperty)).DbType = DbType.String;
                // SmartDate.DBValue supplies DBNull for an empty date, such as the one
                // Child_Create sets.
                cm.Parameters.AddWithValue("@CreatedDate",  ReadProperty(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                cm.Parameters.AddWithValue("@CreatedBy", (ReadProperty(CreatedByProperty))== null ? (object)DBNull.Value : ReadProperty(CreatedByProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@ModifiedDate",  ReadProperty(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;
                cm.Parameters.AddWithValue("@ModifiedBy", (ReadProperty(ModifiedByProperty))== null ? (object)DBNull.Value : ReadProperty(ModifiedByProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@EnableCert", (ReadProperty(EnableCertProperty)==null) ? (object)DBNull.Value : ReadProperty(EnableCertProperty).Value).DbType = DbType.Boolean;
                cm.Parameters.AddWithValue("@Randomize", (ReadProperty(RandomizeProperty)==null) ? (object)DBNull.Value : ReadProperty(RandomizeProperty).Value).DbType = DbType.Boolean;
                cm.Parameters.AddWithValue("@QuestionnaireId", ReadProperty(QuestionnaireIdProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@ChildOnly", (ReadProperty(ChildOnlyProperty)==null) ? (object)DBNull.Value : ReadProperty(ChildOnlyProperty).Value).DbType = DbType.Boolean;
                cm.Parameters.AddWithValue("@Description", (ReadProperty(DescriptionProperty))== null ? (object)DBNull.Value : ReadProperty(DescriptionProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@Notes", (ReadProperty(NotesProperty))== null ? (object)DBNull.Value : ReadProperty(NotesProperty)).DbType = DbType.String;
                // The byte? is first lifted to int? to test for null, and then the byte itself is
                // sent, typed as DbType.Byte.
                cm.Parameters.AddWithValue("@ActionsOperationId", ((ReadProperty(ActionsOperationIdProperty)==null) ? (int?)null : ReadProperty(ActionsOperationIdProperty).Value)==null ? (object)DBNull.Value : ReadProperty(ActionsOperationIdProperty).Value).DbType = DbType.Byte;
                cm.Parameters.AddWithValue("@ActionsNegate", ((ReadProperty(ActionsNegateProperty)==null) ? (bool?)null : ReadProperty(ActionsNegateProperty).Value)==null ? (object)DBNull.Value : ReadProperty(ActionsNegateProperty).Value).DbType = DbType.Boolean;
                cm.Parameters.AddWithValue("@TitleLang", (ReadProperty(TitleLangProperty))== null ? (object)DBNull.Value : ReadProperty(TitleLangProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@DescriptionLang", (ReadProperty(DescriptionLangProperty))== null ? (object)DBNull.Value : ReadProperty(DescriptionLangProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@Revision", ((ReadProperty(RevisionProperty)==null) ? (int?)null : ReadProperty(RevisionProperty).Value)==null ? (object)DBNull.Value : ReadProperty(RevisionProperty).Value).DbType = DbType.Int32;
                    // Sent last. The procedure binds parameters by name, so their order does not
                    // matter.
                    cm.Parameters.AddWithValue("@ReferenceId", (ReadProperty(ReferenceIdProperty))== null ? (object)DBNull.Value : ReadProperty(ReferenceIdProperty)).DbType = DbType.String;
				var args = new DataPortalHookArgs(cm);
				cm.ExecuteNonQuery();
			}
			}
            // Saves every child collection that was created, fetched or assigned, replacing each
            // field with the saved result.
            SaveProperties();
		}

		/// <summary>
		/// Update an existing Questionnaire object in the database.
		/// </summary>
		private void Child_Update()
		{
            // Sends the same parameter set as Child_Insert, including CreatedDate, to the update
            // procedure.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
                using (SqlCommand cm = SQLHelper.GetCommand("RAM.UpdateQuestionnaire", ctx.Connection))
                {
				cm.CommandType = CommandType.StoredProcedure;
                cm.Parameters.AddWithValue("@QuestionnaireGUID", ReadProperty(QuestionnaireGUIDProperty)).DbType = DbType.Guid;
                cm.Parameters.AddWithValue("@QuestionnaireName", ReadProperty(QuestionnaireNameProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@QuestionnaireContent", (ReadProperty(QuestionnaireContentProperty))== null ? (object)DBNull.Value : ReadProperty(QuestionnaireContentProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@NumberOfQuestions", (ReadProperty(NumberOfQuestionsProperty)==null) ? (object)DBNull.Value : ReadProperty(NumberOfQuestionsProperty).Value).DbType = DbType.Int32;
                cm.Parameters.AddWithValue("@Keywords", (ReadProperty(KeywordsProperty))== null ? (object)DBNull.Value : ReadProperty(KeywordsProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@Comments", (ReadProperty(CommentsProperty))== null ? (object)DBNull.Value : ReadProperty(CommentsProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@CreatedDate",  ReadProperty(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                cm.Parameters.AddWithValue("@CreatedBy", (ReadProperty(CreatedByProperty))== null ? (object)DBNull.Value : ReadProperty(CreatedByProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@ModifiedDate",  ReadProperty(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;
                cm.Parameters.AddWithValue("@ModifiedBy", (ReadProperty(ModifiedByProperty))== null ? (object)DBNull.Value : ReadProperty(ModifiedByProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@EnableCert", (ReadProperty(EnableCertProperty)==null) ? (object)DBNull.Value : ReadProperty(EnableCertProperty).Value).DbType = DbType.Boolean;
                cm.Parameters.AddWithValue("@Randomize", (ReadProperty(RandomizeProperty)==null) ? (object)DBNull.Value : ReadProperty(RandomizeProperty).Value).DbType = DbType.Boolean;
                cm.Parameters.AddWithValue("@QuestionnaireId", ReadProperty(QuestionnaireIdProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@ChildOnly", (ReadProperty(ChildOnlyProperty)==null) ? (object)DBNull.Value : ReadProperty(ChildOnlyProperty).Value).DbType = DbType.Boolean;
                cm.Parameters.AddWithValue("@Description", (ReadProperty(DescriptionProperty))== null ? (object)DBNull.Value : ReadProperty(DescriptionProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@Notes", (ReadProperty(NotesProperty))== null ? (object)DBNull.Value : ReadProperty(NotesProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@ActionsOperationId", ((ReadProperty(ActionsOperationIdProperty)==null) ? (int?)null : ReadProperty(ActionsOperationIdProperty).Value)==null ? (object)DBNull.Value : ReadProperty(ActionsOperationIdProperty).Value).DbType = DbType.Byte;
                cm.Parameters.AddWithValue("@ActionsNegate", ((ReadProperty(ActionsNegateProperty)==null) ? (bool?)null : ReadProperty(ActionsNegateProperty).Value)==null ? (object)DBNull.Value : ReadProperty(ActionsNegateProperty).Value).DbType = DbType.Boolean;
                cm.Parameters.AddWithValue("@TitleLang", (ReadProperty(TitleLangProperty))== null ? (object)DBNull.Value : ReadProperty(TitleLangProperty)).DbType = DbType.String;
                cm.Parameters.AddWithValue("@DescriptionLang", (ReadProperty(DescriptionLangProperty))== null ? (object)DBNull.Value : ReadProperty(DescriptionLangProperty)).DbType = DbType.String;
                // Revision uses the same int? lifting as ActionsOperationId, with 0 from
                // Child_Create sent as 0.
                cm.Parameters.AddWithValue("@Revision", ((ReadProperty(RevisionProperty)==null) ? (int?)null : ReadProperty(RevisionProperty).Value)==null ? (object)DBNull.Value : ReadProperty(RevisionProperty).Value).DbType = DbType.Int32;
                    cm.Parameters.AddWithValue("@ReferenceId", (ReadProperty(ReferenceIdProperty))== null ? (object)DBNull.Value : ReadProperty(ReferenceIdProperty)).DbType = DbType.String;
				var args = new DataPortalHookArgs(cm);
				cm.ExecuteNonQuery();

			}
			}
			// Save subordinate properties - if any...
            SaveProperties();
		}

        /// <summary>
        /// Saves the collections in a fixed order: questions, maps, sub-questionnaires, notes, then
        /// references. Null fields are skipped, so a collection that was never touched costs no
        /// database work.
        /// </summary>
        protected virtual void SaveProperties()
        {
            // Save subordinate properties - if any...
            if (this._quesitonList != null)
            {
                // Save returns an instance that is assigned back, so later edits and saves use the
                // saved copy.
                _quesitonList = _quesitonList.Save();
            }
            // Save subordinate properties - if any...
            if (this._qrTestActionMapList != null)
            {
                // This saves the maps added or removed by AddTestActionRef and
                // RemoveTestActionRef, including a list created before any fetch.
                _qrTestActionMapList = _qrTestActionMapList.Save();
            }
            // Save subordinate properties - if any...
            if (this._questionnaireList != null)
            {
                // Saving the sub-list runs each child questionnaire's own insert, update or
                // delete, and through that its SaveProperties.
                _questionnaireList = _questionnaireList.Save();
            }
            // Save subordinate properties - if any...
            if (this._notesList != null)
            {
                // Casts the result of Save back to NotesList.
                _notesList = (NotesList)_notesList.Save();
            }
            // Save subordinate properties - if any...
            if (this._referenceList != null)
            {
                _referenceList = (ReferenceList)_referenceList.Save();
            }
        }
		/// <summary>
		/// Self deletion.
		/// </summary>
		private void Child_DeleteSelf()
		{
            // Saves pending child changes, such as removals, before the delete procedure runs for
            // this row.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
			// flushes all pending data operations
			SaveProperties();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cm = SQLHelper.GetCommand("RAM.DeleteQuestionnaire", ctx.Connection))
                {
                    cm.CommandType = CommandType.StoredProcedure;
                    // The row is deleted by QuestionnaireId.
                    cm.Parameters.AddWithValue("@QuestionnaireId", ReadProperty(QuestionnaireIdProperty)).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cm);
                    cm.ExecuteNonQuery();

                }
            }
		}

		#endregion
		#region Factory Methods

        /// <summary>
        /// DataPortal.CreateChild runs Child_Create, which gives the object a GUID, an id, defaults
        /// and new-child state.
        /// </summary>
        internal static Questionnaire NewQuestionnaire()
        {
            return DataPortal.CreateChild<Questionnaire>();
        }
        
        /// <summary>
        /// Builds a persisted child from the current reader row. MarkOld makes a later save run
        /// Child_Update rather than Child_Insert.
        /// </summary>
        internal static Questionnaire GetQuestionnaire(SafeDataReader dr)
        {
            Questionnaire questionnaire = new Questionnaire();
			// The private constructor has already marked it as a child.
			questionnaire.MarkAsChild();
            questionnaire.Fetch(dr);
            questionnaire.MarkOld();
            // Fetch uses LoadProperty, which runs no rules, so the rules are checked once here
            // after every field is loaded.
            questionnaire.BusinessRules.CheckRules();
            return questionnaire;
        }

        /// <summary>
        /// Private, so instances come only from the two factory methods or from CSLA's data portal.
        /// </summary>
        private Questionnaire()
        {
            MarkAsChild();
        }
		#endregion
		#region Data Access

        /// <summary>
        /// RunLocal keeps creation on the client without a data-portal round trip, since no
        /// database call is made.
        /// </summary>
        [RunLocal]
		protected override void Child_Create()
		{
            // Must come first, because QuestionnaireId below is built from this GUID.
            LoadProperty(QuestionnaireGUIDProperty, Guid.NewGuid());
            LoadProperty(QuestionnaireContentProperty, null);
            LoadProperty(KeywordsProperty, null);
            LoadProperty(CommentsProperty, null);
            // An empty SmartDate, which is later sent as DBNull through DBValue.
            LoadProperty(CreatedDateProperty, (SmartDate)(DateTime?)(null));
            LoadProperty(CreatedByProperty, null);
            LoadProperty(ModifiedDateProperty, (SmartDate)(DateTime?)(null));
            LoadProperty(ModifiedByProperty, null);
            LoadProperty(DescriptionProperty, null);
            LoadProperty(NotesProperty, null);
            LoadProperty(TitleLangProperty, null);
            LoadProperty(DescriptionLangProperty, null);
			// Revision starts at 0 rather than null.
			LoadProperty(RevisionProperty, 0);

            // Builds the id as "ocil:" then the GUID, a colon, the type string from OcilHelper,
            // and ":1". The setter runs rules, unlike the LoadProperty calls above.
            this.QuestionnaireId = @"ocil:" + this.QuestionnaireGUID.ToString() + ":" + OcilHelper.GetOcilTypeString(PatternType.QuestionnaireId) +":1";
            OcilHelper.IsValidOcilPattern(PatternType.QuestionnaireId, QuestionnaireId);
            this.ActionsNegate = false;
            // ActionsOperationId defaults to 1, and ActionsNegate to false.
            this.ActionsOperationId = (byte)1;
		    var args = new DataPortalHookArgs();
			// Base Child_Create runs after the fields are loaded.
			base.Child_Create();
		}

        private void Fetch(SafeDataReader dr)
        {
            // Fetch reads columns by name, so the procedure's result set must use these exact
            // column names.
            LoadProperty(QuestionnaireGUIDProperty, dr.GetGuid("QuestionnaireGUID"));
            LoadProperty(QuestionnaireNameProperty, dr.GetString("QuestionnaireName"));
            // String columns are checked with IsDBNull, because SafeDataReader.GetString returns
            // an empty string for a database null and this keeps null instead.
            LoadProperty(QuestionnaireContentProperty, (dr.IsDBNull("QuestionnaireContent")) ? null : dr.GetString("QuestionnaireContent"));
            // SafeDataReader.GetValue returns null for a database null, so the nullable casts give
            // null rather than throwing.
            LoadProperty(NumberOfQuestionsProperty, (int?)dr.GetValue("NumberOfQuestions"));
            LoadProperty(KeywordsProperty, (dr.IsDBNull("Keywords")) ? null : dr.GetString("Keywords"));
            LoadProperty(CommentsProperty, (dr.IsDBNull("Comments")) ? null : dr.GetString("Comments"));
            // A null column gives an empty SmartDate, and a present one is read through
            // GetSmartDate.
            LoadProperty(CreatedDateProperty, (dr.IsDBNull("CreatedDate")) ? (SmartDate)(DateTime?)(null) : dr.GetSmartDate("CreatedDate", true));
            LoadProperty(CreatedByProperty, (dr.IsDBNull("CreatedBy")) ? null : dr.GetString("CreatedBy"));
            LoadProperty(ModifiedDateProperty, (dr.IsDBNull("ModifiedDate")) ? (SmartDate)(DateTime?)(null) : dr.GetSmartDate("ModifiedDate", true));
            LoadProperty(ModifiedByProperty, (dr.IsDBNull("ModifiedBy")) ? null : dr.GetString("ModifiedBy"));
            LoadProperty(EnableCertProperty, (bool?)dr.GetValue("EnableCert"));
            LoadProperty(RandomizeProperty, (bool?)dr.GetValue("Randomize"));
            // The id is read without a null check, and the lazy collection getters depend on it.
            LoadProperty(QuestionnaireIdProperty, dr.GetString("QuestionnaireId"));
            LoadProperty(ChildOnlyProperty, (bool?)dr.GetValue("ChildOnly"));
            LoadProperty(DescriptionProperty, (dr.IsDBNull("Description")) ? null : dr.GetString("Description"));
            LoadProperty(NotesProperty, (dr.IsDBNull("Notes")) ? null : dr.GetString("Notes"));
            // Cast straight to byte?, so the column's type must be a byte.
            LoadProperty(ActionsOperationIdProperty, (byte?)dr.GetValue("ActionsOperationId"));
            LoadProperty(ActionsNegateProperty, (bool?)dr.GetValue("ActionsNegate"));
            LoadProperty(TitleLangProperty, (dr.IsDBNull("TitleLang")) ? null : dr.GetString("TitleLang"));
            LoadProperty(DescriptionLangProperty, (dr.IsDBNull("DescriptionLang")) ? null : dr.GetString("DescriptionLang"));
            LoadProperty(RevisionProperty, (int?)dr.GetValue("Revision"));
            // ReferenceId is loaded as well, which restores the prefix used by
            // QuestionnaireNameWithReferenceId.
            LoadProperty(ReferenceIdProperty, (dr.IsDBNull("ReferenceId")) ? null : dr.GetString("ReferenceId"));
            var args = new DataPortalHookArgs(dr);
        }
		#endregion
    }
}
